/*
 * Fills optional TextBox fields from an InboxMessage and reports showing and hiding to an
 * InboxDisplayer. SetInboxMessage sets initialized, so a Start that runs afterwards does not blank
 * the filled texts. DisplayInInbox must run before DismissMessage or PerformCustomAction can reach
 * the displayer.
 */
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

namespace Renratix.Sauron
{
	public class InboxMessageDisplayer : MonoBehaviour 
	{
		public InboxDisplayer Displayer { get; private set; }
		public InboxMessage Message { get; private set; }

		public TextBox TitleBox;
		public TextBox MessageBox;
		public TextBox DateBox;
		public TextBox Button;

		bool initialized;

		// Use this for initialization
		void Start () 
		{
			// If a message was already set before Start, skip clearing so its texts stay.
			if (initialized)
				return;

			if (TitleBox != null)
				TitleBox.Text = string.Empty;

			if (MessageBox != null)
				MessageBox.Text = string.Empty;

			if (DateBox != null)
				DateBox.Text = string.Empty;

			if (Button != null)
				Button.Text = string.Empty;
		}

		public virtual void SetInboxMessage(InboxMessage message)
		{
			this.Message = message;

			if (TitleBox != null)
				TitleBox.Text = message.Title;

			if (MessageBox != null)
				MessageBox.Text = message.MessageText;

			if (DateBox != null)
			{
				// Dates with a year before 2014 leave the box empty. Others use "MMM d, yyyy" in
				// the current culture.
				if (message.MessageDate.Year >= 2014)
				{
					DateBox.Text = message.MessageDate.ToString("MMM d, yyyy");
				}
				else
				{
					DateBox.Text = string.Empty;
				}
			}
			if (Button != null)
				Button.Text = message.ButtonTitle;

			initialized = true;
		}

		
		public virtual void DisplayInInbox(InboxDisplayer inboxDisplayer)
		{
			this.Displayer = inboxDisplayer;
			this.Displayer.MessageDisplayed(this);
		}
		
		public virtual void DismissMessage()
		{
			// Without a displayer nothing happens, and the game object is not destroyed.
			if(this.Displayer != null)
			{
				this.Displayer.MessageHidden(this);
				Destroy(this.gameObject);
			}
		}

		public virtual void DeleteMessage()
		{
			// The message is marked deleted even when there is no displayer to dismiss it from.
			this.Message.Delete();
			this.DismissMessage();
		}
		
		public void PerformAction()
		{
			PerformCustomAction(this.Message.AppAction);
		}
		
		public virtual void PerformCustomAction(string action)
		{
			// Close is called only when the action was handled. Displayer must be set by then.
			if (AdvertisingEvents.Instance.ActivateAdvertisingAction(Message, action))
			{
				//If we processed it, close it out
				Displayer.Close ();
			}
		}
	}
}
