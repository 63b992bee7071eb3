using UnityEngine;
using System;
using Renratix.Util;

namespace Renratix.Sauron {
	/// <summary>
	/// Advertising events. Singleton that handles advertising actions coming from various in-game events (for example, 
	/// an ad's action field).
	/// 
	/// By default, the actions you can provide are:
	/// OpenURL: as in, OpenURL:http://google.com, reserved "action info" an exact URL. Opens the URL.
	/// OpenStore: as in, OpenStore:myAppId, reserved "action info" the game ID for a game on the store. Opens the App's listing on the current store.
	///             On Unity Play/Stores, this will usually be followed by an extra type (for example, OpenStore:5;: for Google Play,OpenStore:6;: for app store).
	///             This type is treated as reserved and should not be used otherwise.
	///             For additional safety, on Unity Play/Stores, you can also use OpenStore:43212;;12345;;0 - where 43212 is the game ID and 12345 is the ASIN.
	///             This will smartly use the right ID depending on what system you're targeting.
	/// Rate: as in, Rate:, opens up the Rate The App message.
	/// Purchase: as in, Purchase:myItem, launches the IAP for the item myItem.
	/// PurchaseNonconsumable: as in, PurchaseNonconsumable:myItem, launches the IAP for the item myItem that cannot be repurchased.
	/// ShowInterstitial: as in, ShowInterstitial:myInterstitial, launches the showing of the interstitial myInterstitial.
	/// 
	/// Callback events: Use these to verify that advertising calls were sucessful, provide custom handling for advertising actions, or detect state transitions prior to an
	/// advertising action occurring.
	/// To add a custom advertising action, either subscribe to the AppAction event, or subscribe to a pre-existing event but examine the ActionType rather than comparing against a constant.
	/// </summary>
	public class AdvertisingEvents {
		private AdvertisingEvents() {}

		private static AdvertisingEvents instance = new AdvertisingEvents();

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static AdvertisingEvents Instance {
			get {
				return instance;
			}
		}
		
		#region Callback Events

		/// <summary>
		/// Event handler for advertising Open URL actions.
		/// </summary>
		public event EventHandler<AdvertisingOpenURLEventArgs> OpenURLAction;
		
		/// <summary>
		/// Event handler for advertising Open Store actions.
		/// </summary>
		public event EventHandler<AdvertisingOpenStoreEventArgs> OpenStoreAction;
		
		/// <summary>
		/// Event handler for advertising Show Ad actions.
		/// </summary>
		public event EventHandler<AdvertisingOpenAdEventArgs> ShowInterstitialAction;

		/// <summary>
		/// Event handler for advertising Rate actions.
		/// </summary>
		public event EventHandler<AdvertisingActionEventArgs> RateAction;
		
		/// <summary>
		/// Event handler for advertising Purchase actions.
		/// </summary>
		public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseAction;

		/// <summary>
		/// Event handler for advertising Purchase Non-Consumable actions.
		/// </summary>
		public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseNonconsumableAction;
		
		/// <summary>
		/// Event handler for advertising Application actions. This event will occur if the action is not one of the pre-defined actions listed above.
		/// </summary>
		public event EventHandler<AdvertisingAppEventArgs> AppAction;

		#endregion

		#region Event Argument classes
		
		/// <summary>
		/// Advertising action event arguments, containing the action string.
		/// </summary>
		public class AdvertisingActionEventArgs
			: EventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Sauron.AdvertisingEvents+AdvertisingActionEventArgs"/> class.
			/// </summary>
			/// <param name="sourceObj">Source object.</param>
			/// <param name="type">Action type.</param>
			/// <param name="info">Action info.</param>
			internal AdvertisingActionEventArgs (object sourceObj, string type, string info)
			{
				SourceObject = sourceObj;
				ActionType = type;
				ActionInfo = info;
			}
			
			/// <summary>
			/// Gets the source object of the event. If the event came from an ad, this will be the ad object.
			/// </summary>
			/// <value>The source object.</value>
			public object SourceObject {get; private set;}
			
			/// <summary>
			/// Gets the type of the action.
			/// </summary>
			/// <value>The type of the action.</value>
			protected string ActionType {get; private set;}
			
			/// <summary>
			/// Gets the action info.
			/// </summary>
			/// <value>The action info.</value>
			protected string ActionInfo {get; private set;}
			
			/// <summary>
			/// Setting this to true will prevent the default handler for this action to execute after all event handlers are processed.
			/// </summary>
			/// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
			public bool Handled { get; set; }
		}
		
		/// <summary>
		/// Advertising action event arguments, containing the action string.
		/// </summary>
		public class AdvertisingOpenURLEventArgs
			: AdvertisingActionEventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Sauron.AdvertisingEvents+AdvertisingOpenURLEventArgs"/> class.
			/// </summary>
			/// <param name="sourceObj">Source object.</param>
			/// <param name="url">URL to open.</param>
			internal AdvertisingOpenURLEventArgs (object sourceObj, string url)
				: base(sourceObj, "OpenURL", url)
			{
			}
			
			/// <summary>
			/// Gets the URL.
			/// </summary>
			/// <value>The URL.</value>
			public string URL {
				get { return ActionInfo; }
			}
		}

		/// <summary>
		/// Advertising open store event arguments, containing the game ID associated with the target platform.
		/// </summary>
		public class AdvertisingOpenStoreEventArgs
			: AdvertisingActionEventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Sauron.AdvertisingEvents+AdvertisingOpenStoreEventArgs"/> class.
			/// </summary>
			/// <param name="sourceObj">Source object.</param>
			/// <param name="identifier">An optional identifier for the game to open. May also include a second identifier, depending on the platform target.</param>
			internal AdvertisingOpenStoreEventArgs (object sourceObj, string identifier = null)
				: base(sourceObj, "OpenStore", identifier)
			{
			}
			
			/// <summary>
			/// Gets the game ID.
			/// </summary>
			/// <value>The game ID.</value>
			public string Identifier {
				get { return ActionInfo; }
			}
		}
		
		/// <summary>
		/// Advertising open ad event arguments, containing the ad point.
		/// This can be either an ad or an interstitial ad.
		/// </summary>
		public class AdvertisingOpenAdEventArgs
			: AdvertisingActionEventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Sauron.AdvertisingEvents+AdvertisingOpenAdEventArgs"/> class.
			/// </summary>
			/// <param name="sourceObj">Source object.</param>
			/// <param name="actionName">Action name.</param>
			/// <param name="adPoint">Ad point.</param>
			internal AdvertisingOpenAdEventArgs (object sourceObj, string actionName, string adPoint)
				: base(sourceObj, actionName, adPoint)
			{
			}
			
			/// <summary>
			/// Gets the ad point.
			/// </summary>
			/// <value>The ad point.</value>
			public string AdPoint {
				get { return ActionInfo; }
			}
		}
		
		/// <summary>
		/// Advertising purchase event arguments, containing the product ID.
		/// This event will be fired regardless of whether a purchase is a consumable or non-consumable product.
		/// </summary>
		public class AdvertisingPurchaseEventArgs
			: AdvertisingActionEventArgs
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Sauron.AdvertisingEvents+AdvertisingPurchaseEventArgs"/> class.
			/// </summary>
			/// <param name="sourceObj">Source object.</param>
			/// <param name="actionName">Action name.</param>
			/// <param name="productId">Product ID.</param>
			internal AdvertisingPurchaseEventArgs (object sourceObj, string actionName, string productId = null)
				: base(sourceObj, actionName, productId)
			{
			}
			
			/// <summary>
			/// Gets the product ID.
			/// </summary>
			/// <value>The product ID.</value>
			public string ProductId {
				get { return ActionInfo; }
			}
		}
		
		/// <summary>
		/// Application action event arguments, containing the action info (normally action info is after the ":").
		/// </summary>
		public class AdvertisingAppEventArgs
			: AdvertisingActionEventArgs
		{
			internal AdvertisingAppEventArgs(object sourceObj, string actionName, string actionInfo)
				: base(sourceObj, actionName, actionInfo)
			{
			}
			
			/// <summary>
			/// Gets the type of the action.
			/// </summary>
			/// <value>The type of action whose information is held in this event args.</value>
			new public string ActionType {
				get { return base.ActionType; }
			}
			
			/// <summary>
			/// Gets the action info.
			/// </summary>
			/// <value>The action infor of the supplied actionType.</value>
			new public string ActionInfo {
				get { return base.ActionInfo; }
			}
		}

		#endregion

		#region ActionString parsing
		
		/// <summary>
		/// Gets the action type and info from an advertising action string.
		/// </summary>
		/// <param name="action">Action string to decode.</param>
		/// <param name="actionType">Output: the action type</param>
		/// <param name="info">Output: the action info</param>
		public void ParseAdvertisingAction(string action, out string actionType, out string info)
		{
			if (action == null) {
				actionType = null;
				info = null;
				return;
			}
			
			string[] actionBits = action.Split(new char[] {
				':'
			}, 2);
			
			if (actionBits.Length != 2) {
				// No ':' means the whole string is the type and the info is empty, e.g. "Rate".
				actionType = action;
				info = string.Empty;
			} else {
				actionType = actionBits[0];
				info = actionBits[1];
			}

			// If this is one of our special fields, decode it:
			if (info.StartsWith(";") && info.Length > 1) {
				char delimiter = info[1];
				string keyString = ";" + delimiter + "android=";
				int androidKeyIndex = info.IndexOf(keyString);
				if (androidKeyIndex >= 0) {
					// E.g. info ";|android=123;|ios=9" gives "123"; if there is no closing ";|",
					// the value runs to the end.
					int valueIndex = androidKeyIndex + keyString.Length;
					int valueEndIndex = info.IndexOf(";" + delimiter, valueIndex);
					if (valueEndIndex < 0) {
						valueEndIndex = info.Length;
					}
					info = info.Substring(valueIndex, valueEndIndex - valueIndex);
				}
			}
		}

		#endregion
		
		#region Advertising Callbacks

		/// <summary>
		/// Executes the advertising action.
		/// </summary>
		/// <param name="sourceObj">The object that triggered this advertising action</param>
		/// <param name="action">The action string to execute.</param>
		/// <returns>Whether the advertising action was handled or not. This may be useful for determining if an alternative was used for an advertising action.</returns>
		public bool ActivateAdvertisingAction(object sourceObj, string action)
		{
			if (string.IsNullOrEmpty(action)) {
				return false;
			}
			
			string type;
			string info;
			ParseAdvertisingAction(action, out type, out info);
			
			// Each known type raises its event first; the built-in behaviour runs only if no
			// listener set Handled.
			switch (type) {
				case "OpenURL":
					if (!OnAdvertisingAction(OpenURLAction, new AdvertisingOpenURLEventArgs(sourceObj, info))) {
						ApplicationUtils.OpenURL(info);
					}
					break;
				case "OpenStore":
					if (!OnAdvertisingAction(OpenStoreAction, new AdvertisingOpenStoreEventArgs(sourceObj, info))) {
						Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore(info);
					}
					break;
				case "Rate":
					if (!OnAdvertisingAction(RateAction, new AdvertisingActionEventArgs(sourceObj, type, info))) {
						RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);
					}
					break;
				case "Purchase":
					if (!OnAdvertisingAction(PurchaseAction, new AdvertisingPurchaseEventArgs(sourceObj, type, info))) {
						IAP.purchaseConsumableProduct(info);
					}
					break;
				case "PurchaseNonconsumable":
					if (!OnAdvertisingAction(PurchaseNonconsumableAction, new AdvertisingPurchaseEventArgs(sourceObj, type, info))) {
						IAP.purchaseNonconsumableProduct(info);
					}
					break;
				case "ShowInterstitial":
					if (!OnAdvertisingAction(ShowInterstitialAction, new AdvertisingOpenAdEventArgs(sourceObj, type, info))) {
						// If the interstitial is not ready, this only starts loading it; the tap
						// is not replayed once it loads.
						if (AdManager.Instance.IsInterstitialReady(info)) {
							AdManager.Instance.ShowInterstitial(info, null, true, true);
						} else {
							AdManager.Instance.EnsureInterstitialLoading(info);
						}
					}
					break;
				default:
					if (!OnAdvertisingAction(AppAction, new AdvertisingAppEventArgs(sourceObj, type, info))) {
						// An unknown type returns false unless an AppAction listener marks it
						// handled.
						return false;
					}
					break;
			}
			return true;
		}
		
		/// <summary>
		/// Raises the given advertising action event, if it has any listeners.
		/// </summary>
		/// <param name="handler">The event handler to invoke.</param>
		/// <param name="e">The event arguments.</param>
		/// <returns>Whether a listener marked the action as handled.</returns>
		protected virtual bool OnAdvertisingAction<T> (EventHandler<T> handler, T e)
			where T : AdvertisingActionEventArgs
		{
			// With no listeners, Handled stays at its default of false, so the built-in action
			// runs.
			bool hasEventListeners = handler!=null && handler.GetInvocationList().Length > 0;
			if (hasEventListeners) {
				handler(this, e);
			}
			return e.Handled;
		}

		#endregion
	}
}
