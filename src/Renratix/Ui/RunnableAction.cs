namespace Renratix.Ui
{
	/// <summary>
	/// Calls a delegate once its duration has elapsed; with no delegate it is a plain wait.
	/// </summary>
	public class RunnableAction : AbstractRunnableAction
	{
		public delegate void DoAction();

		private readonly DoAction action;

		public RunnableAction(DoAction action, float duration = 0f) : base(duration)
		{
			this.action = action;
		}

		protected override void Run()
		{
			if (action != null)
			{
				action();
			}
		}
	}
}
