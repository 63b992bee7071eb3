/*
 * Wraps Unity Purchasing in a static facade. init registers the initial products, sets the Google
 * Play key, and routes the listener's callbacks to the static handlers here. OnInitialized then
 * stores the controller, which every later purchase, product, restore and consume call depends on.
 * Store results are converted into Renratix event args and raised through three events. Fetched
 * products are cached for analytics, and restored receipts are kept in UnconsumedPurchases until
 * consumePurchase removes them.
 */
using System;
using System.Collections.Generic;
using Renratix.Analytics;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Renratix
{
	public static class IAP
	{
		public static event EventHandler<IAPProductListReceivedEventArgs> ProductListReceived;
		public static event EventHandler<IAPCompletionEventArgs> PurchaseCompleted;
		public static event EventHandler<EventArgs> UnconsumedPurchasesInitialized;

		public static bool IsUnconsumedPurchasesInitialized { get; private set; }

		
		/// <summary>
		/// Kept in a static field so the listener lives as long as the purchasing system that calls
		/// it.
		/// </summary>
		private static IAPStoreListener PurchaseListener;
		/// <summary>
		/// Stays null until the store reports successful initialization. It also stays null after a
		/// failed one.
		/// </summary>
		private static IStoreController PurchaseController;
		private static IExtensionProvider PurchaseExtensions;

		public static Dictionary<string, IAPPurchase> UnconsumedPurchases = new Dictionary<string, IAPPurchase>();

		private static Dictionary<string, IAPProduct> ReceivedProducts = new Dictionary<string, IAPProduct>();

		public static void init( string AndroidKey )
		{

			var builder = ConfigurationBuilder.Instance( StandardPurchasingModule.Instance() );
			builder.AddProducts( InAppPurchases.InitialPurchases );
			builder.Configure<IGooglePlayConfiguration>().SetPublicKey( AndroidKey );
			

			PurchaseListener = new IAPStoreListener();
			PurchaseListener.InitializedCallback = OnInitialized;
			PurchaseListener.InitializationFailedCallback = OnInitializeFailed;
			PurchaseListener.PurchasedFailedCallback = OnPurchaseFailed;
			PurchaseListener.ProcessPurchaseCallback = ProcessPurchase;
			
			UnityPurchasing.Initialize( PurchaseListener, builder );
		}
		
		
		private static void LogPurchaseStarted( string productID )
		{
			RenratixAnalyticsEvents.InAppPurchaseStarted( productID );
		}
		
		private static void LogPurchaseComplete( IAPPurchase purchase )
		{
			IAPProduct product;
			// Analytics for a completed purchase is only sent when the product has been seen in a
			// fetched product list.
			if( ReceivedProducts.TryGetValue( purchase.ProductID, out product ) )
			{
				RenratixAnalyticsEvents.InAppPurchaseCompleted( purchase, product );
			}
		}
		
		public static void requestProductData( List<ProductDefinition> products )
		{
			// On success, the whole controller product list is rebuilt, not just the requested
			// products.
			PurchaseController.FetchAdditionalProducts( new HashSet<ProductDefinition>( products ), RecievedProductList, FailedToRecievedProductList );
		}

		
		public static void purchaseConsumableProduct( string productId )
		{
			LogPurchaseStarted( productId );
			PurchaseController.InitiatePurchase( productId );
		}

		
		/// <summary>
		/// Takes the same steps as purchaseConsumableProduct. The product kind is not passed to the
		/// store here.
		/// </summary>
		public static void purchaseNonconsumableProduct( string productId )
		{
			LogPurchaseStarted( productId );
			PurchaseController.InitiatePurchase( productId );
		}
		
		
		public static void consumePurchase( IAPPurchase purchase )
		{
			// Called after every bought item is saved; only a purchase kept as unconsumed is there to confirm.
			if( purchase == null )
				return;
			// The purchase is dropped from the unconsumed set before the store is told. A product
			// the controller doesn't know is only removed locally.
			UnconsumedPurchases.Remove( purchase.ProductID );
			var product = PurchaseController.products.WithID( purchase.ProductID );
			if( product != null )
				PurchaseController.ConfirmPendingPurchase( product );
		}
		
		public static void RecievedProductList()
		{
			var products = new List<IAPProduct>();
			foreach( var product in PurchaseController.products.all )
			{
				products.Add( new IAPProduct( product ) );
			}

			OnProductListReceived( new IAPProductListReceivedEventArgs( products ) );
		}
		
		
		public static void FailedToRecievedProductList( InitializationFailureReason error )
		{
			string errorMsg;
			switch( error )
			{
			case InitializationFailureReason.PurchasingUnavailable:
				errorMsg = "in-app purchasing is unavailable";
				break;
			case InitializationFailureReason.NoProductsAvailable:
				errorMsg = "no Products are available for purchase";
				break;
			case InitializationFailureReason.AppNotKnown:
				errorMsg = "could not find purchases in the store";
				break;
			default:
				errorMsg = "an unknown error occured";
				break;
			}
			// Error results carry no product list, so OnProductListReceived keeps the previously
			// cached products.
			OnProductListReceived( new IAPProductListReceivedEventArgs( errorMsg ) );
		}

		// UNITY Purchasing delegates
		public static void OnInitialized( IStoreController controller, IExtensionProvider extensions )
		{
			PurchaseController = controller;
			PurchaseExtensions = extensions;
		}
		
		
		public static void OnInitializeFailed( InitializationFailureReason error )
		{
			// Only logged. The controller stays unset.
			Debug.Log("IAP FAILED TO INITIALIZE: " + error);
		}
		
		
		public static PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e )
		{
			var purchase = new IAPPurchase( e.purchasedProduct );
			// Subscribers run synchronously here, before Complete is returned to the store.
			OnPurchaseCompleted( new IAPCompletionEventArgs( purchase ) );
			LogPurchaseComplete( purchase );
			
			return PurchaseProcessingResult.Complete;
		}
		
		
		public static void OnPurchaseFailed( Product item, PurchaseFailureReason r )
		{
			string error = string.Empty;
			bool canceled = false;
			switch( r )
			{
			case PurchaseFailureReason.PurchasingUnavailable:
				error = "purchasing is not supported";
				break;
			case PurchaseFailureReason.ExistingPurchasePending:
				error = "a purchase is already in progress";
				break;
			case PurchaseFailureReason.ProductUnavailable:
				error = "product is not available";
				break;
			case PurchaseFailureReason.SignatureInvalid:
				error = "purchase validation failed";
				break;
			// Only a user cancel is flagged as canceled. Every other reason counts as a failure,
			// and each reason carries a non-null message.
			case PurchaseFailureReason.UserCancelled:
				error = "transaction was cancelled";
				canceled = true;
				break;
			case PurchaseFailureReason.PaymentDeclined:
				error = "payment was declined";
				break;
			case PurchaseFailureReason.DuplicateTransaction:
			case PurchaseFailureReason.Unknown:
			default:
				error = "an unknown error occured";
				break;
			}
			
			OnPurchaseCompleted( new IAPCompletionEventArgs( canceled, error ) );
		}
		
		
		public static void restoreCompletedTransactions()
		{
			// Products the store holds a receipt for were bought before: keep them as unconsumed and report them
			// like a completed purchase.
			foreach( var product in PurchaseController.products.all )
			{
				if( product.hasReceipt )
				{
					var purchase = new IAPPurchase( product );
					UnconsumedPurchases[purchase.ProductID] = purchase;
					OnPurchaseCompleted( new IAPCompletionEventArgs( purchase ) );
				}
			}
			// Raised even when no product has a receipt. The flag makes it fire only the first
			// time.
			OnUnconsumedPurchasesInitialized();
		}

		private static void OnPurchaseCompleted( IAPCompletionEventArgs args )
		{
			if( PurchaseCompleted != null )
				PurchaseCompleted( typeof( IAP ), args );
		}


		private static void OnProductListReceived( IAPProductListReceivedEventArgs args )
		{
			if( args.Products != null )
			{
				// Replaced wholesale, so products missing from the new list drop out of analytics
				// lookups.
				ReceivedProducts.Clear();
				foreach( var product in args.Products )
				{
					ReceivedProducts[product.ProductId] = product;
				}
			}

			if( ProductListReceived != null )
				ProductListReceived( typeof( IAP ), args );
		}

		private static void OnUnconsumedPurchasesInitialized()
		{
			if( !IsUnconsumedPurchasesInitialized )
			{
				IsUnconsumedPurchasesInitialized = true;
				if( UnconsumedPurchasesInitialized != null )
					UnconsumedPurchasesInitialized( typeof( IAP ), new EventArgs() );
			}
		}
	}
}
