/*
 * Extension methods for Transform: world-space offsets from another transform, frustum tests
 * delegated to VectorUtilities, copying one transform's pose, and swapping one transform into
 * another's place in the hierarchy.
 */
using UnityEngine;

namespace Renratix.Util
{
	public static class TransformExtensions
	{
		public static Vector3 GetRelativePosition(this Transform t, Transform relative)
		{
			return t.position - relative.position;
		}
		
		public static void SetRelativePosition(this Transform t, Transform relative, Vector3 position)
		{
			// Inverse of GetRelativePosition: the offset is in world axes and ignores the relative
			// transform's rotation.
			t.position = position + relative.position;
		}
		
		public static bool IsInCameraFrustum(this Transform t, Camera camera)
		{
			return VectorUtilities.IsInCameraFrustum(t.position, camera);
		}
		
		public static bool IsInFrustum(this Transform t, Vector3 frustumPosition, Quaternion frustumRotation, Vector3 frustumScale, float fov, float aspectRatio, float nearPlane, float farPlane)
		{
			return VectorUtilities.IsInFrustum(t.position, frustumPosition, frustumRotation, frustumScale, fov, aspectRatio, nearPlane, farPlane);
		}
		
		public static bool IsInFrustum(this Transform t, Transform frustumTransform, float fov, float aspectRatio, float nearPlane, float farPlane)
		{
			// Uses localScale rather than the world scale.
			return IsInFrustum(t, frustumTransform.position, frustumTransform.rotation, frustumTransform.localScale, fov, aspectRatio, nearPlane, farPlane);
		}
		
		public static void CopyFrom(this Transform t, Transform other)
		{
			// Scale is copied as local while rotation and position are copied in world space.
			t.localScale = other.localScale;
			t.rotation = other.rotation;
			t.position = other.position;
		}
		
		public static void Replace(this Transform t, Transform other, bool destroyOther = true)
		{
			// CopyFrom then overwrites the world pose, so the flag passed to SetParent does not
			// change the final world position.
			t.SetParent(other.parent, false);
			CopyFrom(t, other);
			t.SetSiblingIndex(other.GetSiblingIndex());
			if(destroyOther)
			{
				// Unity destroys the object at the end of the frame, not at once.
				Object.Destroy(other.gameObject);
			}
		}
		
		
		/// <summary>
		/// Workaround for a bug Unity that causes pixel estimation for UI elements to be way off if the parent is in a clipping area
		/// </summary>
		public static void FixInClippingArea(this RectTransform t)
		{
			// A destroyed RectTransform also tests false here.
			if(t)
			{
				var pos = t.anchoredPosition;
				// The anchored position ends unchanged; only the temporary nudge is seen by the
				// layout.
				t.anchoredPosition += Vector2.one;
				t.anchoredPosition = pos;
			}
		}
	}
}
