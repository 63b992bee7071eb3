namespace Renratix.Ui
{
	/// <summary>
	/// An action which runs once its duration has elapsed, or when it is finished early.
	/// </summary>
	public abstract class AbstractRunnableAction : DurationAction
	{
		/// <summary>
		/// Whether Run has been called since the last rewind.
		/// </summary>
		private bool done;

		/// <summary>
		/// The work this action performs.
		/// </summary>
		protected abstract void Run();

		public AbstractRunnableAction(float duration = 0f) : base(duration)
		{
		}

		public override void Finish()
		{
			base.Finish();
			// Finish runs the action only if it has not already run since the last
			// rewind.
			if(!done)
			{
				done = true;
				Run();
			}
		}

		public override bool Update(float dt)
		{
			if(base.Update(dt))
			{
				// Once the duration is reached, Update keeps returning true, but Run fires only
				// once until the next Rewind.
				if(!done)
				{
					done = true;
					Run();
				}
				return true;
			}
			return false;
		}

		public override void Rewind()
		{
			base.Rewind();
			done = false;
		}
	}
}
