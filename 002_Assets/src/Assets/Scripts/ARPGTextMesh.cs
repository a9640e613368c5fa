using UnityEngine;
using System.Collections.Generic;

// floating damage/heal numbers and status panels over characters, each with its own timing
public class ARPGTextMesh {

	public class Item
	{
		public string text;			// the number, or the panel's name
		public float timeStart;
		public float duration;
		public Vector3 position;	// world position of a number, offset from the anchor of a panel
		public Transform anchor;	// panels follow it; null for numbers
		public float size;
		public Vector3 facing;
		public Vector3 scale = Vector3.one;
		public Color color = Color.white;

		public Vector3 WorldPosition
		{
			get { return anchor != null ? anchor.position + position : position; }
		}
	}

	static List<Item> m_ListItem = new List<Item>();

	// false while the game is paused or talking: the items keep their timing but are not shown
	public static bool ShowImages = true;

	public static void AddTextMeshNumber(int number, float duration, float size, Vector3 pos, Vector3 facing, Vector3 scale, Color color)
	{
		Item item = new Item();
		item.text = number.ToString();
		item.timeStart = Time.time;
		item.duration = duration;
		item.size = size;
		item.position = pos;
		item.facing = facing;
		item.scale = scale;
		item.color = color;
		m_ListItem.Add(item);
	}

	public static void AddTextPanelEffect(string name, float timeStart, float duration, Transform anchor)
	{
		AddTextPanelEffect(name, timeStart, duration, Vector3.zero, anchor);
	}

	public static void AddTextPanelEffect(string name, float timeStart, float duration, Vector3 offset, Transform anchor)
	{
		Item item = new Item();
		item.text = name;
		item.timeStart = timeStart;
		item.duration = duration;
		item.position = offset;
		item.anchor = anchor;
		m_ListItem.Add(item);
	}

	// the items on screen now; finished ones and panels whose anchor is destroyed are dropped, queued ones (timeStart ahead) wait
	public static List<Item> GetShowingItems()
	{
		m_ListItem.RemoveAll(item => Time.time >= item.timeStart + item.duration || ((object)item.anchor != null && item.anchor == null));
		if (!ShowImages)
			return new List<Item>();
		return m_ListItem.FindAll(item => Time.time >= item.timeStart);
	}
}
