using Renratix.Sauron;
using Renratix.Ui;
using UnityEngine;

namespace Start
{
	// The inbox prefab of the main menu: a backdrop that takes the touches over the menu, a messages tab
	// listing the server's inbox messages (each with its Delete button) and a social tab; the back key
	// closes it.
	public static class Inbox
	{
		public static GameObject Make()
		{
			return Host.MakeAsset(() => {
				GameObject go = Build.Container("InboxScreen", null);
				InboxTabController tabs = Build.Add<InboxTabController>(go);
				InboxDisplayer inbox = Build.Add<InboxDisplayer>(go);
				GameObject backdrop = Build.Obj("InboxBackdrop", go.transform);
				Build.Box(backdrop, 9f, 16f);
				Build.Add<ControlLayer>(backdrop).layerName = "UI";
				Build.Add<Control>(backdrop);
				Build.Text("InboxTitle", go.transform, "Inbox", 0f, 7f);

				GameObject messages = Build.Obj("MessagesTab", go.transform, 0f, -1f);
				Build.Box(messages, 9f, 12f);
				GameObject scroller = Build.Obj("InboxScroller", messages.transform);
				Build.Box(scroller, 9f, 12f);
				inbox.MainScroller = Build.Add<ScrollController>(scroller);
				ControlLayer scrollerLayer = Build.Add<ControlLayer>(scroller);
				scrollerLayer.layerName = "UI";
				scrollerLayer.orderInLayer = 1;
				Build.Set(inbox.MainScroller, "verticalScrolling", true);
				GameObject container = Build.Obj("Messages", scroller.transform, 0f, 6f);
				// Its top at the scroller's top: messages stack down from it, it grows to hold them, and the scroller
				// moves it.
				Build.Box(container, 9f, 0f).Anchor = new Vector2(0.5f, 1f);
				ScrollableGameObject scrolled = Build.Add<ScrollableGameObject>(container);
				scrolled.OffsetAtStartIsZero = true;
				inbox.MainScroller.editorScrollables = new[] { scrolled };
				inbox.MessageContainer = container;
				inbox.MessageLayerBase = Build.Sprite("MessagesBackground", scroller.transform, "UI", 20);
				inbox.DefaultMessageHeight = 3;
				inbox.NoActionPrefab = Message("Message", false);
				inbox.LoadingNoActionPrefab = inbox.NoActionPrefab;
				inbox.ActionPrefab = Message("ActionMessage", true);
				inbox.LoadingActionPrefab = inbox.ActionPrefab;

				GameObject social = Build.Container("SocialTab", go.transform);
				inbox.SocialLayoutAndroid = Build.Container("SocialLinks", social.transform);
				Build.Button("OpenFacebook", inbox.SocialLayoutAndroid.transform, "Facebook", inbox, "OpenFacebook", -2.2f, 2f);
				Build.Button("OpenTwitter", inbox.SocialLayoutAndroid.transform, "Twitter", inbox, "OpenTwitter", 2.2f, 2f);
				Build.Button("Contact", inbox.SocialLayoutAndroid.transform, "Contact us", inbox, "Contact", 0f, 0f);
				inbox.PushNotifications = Build.Button<ToggleButton>("PushNotifications", social.transform, "Notifications", inbox, "TogglePushNotifications", 0, 0f, -2f);
				inbox.PushNotifications.Behavior = Renratix.Ui.Button.ButtonBehavior.Switch;

				tabs.Tabs = new GameObject[] { messages, social };
				tabs.TabButtons = new Renratix.Ui.Button[] {
					Build.Button("MessagesTabButton", go.transform, "Messages", tabs, "TabPressed", -2.2f, 6f),
					Build.Button<NinePointButton>("SocialTabButton", go.transform, "Social", tabs, "TabPressed", 1, 2.2f, 6f)
				};
				// In front of the menu's buttons (order 10 in "UI"): the backdrop, the scroller over it, the
				// inbox's own buttons over both.
				go.AdjustSortingOrderRecursively(11);
				return go;
			});
		}

		static GameObject Message(string name, bool hasAction)
		{
			GameObject go = Build.Obj(name, null);
			Build.Box(go, 8f, 3f);
			InboxMessageDisplayer message = Build.Add<InboxMessageDisplayer>(go);
			message.TitleBox = Build.Text("MessageTitle", go.transform, "", 0f, 1f, 8f, 1f);
			message.MessageBox = Build.Text("MessageText", go.transform, "", 0f, 0f, 8f, 1f);
			message.DateBox = Build.Text("MessageDate", go.transform, "", 0f, -1f, 8f, 1f);
			Build.Button("DeleteMessage", go.transform, "Delete", message, "DeleteMessage", -2.5f, -1f);
			if (hasAction)
			{
				message.Button = Build.Button("MessageAction", go.transform, "Open", message, "PerformAction", 2.5f, -1f).GetComponentInChildren<TextBox>();
			}
			return go;
		}
	}
}
