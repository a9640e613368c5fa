using UnityEngine.UI;

// the route line drawn between two spots of the minimap; curveSelected picks which of its curve shapes it takes
public class UIDrawCurvedLine : MaskableGraphic
{
	/// <summary>
	/// Chooses among the curve shapes when this route line is drawn.
	/// </summary>
	public int curveSelected;
}
