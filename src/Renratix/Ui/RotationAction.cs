using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// Turns a transform from one rotation to another, blending the quaternions as TransformAction does. The public
	/// form works on the local rotation (the board's peg rotations are local); RotateTo uses the world rotation.
	/// </summary>
	public class RotationAction : BezierAction
	{
		private Transform transform;
		private bool world;
		private bool updateFirstPoint;

		public RotationAction(Transform transformToRotate, float duration, Quaternion from, Quaternion to)
			: this(transformToRotate, duration, from, to, false, false)
		{
		}

		internal RotationAction(Transform transformToRotate, float duration, Quaternion from, Quaternion to, bool world, bool updateFirstPoint)
			: base(duration, new float[][] {
				new float[] { from.x, to.x },
				new float[] { from.y, to.y },
				new float[] { from.z, to.z },
				new float[] { from.w, to.w },
			})
		{
			transform = transformToRotate;
			this.world = world;
			this.updateFirstPoint = updateFirstPoint;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (updateFirstPoint)
			{
				Quaternion start = world ? transform.rotation : transform.localRotation;
				ControlPoints[0][0] = start.x;
				ControlPoints[1][0] = start.y;
				ControlPoints[2][0] = start.z;
				ControlPoints[3][0] = start.w;
			}
		}

		protected override void Update(float[] values)
		{
			float length = 1 / Mathf.Sqrt(values[0] * values[0] + values[1] * values[1] + values[2] * values[2] + values[3] * values[3]);
			Quaternion rotation = new Quaternion(values[0] * length, values[1] * length, values[2] * length, values[3] * length);
			if (world)
			{
				transform.rotation = rotation;
			}
			else
			{
				transform.localRotation = rotation;
			}
		}
	}
}
