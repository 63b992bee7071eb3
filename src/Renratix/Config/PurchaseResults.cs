/*
 * Implements purchase results that call back at once on success or failure, and a deferred result
 * whose outcome may arrive before or after HandlePurchaseResult attaches the callbacks. In the
 * deferred case, Finish and HandlePurchaseResult each record their half, and whichever comes
 * second dispatches, so callbacks fire once regardless of which call comes first.
 */
using Renratix.Saving;
using System;

namespace Renratix.Config {
	public class PurchaseResultSuccess : IPurchaseResult {

		public virtual void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null) {
			if (onSuccess != null) {
				onSuccess();
			}
			return;
		}
	}
	public class PurchaseResultFailure : IPurchaseResult {
		public virtual void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess, Action onFailure, Action onCancel, Func<bool> returnToPointOfPurchase) {
			if (onFailure != null) {
				onFailure();
			}
			return;
		}
	}
	public class PurchaseResultDeferred : IDeferredPurchaseResult, IPurchaseResult {
		protected Action OnSuccess;
		protected Action OnFailure;
		protected Action OnCancel;

		protected bool Finished;
		protected DeferredPurchaseResultState State;
		protected bool HandleCalled;
		protected string ErrorMessage;

		/// <summary>
		/// If callbacks are already attached the result dispatches now; otherwise the state is
		/// saved for HandlePurchaseResult.
		/// </summary>
		public void Finish(DeferredPurchaseResultState state, string errorMessage = null) {
			this.ErrorMessage = errorMessage;
			if (HandleCalled) {
				HandleResult(state);
			} else {
				Finished = true;
				State = state;
			}
		}

		/// <summary>
		/// The callbacks are stored on every call; if Finish already ran, the saved state is
		/// dispatched immediately.
		/// </summary>
		public virtual void HandlePurchaseResult(ISaveGameBase saveGame, Action onSuccess = null, Action onFailure = null, Action onCancel = null, Func<bool> returnToPointOfPurchase = null) {
			this.OnSuccess = onSuccess;
			this.OnFailure = onFailure;
			this.OnCancel = onCancel;
			if (Finished) {
				HandleResult(State);
			} else {
				HandleCalled = true;
			}
		}

		protected virtual void HandleResult(DeferredPurchaseResultState state) {
			if (state == DeferredPurchaseResultState.Success) {
				if (OnSuccess != null) {
					OnSuccess();
				}
			} else if (state == DeferredPurchaseResultState.Cancel && OnCancel != null) {
				OnCancel();
			} else {
				if (OnFailure != null) {
					OnFailure();
				}
			}
		}
	}

}
