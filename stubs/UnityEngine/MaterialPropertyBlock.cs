// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer values that nothing draws or reads back.
namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		public void Clear()
		{
		}

		public void SetColor(int nameID, Color value)
		{
		}

		public void SetTexture(int nameID, Texture value)
		{
		}
	}
}
