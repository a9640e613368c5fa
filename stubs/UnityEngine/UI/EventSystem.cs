// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (see README): the current one and the widget last selected (the host selects a widget before it clicks it).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		GameObject m_CurrentSelected;

		public static EventSystem current { get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; } }

		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			m_CurrentSelected = selected;
		}

		void OnEnable()
		{
			s_EventSystems.Add(this);
		}

		void OnDisable()
		{
			s_EventSystems.Remove(this);
		}
	}
}
