/*
 * Wraps one inbox message read from a JSON object and tracks whether it is unread, read or
 * deleted, writing that state back out in ToJSON so it survives a save and reload. Instances come
 * only from GenerateMessage, because the constructor is private. Availability combines the stored
 * state with a Conditional built from the same JSON. MergeWith takes over another message's state,
 * and CompareTo sorts newest first, then by ascending ID.
 */
using UnityEngine;
using System;
using Renratix;
using Renratix.Util;
using Renratix.Ui;
using System.Globalization;

namespace Renratix.Sauron
{
	public class InboxMessage : ContentListItem, IComparable<InboxMessage>
	{
		public DateTime MessageDate { get; private set; }
		public string Title { get; private set; }
		public string MessageText { get; private set; }
		public string AppAction { get; private set; }
		public string ButtonTitle { get; private set; }
		public float MessageHeight { get; private set; }

		public bool IsAvailable
		{
			get
			{
				// A deleted message is never available, whatever its condition says. Otherwise the
				// Conditional decides.
				if (this.state == InboxMessageState.Deleted)
				{
					return false;
				}
				return this.conditional.Evaluate();
			}
		}
		
		/// <summary>
		/// Unavailable is worked out here rather than stored by the setters. Deleted wins first,
		/// then a failing condition, and otherwise the stored Read or Unread state is returned.
		/// </summary>
		public InboxMessageState MessageState {
			get {
				if(this.state == InboxMessageState.Deleted)
				{
					return InboxMessageState.Deleted;
				}
				if(!this.IsAvailable)
				{
					return InboxMessageState.Unavailable;
				}
				return state;
			}
		}

		public bool IsRead
		{
			get
			{
				return this.state == InboxMessageState.Read;
			}
			set
			{
				// This only toggles between Unread and Read, so setting it on a deleted message
				// leaves it deleted.
				if(this.state == InboxMessageState.Unread && value)
				{
					state = InboxMessageState.Read;
				}
				else if(this.state == InboxMessageState.Read && !value)
				{
					state = InboxMessageState.Unread;
				}
			}
		}
		
		public bool MustShow
		{
			get
			{
				return false;
			}
		}

		public void Delete()
		{
			state = InboxMessageState.Deleted;
		}

		Conditional conditional;

		InboxMessageState state;

		const string DateFormat = "yyyy-MM-dd";

		private InboxMessage(JSONObject message)
			: base(message)
		{
			ID = (int)message.GetNumber("messageID");
			conditional = new Conditional(message);
			
			DateTime msgDate;

			// The date must match "yyyy-MM-dd" exactly under the invariant culture. A missing or
			// malformed date falls back to the current local time.
			if(!DateTime.TryParseExact(message.GetString("messageDate"), DateFormat, CultureInfo.InvariantCulture,
			   	DateTimeStyles.None,
			   out msgDate))
			{
				msgDate = DateTime.Now;
			}

			MessageDate = msgDate;
			Title = message.GetString("title");
			MessageText = message.GetString("messageText");

			if (message.ContainsKey("messageHeight"))
				MessageHeight = (float)message.GetNumber("messageHeight");

			if (message.ContainsKey("appAction"))
				AppAction = message.GetString ("appAction");

			if (message.ContainsKey("buttonTitle"))
				ButtonTitle = message.GetString ("buttonTitle");

			// This key is written by ToJSON. Enum.Parse throws if the stored name is not an
			// InboxMessageState member.
			if(message.ContainsKey("_internal_state"))
			{
				state = (InboxMessageState)Enum.Parse(typeof(InboxMessageState), message.GetString("_internal_state"));
			}
			else
			{
				state = InboxMessageState.Unread;
			}
		}
		
		/// <summary>
		/// A null message gives null with a null error. A message without messageID gives null with
		/// an error text, so callers must check both.
		/// </summary>
		public static InboxMessage GenerateMessage(JSONObject message, out string error)
		{
			error = null;
			if (message == null)
			{
				return null;
			}
			if (!message.ContainsKey("messageID"))
			{
				error = "No message ID";
				return null;
			}
			return new InboxMessage(message);
		}
		
		public override JSONObject ToJSON (JSONObject obj = null)
		{
			obj = base.ToJSON(obj);
			obj = conditional.ToJSON(obj);
			obj["messageID"] = new JSONValue(ID);
			obj ["messageDate"] = new JSONValue (MessageDate.ToString (DateFormat, CultureInfo.InvariantCulture));
			obj["title"] = new JSONValue(Title);
			obj ["messageText"] = new JSONValue (MessageText);
			// Optional fields are written only when set. A zero height or a null action or button
			// title is therefore left out, and reads back as the same default.
			if (MessageHeight != 0)			
				obj ["messageHeight"] = MessageHeight;
			if (AppAction != null)
				obj ["appAction"] = AppAction;
			if (ButtonTitle != null)
				obj ["buttonTitle"] = ButtonTitle;
			obj["_internal_state"] = new JSONValue(state.ToString());
			
			return obj;
		}
		
		public override void MergeWith (ContentListItem otherContent)
		{
			InboxMessage msg = otherContent as InboxMessage;
			// Content that is not an InboxMessage is ignored entirely, including the base merge.
			if(msg != null)
			{
				base.MergeWith (otherContent);
				this.state = msg.state;
			}
		}
		
		public int CompareTo (InboxMessage other)
		{
			// The date comparison is negated so newer messages sort first. On equal dates the IDs
			// break the tie: IDs 3 and 5 give -2, so 3 comes first.
			int diff = -MessageDate.CompareTo(other.MessageDate);
			if(diff == 0)
			{
				diff = this.ID - other.ID;
			}
			return diff;
		}
	}
}
