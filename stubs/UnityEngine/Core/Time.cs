// Stand-in for Unity's UnityEngine.Time (see README): advanced by EngineLoop.Frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_Time;
		static float s_DeltaTime;
		static float s_FrameTime;
		static float s_FrameDeltaTime;
		static float s_FixedTime;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float dt)
		{
			frameCount++;
			// Unity caps deltaTime at Time.maximumDeltaTime, but this stub takes dt times
			// timeScale with no cap.
			s_DeltaTime = s_FrameDeltaTime = dt * timeScale;
			s_Time = s_FrameTime = s_FrameTime + s_FrameDeltaTime;
		}

		internal static void BeginFixedStep(float step)
		{
			s_FixedTime += step;
			s_Time = s_FixedTime;
			s_DeltaTime = step;
		}

		internal static void EndFixedStep()
		{
			s_Time = s_FrameTime;
			s_DeltaTime = s_FrameDeltaTime;
		}

		internal static void Reset()
		{
			s_Clock = Stopwatch.StartNew();
			s_Time = s_DeltaTime = s_FrameTime = s_FrameDeltaTime = s_FixedTime = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
