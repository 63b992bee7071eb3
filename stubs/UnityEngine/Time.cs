// Stand-in for UnityEngine.Time: frame clocks driven by the host's frame loop (simulated time, not the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }

		// The host's clock is the only clock: real time since start is the simulated unscaled time.
		public static float realtimeSinceStartup { get { return unscaledTime; } }

		public static float fixedDeltaTime { get { return 0.02f; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		// Called by the host at the start of each frame.
		internal static void Advance(float unscaledDelta)
		{
			unscaledDeltaTime = unscaledDelta;
			unscaledTime += unscaledDelta;
			deltaTime = unscaledDelta * s_TimeScale;
			time += deltaTime;
		}

		internal static void ResetClock()
		{
			s_TimeScale = 1f;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			time = 0f;
			unscaledTime = 0f;
		}
	}
}
