// Part of the stand-in for Unity's UnityEngine.Object.Instantiate (see README): a deep copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Components are copied field by field (private included). References to objects of the copied tree point into the copy;
	// other objects (assets, objects outside) stay shared. Arrays, lists, dictionaries, [Serializable] classes and the
	// engine's own classes are copied; other classes are shared delegates and [NonSerialized] fields are left as the new object's constructor made them.
	static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position = null, Quaternion? rotation = null)
		{
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneStructure(source, null, map, pairs);
			root.name = source.name + "(Clone)";
			if (position.HasValue)
				root.transform.position = position.Value;
			if (rotation.HasValue)
				root.transform.rotation = rotation.Value;
			foreach (KeyValuePair<Component, Component> pair in pairs)
			{
				if (pair.Key is Behaviour b)
					((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
				// Every field declared below Behaviour is copied, private ones included, unless it
				// is [NonSerialized] or a delegate; Unity's Instantiate copies only fields it
				// serializes (public or [SerializeField]), so unmarked private fields differ
				// between the two clones.
				for (Type t = pair.Key.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in Fields(t))
						f.SetValue(pair.Value, Copy(f.GetValue(pair.Key), map));
			}
			EngineLoop.RefreshTree(root);
			return (Object)map[original];
		}

		static GameObject CloneStructure(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = new GameObject(src.name, true);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			if (src.transform is RectTransform)
				dst.m_Components[0] = new RectTransform { m_GameObject = dst };
			Transform t = dst.transform;
			t.CopyFrom(src.transform);
			t.m_Parent = parent;
			if (parent != null)
				parent.m_Children.Add(t);
			map[src] = dst;
			map[src.transform] = t;
			for (int i = 1; i < src.m_Components.Count; i++)
			{
				Component c = (Component)Activator.CreateInstance(src.m_Components[i].GetType(), true);
				dst.Attach(c);
				map[src.m_Components[i]] = c;
				pairs.Add(new KeyValuePair<Component, Component>(src.m_Components[i], c));
			}
			foreach (Transform child in src.transform.m_Children)
				CloneStructure(child.gameObject, t, map, pairs);
			dst.m_IsTemplate = false;
			EngineLoop.Register(dst);
			return dst;
		}

		// [NonSerialized] fields and delegates keep what the new object's constructor gave them.
		static IEnumerable<FieldInfo> Fields(Type t)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					yield return f;
		}

		static object Copy(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			Type type = value.GetType();
			if (type.IsValueType || value is string || value is Type || value is Delegate)
				return value;
			if (map.TryGetValue(value, out object mapped))
				return mapped;
			if (value is Object)
				return value;
			if (value is Array array)
			{
				Array a = Array.CreateInstance(type.GetElementType(), array.Length);
				map[value] = a;
				for (int i = 0; i < array.Length; i++)
					a.SetValue(Copy(array.GetValue(i), map), i);
				return a;
			}
			if (value is IDictionary dict)
			{
				IDictionary d = (IDictionary)Activator.CreateInstance(type);
				map[value] = d;
				foreach (DictionaryEntry e in dict)
					d[Copy(e.Key, map)] = Copy(e.Value, map);
				return d;
			}
			if (value is IList list && type.IsGenericType)
			{
				IList l = (IList)Activator.CreateInstance(type);
				map[value] = l;
				foreach (object e in list)
					l.Add(Copy(e, map));
				return l;
			}
			// Shared with the original here; Unity does not serialize such classes, so its clone
			// holds what the new object's constructor made rather than the original's instance.
			if (type.Assembly == typeof(object).Assembly || (!type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly))
				return value;
			object copy = RuntimeHelpers.GetUninitializedObject(type);
			map[value] = copy;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in Fields(t))
					f.SetValue(copy, Copy(f.GetValue(value), map));
			return copy;
		}
	}
}
