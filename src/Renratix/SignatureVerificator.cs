using System;
using UnityEngine;

namespace Renratix
{
	public static class SignatureVerificator
	{
		/// <summary>
		/// Calls at most one callback, and either may be null. A receipt shorter than 100
		/// characters fails. Any other length succeeds with no further check of its content.
		/// </summary>
		public static void VerifyPurchase( IAPPurchase purchase, Action onSuccess, Action<string> onFailure )
		{
			if( purchase.Receipt.Length < 100 )
			{
				if( onFailure != null )
					onFailure( "Could not verify purchase from receipt" );
			}
			else
			{
				if( onSuccess != null )
					onSuccess();
			}
		}
	}
}
