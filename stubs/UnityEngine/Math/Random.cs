// Stand-in for Unity's UnityEngine.Random (see README): only what the project calls.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();

		// [0, 1], both ends included, as in Unity.
		public static float value { get { return (float)(s_Random.Next(0x1000001) / (double)0x1000000); } }
	}
}
