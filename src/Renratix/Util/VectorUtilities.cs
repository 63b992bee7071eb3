/*
 * Stateless geometry and parsing helpers for vectors: point-to-segment distance, intersection of
 * two 2D lines, tolerant parsing of vectors from text, frustum and camera-visibility tests, plus
 * small value helpers.
 */
using UnityEngine;
using System.Globalization;

namespace Renratix.Util
{
	public static class VectorUtilities
	{
		public static float DistanceFromPointToSegment(Vector3 s1, Vector3 s2, Vector3 p)
		{
			s2 -= s1; // make s2 relative to s1
			p -= s1; // make p relative to s1
			// A zero-length segment reduces to the distance to s1.
			if(Mathf.Approximately(s2.sqrMagnitude, 0))
				return p.magnitude;
			
			// http://math.stackexchange.com/a/330329/76071
			Vector3 s2u = s2.normalized;
			// proj is how far p lies along the segment direction, measured from s1.
			float proj = Vector3.Dot(s2u, p);
			
			if(proj < 0)
				return p.magnitude;
			// Squares are compared to avoid a square root; past the end, the distance to s2 is
			// used.
			if(proj*proj > s2.sqrMagnitude)
				return (s2 - p).magnitude;
			// Perpendicular distance: with s1 (0,0,0), s2 (4,0,0) and p (2,3,0), proj is 2, giving
			// |(2,0,0) - (2,3,0)| = 3.
			return (s2u * proj - p).magnitude;
		}
		
		public static Vector2? FindIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
		{
			// http://en.wikipedia.org/wiki/Line%E2%80%93line_intersection#Given_two_points_on_each_line
			var a = p1 - p2;
			// The inputs are infinite lines, not segments, so the result may lie outside both
			// point pairs.
			var b = p3 - p4;
			var det = a.x*b.y - a.y*b.x;
			// A near-zero determinant means the lines are parallel, so null is returned.
			if(Mathf.Approximately(det, 0))
				return null;
			
			var c = p1.x*p2.y - p1.y*p2.x;
			var d = p3.x*p4.y - p3.y*p4.x;
			// Lines through (0,0),(1,0) and (2,-1),(2,1) give det 2, c 0 and d 4, so the result is
			// ((0+4)/2, 0) = (2,0).
			return new Vector2((b.x*c - a.x*d)/det, (c*b.y - d*a.y)/det);
		}
		
		
		public static bool TryParse(string vectorInStr, out Vector3 result)
		{
			// Commas and spaces both separate values and empty parts are dropped, so "1, 2, 3" and
			// "1 2 3" both parse; extra values are ignored.
			string[] strResult = vectorInStr.Split(new char[]{',',' '},System.StringSplitOptions.RemoveEmptyEntries);
			if(strResult.Length < 3 ||
			   !TryParseFloat(strResult[0], out result.x) ||
			   !TryParseFloat(strResult[1], out result.y) ||
			   !TryParseFloat(strResult[2], out result.z))
			{
				// Components parsed before a failure are reset to zero.
				result = Vector3.zero;
				return false;
			}
			return true;
		}
		
		private static bool TryParseFloat(string s, out float result)
		{
			// The invariant culture makes '.' the decimal mark on every device locale.
			return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
		}
		
		public static bool TryParse(string vectorInStr, out Vector2 result)
		{
			string[] strResult = vectorInStr.Split(new char[]{',',' '},System.StringSplitOptions.RemoveEmptyEntries);
			if(strResult.Length < 2 ||
			   !TryParseFloat(strResult[0], out result.x) ||
			   !TryParseFloat(strResult[1], out result.y))
			{
				result = Vector2.zero;
				return false;
			}
			return true;
		}
		
		public static Vector2 Perpendicular(Vector2 v)
		{
			// Rotates 90 degrees clockwise: (1,0) becomes (0,-1).
			return new Vector2(v.y, -v.x);
		}
		
		public static bool CompareEquality(Vector3 a, Vector3 b, float precision = 0.0001f)
		{
			// precision is compared with the squared distance, so the default 0.0001 means a
			// distance under 0.01.
			return Vector3.SqrMagnitude(a - b) < precision;
		}
		
		public static bool IsInFrustum(Vector3 point, Vector3 frustumPosition, Quaternion frustumRotation, Vector3 frustumScale, float fov, float aspectRatio, float nearPlane, float farPlane) {
			var m1 = Matrix4x4.Perspective(fov, aspectRatio, nearPlane, farPlane); // Projection matrix
			// Unity's view space looks down negative z, so the z scale is flipped to make the
			// transform's forward axis match the projection.
			frustumScale.z = -frustumScale.z;
			var m2 = Matrix4x4
				.TRS(frustumPosition, frustumRotation, frustumScale)
				.inverse; // The inverse of the frustum orientation
			var world2frustum = m1 * m2;
			var planes = GeometryUtility.CalculateFrustumPlanes(world2frustum); // Normals pointing inside frustum
			
			foreach(var plane in planes)
			{
				// GetSide is true on the side the normal points to, which is inside the frustum.
				if(!plane.GetSide(point)) // Is point on the wrong side?
				{
					return false;
				}
			}
			// All other tests passed
			return true;
		}
		
		public static bool IsInCameraFrustum(Vector3 point, Camera camera)
		{
			var v = camera.WorldToViewportPoint(point);
			// Viewport x and y must be strictly between 0 and 1, and z is the depth in world units
			// checked against the clip planes.
			return v.x > 0 && v.x < 1 && v.y > 0 && v.y < 1 && v.z > camera.nearClipPlane && v.z < camera.farClipPlane;
		}
		
		public static Vector2 Clamp01(Vector2 point)
		{
			point.x = Mathf.Clamp01(point.x);
			point.y = Mathf.Clamp01(point.y);
			return point;
		}
	}
}
