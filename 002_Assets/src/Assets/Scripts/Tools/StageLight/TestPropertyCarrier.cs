/*
 * Holds a named list of typed properties on a stage object, tagged with a subject kind, so other
 * stage tools can look values up by name. Each Item keeps its value in one of several typed
 * fields, and its value property picks the field from the item's type, so an item's type must be
 * set before its value. Add inserts or updates, and Reset rebuilds the list as a copy of another
 * carrier through Add.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestPropertyCarrier : MonoBehaviour
{
	public enum SUBJECT
	{
		NONE = 0,
		PROP = 1,
		MOB = 2,
		TRIGGER = 3,
		STAGE = 100,
		BACKGROUND = 200,
		BACKGROUNDBOTTOM = 201
	}

	public enum TYPE
	{
		NONE = 0,
		INTEGER = 1,
		FLOAT = 2,
		STRING = 3,
		BOOLEAN = 4,
		SPEED = 10,
		SIZE = 11,
		RPCCALL = 20,
		OBJECT = 30,
		TEXTURE = 31,
		SEPERATOR = 100
	}

	[Serializable]
	public class Item
	{
		public string name;

		public TYPE type;

		public bool data_bool;

		public int data_int;

		public float data_float;

		public string data_string;

		public Vector2 data_size;

		public UnityEngine.Object data_object;

		/// <summary>
		/// Reads the field that matches type: SPEED shares data_float with FLOAT, RPCCALL shares
		/// data_string with STRING, and OBJECT and TEXTURE share data_object. NONE and SEPERATOR
		/// give null.
		/// </summary>
		public object value
		{
			get
			{
				switch (type)
				{
				case TYPE.INTEGER:
					return data_int;
				case TYPE.FLOAT:
					return data_float;
				case TYPE.STRING:
					return data_string;
				case TYPE.BOOLEAN:
					return data_bool;
				case TYPE.SPEED:
					return data_float;
				case TYPE.SIZE:
					return data_size;
				case TYPE.RPCCALL:
					return data_string;
				case TYPE.OBJECT:
					return data_object;
				case TYPE.TEXTURE:
					return data_object;
				default:
					return null;
				}
			}
			set
			{
				// Each case takes input in its own way. INTEGER unboxes and so needs a boxed int.
				// FLOAT and SPEED go through Convert.ToSingle, and STRING and RPCCALL call
				// ToString. BOOLEAN stores false for anything but a bool, and SIZE stores zero for
				// anything but a Vector2. OBJECT and TEXTURE keep their old reference unless the
				// value's exact type is GameObject or Texture2D.
				switch (type)
				{
				case TYPE.INTEGER:
					data_int = (int)value;
					break;
				case TYPE.FLOAT:
					data_float = Convert.ToSingle(value);
					break;
				case TYPE.STRING:
					data_string = value.ToString();
					break;
				case TYPE.BOOLEAN:
					data_bool = (value != null && value.GetType() == typeof(bool)) ? ((bool)value) : false;
					break;
				case TYPE.SPEED:
					data_float = Convert.ToSingle(value);
					break;
				case TYPE.SIZE:
					if (value is Vector2)
					{
						data_size = (Vector2)value;
					}
					else
					{
						data_size = Vector2.zero;
					}
					break;
				case TYPE.RPCCALL:
					data_string = value.ToString();
					break;
				case TYPE.OBJECT:
					if (value != null && value.GetType() == typeof(GameObject))
					{
						data_object = (GameObject)value;
					}
					break;
				case TYPE.TEXTURE:
					if (value != null && value.GetType() == typeof(Texture2D))
					{
						data_object = (Texture2D)value;
					}
					break;
				}
			}
		}

		public Item()
		{
			name = "null";
			type = TYPE.INTEGER;
			// Goes through the setter, so with type INTEGER this stores 0 in data_int.
			value = 0;
		}

		public Item(string _name, TYPE _type, object _obj)
		{
			name = _name;
			// Type is assigned first because the setter on the next line chooses its field from
			// it.
			type = _type;
			value = _obj;
		}
	}

	public string m_OriginalPrefabHead;

	public UnityEngine.Object m_OriginalPrefab;

	public string m_OriginalPrefabDescription;

	public SUBJECT m_Subject;

	public List<Item> m_ItemCarrier = new List<Item>();

	public void Reset(TestPropertyCarrier pc_origin = null)
	{
		// The list is replaced, not cleared, so a reference to the old list held elsewhere keeps
		// the old items.
		m_ItemCarrier = new List<Item>();
		if (pc_origin != null)
		{
			foreach (Item item in pc_origin.m_ItemCarrier)
			{
				// Copies through the value property, so only the field matching each item's type
				// is carried over; object references are shared with the source.
				Add(item.name, item.type, item.value);
			}
		}
	}

	/// <summary>
	/// Updates the first item with this name in place, changing both its type and value; a new item
	/// is appended only when the name is absent.
	/// </summary>
	public void Add(string name, TYPE type, object obj)
	{
		if (!Contains(name))
		{
			Item item = new Item(name, type, obj);
			m_ItemCarrier.Add(item);
			return;
		}
		foreach (Item item in m_ItemCarrier)
		{
			if (item.name == name)
			{
				item.type = type;
				item.value = obj;
				break;
			}
		}
	}

	/// <summary>
	/// Renames only the first match and does not check whether newname is already taken, so two
	/// items can end up with the same name.
	/// </summary>
	public void Replace(string original, string newname)
	{
		foreach (Item item in m_ItemCarrier)
		{
			if (item.name == original)
			{
				item.name = newname;
				break;
			}
		}
	}

	public void Remove(string name)
	{
		for (int i = 0; i < m_ItemCarrier.Count; i++)
		{
			// Removes only the first item whose name equals name; later duplicates stay.
			if (!(m_ItemCarrier[i].name != name))
			{
				m_ItemCarrier.RemoveAt(i);
				break;
			}
		}
	}

	public bool Contains(string name)
	{
		foreach (Item item in m_ItemCarrier)
		{
			if (item.name == name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null both when the name is missing and when the item's type has no data field;
	/// Contains tells these two cases apart.
	/// </summary>
	public object Get(string name)
	{
		foreach (Item item in m_ItemCarrier)
		{
			if (item.name == name)
			{
				return item.value;
			}
		}
		return null;
	}

	private void OnDrawGizmos()
	{
		MeshFilter[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshFilter>();
		// Draws a unit wire cube at the object's position only when no MeshFilter exists in its
		// children, so carriers without a mesh stay visible in the scene view.
		if (componentsInChildren == null || componentsInChildren.Length <= 0)
		{
			Gizmos.DrawWireCube(base.transform.position, Vector3.one);
		}
	}

	private void OnDestroy()
	{
	}

	public void AddGuideObject()
	{
	}

	public void RemoveGuideObject()
	{
	}
}
