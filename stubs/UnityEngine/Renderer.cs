// Stand-in for UnityEngine.Renderer: draws nothing; holds its material, sorting and shadow settings and
// answers world bounds from what the concrete renderer shows.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		string m_SortingLayerName = "Default";
		int m_SortingLayerID;

		public bool enabled = true;
		public bool receiveShadows = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public int sortingOrder;

		// Reading material gives this renderer its own copy of a material it shares, as Unity does; a
		// renderer the scene gave no material gets a blank one.
		public Material material
		{
			get
			{
				if ((object)m_Material == null || !ReferenceEquals(m_Material.m_Owner, this))
				{
					m_Material = (object)m_Material == null ? new Material((Shader)null) : new Material(m_Material);
					m_Material.m_Owner = this;
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set
			{
				m_SortingLayerName = value;
				m_SortingLayerID = SortingLayer.NameToID(value);
			}
		}

		public int sortingLayerID
		{
			get { return m_SortingLayerID; }
			set
			{
				m_SortingLayerID = value;
				m_SortingLayerName = SortingLayer.IDToName(value);
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
		}

		// The world-space box around what this renderer shows.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3 min = local.min, max = local.max;
				Bounds world = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x,
						(i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				}
				return world;
			}
		}

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
