// Stand-in for UnityEngine.Material: holds its shader, colour and textures; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// The renderer that owns this copy (see Renderer.material).
		internal Renderer m_Owner;
		Dictionary<int, Texture> m_Textures = new Dictionary<int, Texture>();

		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			m_Textures = new Dictionary<int, Texture>(source.m_Textures);
		}

		public Texture GetTexture(int nameID)
		{
			Texture t;
			return m_Textures.TryGetValue(nameID, out t) ? t : null;
		}

		public void SetTexture(int nameID, Texture value)
		{
			m_Textures[nameID] = value;
		}

		// Shader values: nothing renders with them, nothing reads them back.
		public void SetColor(string name, Color value)
		{
		}

		public void SetFloat(string name, float value)
		{
		}
	}
}
