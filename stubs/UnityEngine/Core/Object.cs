// Stand-in for Unity's UnityEngine.Object (see README): names, Destroy at the end of the frame, Instantiate as a deep copy, and destroyed-is-null equality.
using System;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = string.Empty;
		internal bool m_Destroyed { get; set; }
		internal bool m_DontDestroyOnLoad { get; set; }

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj))
				return;
			EngineLoop.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsAlive(obj))
				EngineLoop.DestroyNow(obj);
		}

		public static Object Instantiate(Object original)
		{
			return Instantiate<Object>(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			return (T)Cloner.Clone(original);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, position, rotation);
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineLoop.LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					return go;
				Component c = go.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// Flags any GameObject, a child as well, without a message; Unity warns that
			// DontDestroyOnLoad only works for root GameObjects, and here DestroySceneObjects
			// reads the flag on roots only.
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.m_DontDestroyOnLoad = true;
		}

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null);
			bool bNull = ReferenceEquals(b, null);
			if (aNull && bNull)
				return true;
			if (bNull)
				return a.m_Destroyed;
			if (aNull)
				return b.m_Destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive(this); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}
}
