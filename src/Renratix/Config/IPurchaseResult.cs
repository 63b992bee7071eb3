using Renratix.Saving;
using System;

namespace Renratix.Config {
	/// <summary>
	/// The outcome of a store purchase; the handler calls the callback that fits it.
	/// </summary>
	public interface IPurchaseResult {
		void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null);
	}
}
