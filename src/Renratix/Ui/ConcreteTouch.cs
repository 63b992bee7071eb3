/*
 * Holds one touch as a mutable record of its phase, scaled position, previous position, raw
 * position and tap count, so the same object can be refreshed each frame instead of recreated. The
 * Touch-based constructor and Update pass the screen position through a caller-supplied
 * CoordinateScaler and keep the unscaled value in RawPosition. The other overloads take positions
 * that are already scaled. Update(Touch, ...) moves the old Position into PreviousPosition before
 * rescaling, so the pair spans exactly one update.
 */
namespace Renratix.Ui
{
	using UnityEngine;

	/// <summary>
	/// Abstracts a Unity touch, taking into account different game
	/// resolutions.
	/// </summary>
	public class ConcreteTouch
	{
		TouchPhase phase;
		Vector2 position, previousPosition, rawPosition;
		int tapCount;
		Control touchedControl;

		public ConcreteTouch (
			Touch touch, CoordinateScaler scaler)
		{
			this.phase = touch.phase;
			this.rawPosition = touch.position;
			// A new touch has no earlier sample, so PreviousPosition starts equal to Position and
			// the first movement delta is zero.
			this.previousPosition = this.position = scaler(
				touch.position, false);
			this.tapCount = touch.tapCount;
		}

		public ConcreteTouch(
			TouchPhase phase, Vector2 position, Vector2 previousPosition, Vector2 rawPosition, int tapCount)
		{
			Update(phase, position, previousPosition, rawPosition, tapCount);
		}

		public TouchPhase Phase { get { return this.phase; } }

		public Vector2 Position { get { return this.position; } }

		public Vector2 PreviousPosition { get { return this.previousPosition; } }

		public Vector2 RawPosition { get { return this.rawPosition; } }

		public int TapCount { get { return this.tapCount; } }

		public Control TouchedControl { get { return touchedControl; } internal set { touchedControl = value; } }

		internal void Update(Touch touch, CoordinateScaler scaler)
		{
			this.phase = touch.phase;
			this.rawPosition = touch.position;
			this.previousPosition = this.position;
			this.position = scaler(
				touch.position, false);
			this.tapCount = touch.tapCount;
		}

		internal void Update(TouchPhase phase, Vector2 position, Vector2 rawPosition)
		{
			// Keeps the tap count and shifts the current position into PreviousPosition, the same
			// shift the Touch-based Update does.
			Update(phase, position, this.position, rawPosition, tapCount);
		}

		internal void Update(
			TouchPhase phase, Vector2 position, Vector2 previousPosition, Vector2 rawPosition, int tapCount)
		{
			this.phase = phase;
			this.position = position;
			this.previousPosition = previousPosition;
			this.rawPosition = rawPosition;
			this.tapCount = tapCount;
		}

		internal void Cancel()
		{
			this.phase = TouchPhase.Canceled;
		}

		public Vector2 GetPositionInObject(GameObject obj)
		{
			// Converts the scaled position into obj's local space at depth zero and drops the
			// local z.
			Vector3 pos = obj.transform.InverseTransformPoint(this.position.x,
																this.position.y, 0);
			return new Vector2(pos.x, pos.y);
		}

		/// <summary>
		/// Maps a screen position into game coordinates. Every call shown here passes false for
		/// relative.
		/// </summary>
		public delegate Vector2 CoordinateScaler(Vector2 original, bool relative);
	}
}
