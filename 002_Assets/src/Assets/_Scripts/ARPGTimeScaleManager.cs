/*
 * Pauses and resumes game time through Time.timeScale, and reports the remembered target beside
 * the current scale.
 */
using UnityEngine;

public class ARPGTimeScaleManager
{
	static float m_TimeScaleTarget = 1.0f;

	public static void SetTimePause(bool pause)
	{
		m_TimeScaleTarget = pause ? 0.0f : 1.0f;
		Time.timeScale = m_TimeScaleTarget;
	}

	public static void GetLatestTimeScale(out float current, out float target)
	{
		current = Time.timeScale;
		target = m_TimeScaleTarget;
	}
}
