// Stand-in for Unity's UnityEngine.UI.Selectable (see README): the base of the clickable widgets.
namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
	}
}
