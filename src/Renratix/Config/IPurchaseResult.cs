using System;
using Renratix.Saving;

namespace Renratix.Config
{
	/// <summary>
	/// The outcome of buying a store item; handling it calls back the success, failure or cancel
	/// action that fits.
	/// </summary>
	public interface IPurchaseResult
	{
		void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null);
	}
}
