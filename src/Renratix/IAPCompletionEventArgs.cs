/*
 * Carries the outcome of a store purchase to PurchaseCompleted subscribers. Success has a purchase
 * and no error. Failure has an error and a canceled flag, and a null Purchase.
 */
using System;
using UnityEngine;

namespace Renratix
{
	public class IAPCompletionEventArgs : EventArgs
	{
		public IAPCompletionEventArgs( bool canceled, string error, bool nonFinal = false )
		{
			Success = false;
			Canceled = canceled;
			Error = error;
			NonFinal = nonFinal;
		}

		public IAPCompletionEventArgs( IAPPurchase purchase )
		{
			Success = true;
			Purchase = purchase;
		}

		/// <summary>
		/// Builds the purchase from raw strings and then takes the success path.
		/// </summary>
		public IAPCompletionEventArgs( string productID, string purchaseID, string receipt, string payload ) : this( new IAPPurchase( productID, purchaseID, receipt, payload ) ) { }

		public bool Success { get; private set; }
		public bool Canceled { get; private set; }
		/// <summary>
		/// Only the failure constructor can set this, and it defaults to false.
		/// </summary>
		public bool NonFinal { get; private set; }
		public string Error { get; private set; }
		public IAPPurchase Purchase { get; private set; }

		public override string ToString()
		{
			return string.Format( "[IAPCompletionEventArgs: Success={0}, Canceled={1}, NonFinal={2}, Error={3}, Purchase={4}]", Success, Canceled, NonFinal, Error, Purchase );
		}
	}
}
