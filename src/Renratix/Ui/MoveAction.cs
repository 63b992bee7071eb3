using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// Moves a transform along a bezier curve over x, y and z. The Vector3 forms work on the world position; the
	/// float[][] form takes local control points (as the board's hole positions are).
	/// </summary>
	public class MoveAction : BezierAction
	{
		private Transform transform;
		private bool local;
		// Set for the forms that start where the transform is when the action starts.
		private bool updateFirstPoint;
		private bool relative;
		private Vector3 offset;

		public MoveAction(Transform transformToMove, float duration, Vector3 target)
			: this(transformToMove, duration, target, false)
		{
		}

		/// <summary>
		/// Moves from the position at the first update to offsetOrTarget, or by offsetOrTarget if relative.
		/// </summary>
		public MoveAction(Transform transformToMove, float duration, Vector3 offsetOrTarget, bool relative)
			: base(duration, new float[][] {
				new float[] { transformToMove.position.x, offsetOrTarget.x },
				new float[] { transformToMove.position.y, offsetOrTarget.y },
				new float[] { transformToMove.position.z, offsetOrTarget.z },
			})
		{
			transform = transformToMove;
			updateFirstPoint = true;
			this.relative = relative;
			offset = offsetOrTarget;
		}

		public MoveAction(Transform transformToMove, float duration, Vector3 p0, Vector3 p1, Vector3 p2)
			: base(duration, new float[][] {
				new float[] { p0.x, p1.x, p2.x },
				new float[] { p0.y, p1.y, p2.y },
				new float[] { p0.z, p1.z, p2.z },
			})
		{
			transform = transformToMove;
		}

		public MoveAction(Transform transformToMove, float duration, float[][] controlPoints)
			: base(duration, controlPoints)
		{
			transform = transformToMove;
			local = true;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (updateFirstPoint)
			{
				Vector3 start = transform.position;
				Vector3 end = relative ? start + offset : offset;
				ControlPoints[0][0] = start.x;
				ControlPoints[1][0] = start.y;
				ControlPoints[2][0] = start.z;
				ControlPoints[0][1] = end.x;
				ControlPoints[1][1] = end.y;
				ControlPoints[2][1] = end.z;
			}
		}

		protected override void Update(float[] values)
		{
			Vector3 position = new Vector3(values[0], values[1], values[2]);
			if (local)
			{
				transform.localPosition = position;
			}
			else
			{
				transform.position = position;
			}
		}
	}
}
