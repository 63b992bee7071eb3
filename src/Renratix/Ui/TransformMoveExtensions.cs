using UnityEngine;

namespace Renratix.Ui
{
	/// <summary>
	/// Short forms for moving and turning a transform (world space), starting where it is when the action starts.
	/// </summary>
	public static class TransformMoveExtensions
	{
		public static DurationAction MoveTo(this Transform transform, float duration, Vector3 target)
		{
			return new MoveAction(transform, duration, target);
		}

		public static DurationAction MoveBy(this Transform transform, float duration, Vector3 offset, bool relative)
		{
			return new MoveAction(transform, duration, offset, relative);
		}

		public static DurationAction RotateTo(this Transform transform, float duration, Quaternion target)
		{
			return new RotationAction(transform, duration, target, target, true, true);
		}
	}
}
