// Stand-in for Unity's player loop (see README): the host calls EngineLoop.Frame(dt) once a frame; messages are found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		const float k_FixedStep = 0.02f;

		static readonly List<GameObject> s_Live = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static float s_FixedAccumulator;

		public static void Frame(float dt)
		{
			Time.Advance(dt);
			foreach (Behaviour b in Behaviours())
			{
				if (b.m_DidStart || !b.m_IsActiveAndEnabled)
					continue;
				b.m_DidStart = true;
				if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb)
					mb.StartCoroutine(routine);
			}
			s_FixedAccumulator += Time.deltaTime;
			while (s_FixedAccumulator >= k_FixedStep)
			{
				s_FixedAccumulator -= k_FixedStep;
				Time.BeginFixedStep(k_FixedStep);
				SendAll("FixedUpdate");
				Time.EndFixedStep();
			}
			SendAll("Update");
			Coroutine.StepAll();
			SendAll("LateUpdate");
			// OnGUI runs once a frame with only a Repaint event; Unity calls it more than once a
			// frame, with a Layout event before Repaint and one call per input event, so GUILayout
			// and input handling inside OnGUI behave otherwise here.
			Event.current = new Event(EventType.Repaint);
			SendAll("OnGUI");
			Event.current = null;
			foreach (KeyValuePair<Object, float> entry in s_PendingDestroy.ToArray())
			{
				if (entry.Value > Time.time)
					continue;
				s_PendingDestroy.Remove(entry);
				if (Object.IsAlive(entry.Key))
					DestroyNow(entry.Key);
			}
			SceneManager.LoadPending();
		}

		// Destroys every object and forgets time, loaded resources, PlayerPrefs read from disk and the quit flag.
		public static void Reset()
		{
			foreach (GameObject go in s_Live.ToArray())
				if (Object.IsAlive(go) && go.transform.parent == null)
					DestroyNow(go);
			s_Live.Clear();
			s_PendingDestroy.Clear();
			Coroutine.Clear();
			s_FixedAccumulator = 0f;
			Time.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			SceneManager.Reset();
			Application.quitRequested = false;
		}

		internal static void Register(GameObject go) { s_Live.Add(go); }

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in s_Live.ToArray())
				if (!go.m_Destroyed)
					yield return go;
		}

		static IEnumerable<Behaviour> Behaviours()
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_Components.ToArray())
					if (c is Behaviour b)
						yield return b;
			}
		}

		static void SendAll(string message)
		{
			foreach (Behaviour b in Behaviours())
				if (b.m_IsActiveAndEnabled && !b.m_Destroyed && b.m_DidStart)
					Send(b, message);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (found != null)
					break;
			}
			s_Methods[(type, name)] = found;
			return found;
		}

		internal static object Send(Component b, string message)
		{
			MethodInfo m = FindMethod(b.GetType(), message);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// Brings a component's Awake, and a behaviour's OnEnable/OnDisable, up to date with its object's active state and its enabled flag.
		internal static void Refresh(Component c)
		{
			if (c.m_GameObject.m_IsTemplate || c.m_Destroyed)
				return;
			bool active = c.m_GameObject.activeInHierarchy;
			if (active && !c.m_DidAwake)
			{
				c.m_DidAwake = true;
				Send(c, "Awake");
			}
			if (!(c is Behaviour b))
				return;
			bool on = active && b.enabled && !b.m_Destroyed && !b.m_GameObject.m_Destroyed;
			if (on && !b.m_IsActiveAndEnabled)
			{
				b.m_IsActiveAndEnabled = true;
				Send(b, "OnEnable");
			}
			else if (!on && b.m_IsActiveAndEnabled)
			{
				b.m_IsActiveAndEnabled = false;
				Send(b, "OnDisable");
			}
			if (!active && b is MonoBehaviour mb)
				Coroutine.StopAll(mb);
		}

		internal static void RefreshTree(GameObject go)
		{
			if (go.m_IsTemplate)
				return;
			foreach (Component c in go.m_Components.ToArray())
				Refresh(c);
			foreach (Transform child in go.transform.m_Children.ToArray())
				RefreshTree(child.gameObject);
		}

		internal static void ScheduleDestroy(Object obj, float when)
		{
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				Transform parent = go.transform.parent;
				DestroyTree(go);
				if (parent != null)
					parent.m_Children.Remove(go.transform);
			}
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else
				obj.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.transform.m_Children.ToArray())
				DestroyTree(child.gameObject);
			foreach (Component c in go.m_Components.ToArray())
				DestroyComponent(c);
			go.m_Destroyed = true;
			s_Live.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b && b.m_IsActiveAndEnabled)
			{
				b.m_IsActiveAndEnabled = false;
				Send(b, "OnDisable");
			}
			if (c is MonoBehaviour mb)
				Coroutine.StopAll(mb);
			if (c.m_DidAwake)
				Send(c, "OnDestroy");
			c.m_Destroyed = true;
		}

		// Scene change: every root not kept by DontDestroyOnLoad goes.
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in LiveObjects())
				if (go.transform.parent == null && !go.m_DontDestroyOnLoad)
					DestroyNow(go);
		}
	}
}
