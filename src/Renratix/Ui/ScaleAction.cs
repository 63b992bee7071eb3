/*
 * Animates a transform's localScale along a bezier curve, writing each set of curve values
 * straight to the scale. The two-point form re-reads the current scale in PrepareForFirstUpdate,
 * replacing the value taken at construction, so an earlier step can change the scale first. The
 * three-point form keeps its given control points.
 */
using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// Scales a transform (localScale) along a bezier curve.
	/// </summary>
	public class ScaleAction : BezierAction
	{
		private Transform transform;
		private bool updateFirstPoint;

		/// <summary>
		/// Scales from the scale at the first update to target.
		/// </summary>
		public ScaleAction(Transform transformToScale, float duration, Vector3 target)
			: base(duration, new float[][] {
				new float[] { transformToScale.localScale.x, target.x },
				new float[] { transformToScale.localScale.y, target.y },
				new float[] { transformToScale.localScale.z, target.z },
			})
		{
			transform = transformToScale;
			updateFirstPoint = true;
		}

		public ScaleAction(Transform transformToScale, float duration, Vector3 p0, Vector3 p1, Vector3 p2)
			: base(duration, new float[][] {
				new float[] { p0.x, p1.x, p2.x },
				new float[] { p0.y, p1.y, p2.y },
				new float[] { p0.z, p1.z, p2.z },
			})
		{
			transform = transformToScale;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (updateFirstPoint)
			{
				// Only the first control point is replaced; the target keeps the value given at
				// construction.
				ControlPoints[0][0] = transform.localScale.x;
				ControlPoints[1][0] = transform.localScale.y;
				ControlPoints[2][0] = transform.localScale.z;
			}
		}

		protected override void Update(float[] values)
		{
			transform.localScale = new Vector3(values[0], values[1], values[2]);
		}
	}
}
