// Stand-in for Unity's UnityEngine.Light and LightType (see README): keeps what is set; lights nothing.
namespace UnityEngine
{
	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
	}

	public sealed class Light : Behaviour
	{
		LightType m_Type = LightType.Point;
		float m_Range = 10f;
		Color m_Color = new Color(1f, 1f, 1f, 1f);
		float m_Intensity = 1f;

		public LightType type { get { return m_Type; } set { m_Type = value; } }
		public float range { get { return m_Range; } set { m_Range = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
	}
}
