// Stand-in for Unity's UnityEngine.Events (see README): runtime listeners, and one persistent listener "Type.Method" as a scene or prefab sets it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		// "Type.Method": called on the first object of that type that Object.FindObjectOfType finds; the method may be private
		// and may take the event's argument or none.
		internal string m_PersistentCall;

		protected void InvokePersistent(object[] args)
		{
			if (string.IsNullOrEmpty(m_PersistentCall))
				return;
			int dot = m_PersistentCall.LastIndexOf('.');
			string typeName = m_PersistentCall.Substring(0, dot);
			string methodName = m_PersistentCall.Substring(dot + 1);
			Object target = Object.FindObjectOfType(PrefabLoader.FindType(typeName));
			if (target == null)
				return;
			for (Type t = target.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0)
					{
						m.Invoke(target, null);
						return;
					}
					if (ps.Length == args.Length)
					{
						m.Invoke(target, args);
						return;
					}
				}
			throw new MissingMethodException(typeName, methodName);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized]
		List<UnityAction> m_Calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { Calls().Add(call); }
		public void RemoveListener(UnityAction call) { Calls().Remove(call); }

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (UnityAction call in Calls().ToArray())
				call();
		}

		List<UnityAction> Calls() { return m_Calls ?? (m_Calls = new List<UnityAction>()); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized]
		List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { Calls().Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Calls().Remove(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> call in Calls().ToArray())
				call(arg0);
		}

		List<UnityAction<T0>> Calls() { return m_Calls ?? (m_Calls = new List<UnityAction<T0>>()); }
	}
}
