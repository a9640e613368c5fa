// Stand-in for Unity's UnityEngine.Event (see README): during OnGUI the current event is a repaint.
namespace UnityEngine
{
	public enum EventType
	{
		Repaint = 7,
	}

	public class Event
	{
		internal Event(EventType type) { this.type = type; }

		public static Event current { get; internal set; }

		public EventType type { get; set; }
	}
}
