using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A grid of options of which one is selected, after an optional label.
	/// </summary>
	public class DesignConsoleSelectionGridControl : DesignConsoleControl
	{
		public delegate void OnChanged(int index);

		private string label;
		private int selected;
		private string[] options;
		private OnChanged changed;
		private int width;

		/// <summary>
		/// width is the number of columns; -1 puts every option in one row.
		/// </summary>
		public DesignConsoleSelectionGridControl(string labelOrNull, int selected, string[] options, OnChanged changed, int width)
		{
			label = labelOrNull;
			this.selected = selected;
			this.options = options;
			this.changed = changed;
			this.width = width;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			int newSelected = DisplayOnce(label, selected, options, width);
			if (newSelected != selected)
			{
				selected = newSelected;
				changed(newSelected);
			}
		}

		public static int DisplayOnce(string label, int selected, string[] options, int width)
		{
			InitializeStyles();
			if (label != null)
			{
				GUILayout.Label(label, LabelStyle);
			}
			return GUILayout.SelectionGrid(selected, options, width < 0 ? options.Length : width, ButtonStyle);
		}
	}
}
