using System;

namespace Renratix.Ui
{
	/// <summary>
	/// Runs an action a number of times (or forever), rewinding it between runs and carrying leftover time into the
	/// next run.
	/// </summary>
	public class RepeatAction : DurationAction
	{
		private IAction action;
		// Runs still to finish; negative means forever.
		private int remaining;
		private int count;

		public RepeatAction(IAction action, int count)
			: base(count < 0 ? float.PositiveInfinity : action.Duration * count)
		{
			this.action = action;
			this.count = count;
			remaining = count;
		}

		public override bool Update(float dt)
		{
			Elapsed += dt;
			while (remaining != 0)
			{
				float duration = action.Duration;
				float elapsed = action.Elapsed;
				if (!action.Update(dt))
				{
					return false;
				}
				if (remaining > 0)
				{
					--remaining;
				}
				if (remaining == 0)
				{
					break;
				}
				action.Rewind();
				dt -= Math.Max(duration - elapsed, 0);
				// An action that takes no time runs once a frame, so a forever repeat cannot lock up the frame.
				if (dt <= 0 || duration <= 0)
				{
					return false;
				}
			}
			Elapsed = Duration;
			return true;
		}

		public override void Finish()
		{
			base.Finish();
			if (remaining != 0)
			{
				action.Finish();
				remaining = 0;
			}
		}

		public override void Rewind()
		{
			base.Rewind();
			action.Rewind();
			remaining = count;
		}
	}
}
