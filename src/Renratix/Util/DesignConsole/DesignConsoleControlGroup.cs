namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// Controls that are drawn together, only while the checker says they should be visible.
	/// </summary>
	public class DesignConsoleControlGroup : DesignConsoleControl
	{
		public delegate bool ShouldBeVisibleChecker();

		private ShouldBeVisibleChecker shouldBeVisible;
		private DesignConsoleControl[] controls;

		public DesignConsoleControlGroup(ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controls)
		{
			this.shouldBeVisible = shouldBeVisible;
			this.controls = controls;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if (shouldBeVisible())
			{
				foreach (DesignConsoleControl control in controls)
				{
					control.OnGUI(displayer, screen);
				}
			}
		}
	}
}
