using UnityEngine;
using Renratix;
using Renratix.Ui;
using Renratix.Util;

namespace Renratix.Ui
{
	public class EditText : MonoBehaviour
	{
		/// <summary>
		/// The keyboard type to display when editing.
		/// </summary>
		public TouchScreenKeyboardType KeyboardType = TouchScreenKeyboardType.ASCIICapable;
		/// <summary>
		/// The scroller to scroll when editing. Can be null.
		/// </summary>
		public ScrollController Scroller;

		/// <summary>
		/// The text to show when nothing has been entered.
		/// </summary>
		public string Placeholder;
		/// <summary>
		/// The default text to show when nothing has been entered and focus left the window.
		/// </summary>
		public string DefaultText;
		/// <summary>
		/// The maximum length that the input string should be.
		/// </summary>
		public int MaxLength = -1;

		/// <summary>
		/// The text box we're editing. Used for syncrhonization.
		/// </summary>
		TextBox textBox;
		/// <summary>
		/// The keyboard object we're using to edit.
		/// </summary>
		TouchScreenKeyboard textEntryKeyboard;

		bool editing;

		public void ToggleEdit()
		{
			// Assumes Start has run; textBox is null before that.
			textEntryKeyboard = TouchScreenKeyboard.Open(textBox.Text, KeyboardType, false, false, false, false, Placeholder);
			editing = true;
			
			if(this.Scroller != null)
			{
				// Scrolls just far enough that the bottom edge of the box is on the page, never
				// scrolling back up.
				float relativePosition = this.transform.GetRelativePosition(this.GetComponentInParent<ScrollableGameObject>().transform).y + this.textBox.Size.y;
				if(Scroller.CurrentPageY < relativePosition)
				{
					Scroller.CurrentPageY = relativePosition;
				}
			}
		}

		public void Update()
		{
			if(textEntryKeyboard != null)
			{
				string text = textEntryKeyboard.text;
				if(!textEntryKeyboard.wasCanceled && textEntryKeyboard.done)
				{
					// An empty commit is replaced by DefaultText, and listeners receive that
					// replacement.
					if(text.Length == 0)
						text = DefaultText;
					textBox.Text = text;
					if(TextChanged != null)
					{
						TextChanged(text);
					}
				}
				// Check for max length.
				else if(MaxLength >= 0 && !textEntryKeyboard.done)
				{
					if(text.Length > MaxLength)
					{
						textEntryKeyboard.text = text.Substring(0, MaxLength);
					}
				}
				
				// Check if it's been committed.
				if(textEntryKeyboard.wasCanceled || textEntryKeyboard.done)
				{
					// we're dunzo
					editing = false;
					// Dropping the keyboard stops Update from processing the same result again.
					textEntryKeyboard = null;
				}
			}
		}

		public bool IsEditing()
		{
			return editing;
		}

		// Meant for something that implements ToggleEdit on a keyboard event trigger
		public static EditText CurrentEditText
		{
			get
			{
				return null;
			}
		}

		public delegate void TextChangedDelegate(string text);

		public event TextChangedDelegate TextChanged;

		// Use this for initialization
		void Start () 
		{
			textBox = GetComponent<TextBox>();
		}
	}
}
