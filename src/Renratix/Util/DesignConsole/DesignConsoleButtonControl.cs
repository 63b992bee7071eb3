using System;
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A button that calls its click handler, with or without the displayer and a context object.
	/// </summary>
	public class DesignConsoleButtonControl : DesignConsoleControl
	{
		public delegate void ClickWithParameters(ButtonClickParameters parameters);

		public delegate void ClickWithNoParameters();

		/// <summary>
		/// What a click handler gets: the displayer to push or pop screens on, and the context given
		/// with the button. A handler may change the context and pass the parameters on.
		/// </summary>
		public class ButtonClickParameters
		{
			public ButtonClickParameters(DesignConsoleDisplayer displayer, object context)
			{
				Displayer = displayer;
				Context = context;
			}

			public DesignConsoleDisplayer Displayer { get; private set; }

			public object Context { get; set; }
		}

		private ClickWithParameters click;
		private ClickWithNoParameters clickWithNoParameters;
		private Func<string> titleGetter;
		private object context;

		public DesignConsoleButtonControl(string title, ClickWithParameters click, object context = null)
		{
			Title = title;
			this.click = click;
			this.context = context;
		}

		public DesignConsoleButtonControl(string title, ClickWithNoParameters click)
		{
			Title = title;
			clickWithNoParameters = click;
		}

		/// <summary>
		/// The title is read from the getter on every pass.
		/// </summary>
		public DesignConsoleButtonControl(Func<string> titleGetter, ClickWithParameters click, object context)
		{
			this.titleGetter = titleGetter;
			this.click = click;
			this.context = context;
		}

		public string Title { get; set; }

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if (DisplayOnce(titleGetter != null ? titleGetter() : Title))
			{
				if (click != null)
				{
					click(new ButtonClickParameters(displayer, context));
				}
				else
				{
					clickWithNoParameters();
				}
			}
		}

		/// <summary>
		/// Draws a button and returns true on the pass it was clicked.
		/// </summary>
		public static bool DisplayOnce(string title)
		{
			InitializeStyles();
			return GUILayout.Button(title, ButtonStyle);
		}
	}
}
