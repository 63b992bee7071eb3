/*
 * Adapts Unity's IStoreListener to four assignable delegates, so a static class can handle the
 * callbacks. Every delegate is invoked without a null check, so each must be assigned before
 * initialization starts, which IAP.init does.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

namespace Renratix
{	
	public class IAPStoreListener : IStoreListener
	{
		// delegates
		public delegate PurchaseProcessingResult ProcessPurchaseDelegate( PurchaseEventArgs e );
		public Action<IStoreController, IExtensionProvider> InitializedCallback;
		public Action<InitializationFailureReason> InitializationFailedCallback;
		public Action<Product, PurchaseFailureReason> PurchasedFailedCallback;
		public ProcessPurchaseDelegate ProcessPurchaseCallback;
		
		
		#region IStoreListener
		
		public void OnInitialized( IStoreController controller, IExtensionProvider extensions )
		{
			InitializedCallback( controller, extensions );
		}
		
		
		public void OnInitializeFailed( InitializationFailureReason error )
		{
			InitializationFailedCallback( error );
		}
		
		
		public void OnPurchaseFailed( Product item, PurchaseFailureReason r )
		{
			PurchasedFailedCallback( item, r );
		}
		
		
		public PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e )
		{
			return ProcessPurchaseCallback( e );
		}
		#endregion
	}
}
