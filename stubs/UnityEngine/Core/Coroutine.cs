// Stand-in for Unity's coroutines (see README): Coroutine, YieldInstruction and WaitForSeconds, stepped once a frame by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Routine;
		internal readonly string m_MethodName;
		internal bool m_Done;
		int m_LastFrame;
		float m_WaitUntil;
		Coroutine m_WaitChild;
		WWW m_WaitWWW;

		Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			s_Running.Add(c);
			c.MoveNext();
			return c;
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Running)
				if (c.m_Owner == (object)owner && match(c))
					c.m_Done = true;
		}

		internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

		internal static void Clear() { s_Running.Clear(); }

		// Resumes every coroutine whose wait is over; one step a frame at most.
		internal static void StepAll()
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done || c.m_LastFrame == Time.frameCount)
					continue;
				if (c.m_WaitChild != null && !c.m_WaitChild.m_Done)
					continue;
				if (c.m_WaitWWW != null && !c.m_WaitWWW.isDone)
					continue;
				if (Time.time < c.m_WaitUntil)
					continue;
				c.MoveNext();
			}
			s_Running.RemoveAll(c => c.m_Done);
		}

		void MoveNext()
		{
			m_LastFrame = Time.frameCount;
			m_WaitChild = null;
			m_WaitWWW = null;
			m_WaitUntil = 0f;
			bool more;
			try
			{
				more = m_Routine != null && m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || m_Done)
			{
				m_Done = true;
				// A coroutine waiting on this one goes on in the same frame.
				foreach (Coroutine parent in s_Running.ToArray())
					if (parent.m_WaitChild == this && !parent.m_Done)
						parent.MoveNext();
				return;
			}
			object current = m_Routine.Current;
			if (current is WaitForSeconds wait)
				m_WaitUntil = Time.time + wait.m_Seconds;
			else if (current is Coroutine child)
				m_WaitChild = child;
			else if (current is IEnumerator nested)
				m_WaitChild = Start(m_Owner, nested, null);
			else if (current is WWW www)
				m_WaitWWW = www;
		}
	}
}
