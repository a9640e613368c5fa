/*
 * Serializable scene render settings; ApplyEnvironmentToUnity pushes only the ambient colour into
 * Unity's RenderSettings.
 */
using System;
using UnityEngine;

[Serializable]
public class ARPGRenderSetting
{
	public bool m_SceneAsNight;

	public float m_CameraLookAtYaw;

	public Color m_AmbientLight = Color.white;

	public void ApplyEnvironmentToUnity()
	{
		RenderSettings.ambientLight = m_AmbientLight;
	}
}
