// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (see README): scenes are builders that the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static readonly Dictionary<int, Action> s_Builders = new Dictionary<int, Action>();
		static int s_Pending = -1;

		public static void RegisterScene(int sceneBuildIndex, Action build) { s_Builders[sceneBuildIndex] = build; }

		// As in Unity, the scene changes at the end of the frame: every object not kept by DontDestroyOnLoad goes, then the builder runs.
		public static void LoadScene(int sceneBuildIndex)
		{
			if (!s_Builders.ContainsKey(sceneBuildIndex))
			{
				Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been registered.");
				return;
			}
			s_Pending = sceneBuildIndex;
		}

		internal static void LoadPending()
		{
			if (s_Pending < 0)
				return;
			int index = s_Pending;
			s_Pending = -1;
			EngineLoop.DestroySceneObjects();
			s_Builders[index]();
		}

		internal static void Reset() { s_Pending = -1; }
	}
}
