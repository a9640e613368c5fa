/// <summary>
/// Keeps the dollar-sign text as one shared string constant.
/// </summary>
public static class Symbols
{
	public const string DOLLAR = "$";
}
