// Stand-in for UnityEngine.Camera: renders nothing, but projects as Unity does (orthographic and
// perspective, its viewport rect on the fixed Screen), so points and touches map to the world.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float m_Aspect = -1f;
		bool m_CustomProjection;
		Matrix4x4 m_Projection;

		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		// The first enabled camera tagged MainCamera, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (!c.enabled)
						continue;
					if (c.gameObject.tag == "MainCamera")
						return c;
					if (first == null)
						first = c;
				}
				return first;
			}
		}

		Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		// Width over height of the viewport unless set.
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_CustomProjection)
					return m_Projection;
				if (!orthographic)
					return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f / (orthographicSize * aspect);
				m.m11 = 1f / orthographicSize;
				m.m22 = -2f / (farClipPlane - nearClipPlane);
				m.m23 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
				m.m33 = 1f;
				return m;
			}
			set
			{
				m_Projection = value;
				m_CustomProjection = true;
			}
		}

		public void ResetProjectionMatrix()
		{
			m_CustomProjection = false;
		}

		// World to camera space: camera space looks down -z, as in Unity (scale ignored).
		Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20;
				m.m21 = -m.m21;
				m.m22 = -m.m22;
				m.m23 = -m.m23;
				return m;
			}
		}

		// x and y from 0 to 1 across the viewport; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		// The ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect r = pixelRect;
			float x = (position.x - r.x) / r.width * 2f - 1f;
			float y = (position.y - r.y) / r.height * 2f - 1f;
			Matrix4x4 toWorld = (projectionMatrix * worldToCameraMatrix).inverse;
			Vector3 near = toWorld.MultiplyPoint(new Vector3(x, y, -1f));
			Vector3 far = toWorld.MultiplyPoint(new Vector3(x, y, 1f));
			return new Ray(near, far - near);
		}
	}
}
