// Stand-in for UnityEngine.QualitySettings: holds the quality level and the settings read and written;
// nothing is rendered with them.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int level;

		public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }

		public static int pixelLightCount = 1;
		public static int masterTextureLimit;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		public static bool realtimeReflectionProbes;
		public static bool billboardsFaceCameraPosition;
		public static ShadowProjection shadowProjection = ShadowProjection.StableFit;
		public static float shadowDistance = 40f;
		public static int shadowCascades;
		public static float shadowCascade2Split = 1f / 3f;
		public static Vector3 shadowCascade4Split = new Vector3(0.067f, 0.2f, 0.467f);
		public static BlendWeights blendWeights = BlendWeights.TwoBones;
		public static int vSyncCount;
		public static float lodBias = 1f;
		public static int maximumLODLevel;
		public static int particleRaycastBudget = 256;
		public static int antiAliasing;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			SetQualityLevel(index, true);
		}

		public static void SetQualityLevel(int index, bool applyExpensiveChanges)
		{
			// Only the level number is stored, and applyExpensiveChanges is ignored. None of the
			// fields above change, whereas Unity loads that level's settings.
			level = Mathf.Clamp(index, 0, names.Length - 1);
		}
	}
}
