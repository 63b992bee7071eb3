// Stand-in for UnityEngine.LayerMask: a layer bit mask; layer names are Unity's built-in ones, and
// any other name asked for gets the next free user layer (8..31) and keeps it.
namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = intVal;
			return mask;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= layerNames.Length)
				return "";
			return layerNames[layer];
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			lock (layerNames)
			{
				for (int i = 0; i < layerNames.Length; i++)
					if (layerNames[i] == layerName)
						return i;
				for (int i = 8; i < layerNames.Length; i++)
				{
					if (layerNames[i] == "")
					{
						layerNames[i] = layerName;
						return i;
					}
				}
			}
			return -1;
		}
	}
}
