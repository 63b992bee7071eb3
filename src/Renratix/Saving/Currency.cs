/*
 * Tracks one currency type within a save game: its balance, a configurable cap, spending and
 * in-game awards, and the notifications and analytics these raise. Balance combines transaction
 * totals, the stored game-data balance, merged Tapjoy totals for Tapjoy currencies, and the public
 * Offset. In-game gains and spends that name a source are summed per source and sent as one
 * analytics event once the configured coalescing limit is reached; anything still pending is
 * flushed on pause or when the game resigns. BecomeCurrentGame and ResignCurrentGame must be
 * called in pairs, since they add and remove the pause handler.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Renratix;
using Renratix.Config;
using Renratix.Analytics;
using Renratix.Sauron;
using Renratix.Util;

namespace Renratix.Saving
{
	public class Currency
	{
		public const string CurrencySpentNotification = "CurrencySpent";
		public const string CurrencyGainedNotification = "CurrencyGained";

		public const string AmountKey = "amount";
		public const string SourceKey = "source";

		public enum CurrencySourceType
		{
			Purchased,
			Withdrawn,
			EarnedFromTapjoy,
			EarnedFromPromoCode,
			EarnedInGame,
		}

		ISaveGameBase SaveGame;
		MergedTransactionDataBase Transactions;
		CurrencyData currency;
		CurrencyType Type;
		/// <summary>
		/// Added to Balance but not ActualBalance, so spending, the cap and MaxedOut see it while
		/// the Sauron level does not.
		/// </summary>
		public int Offset;
		
		/// <summary>
		/// Running totals per source awaiting an analytics event; an entry is removed once sent.
		/// </summary>
		Dictionary<string, int> pendingCurrencyGainedAmounts = new Dictionary<string, int>();
		Dictionary<string, int> pendingCurrencySpentAmounts = new Dictionary<string, int>();


		public Currency(CurrencyType type, ISaveGameBase saveGame) {
			Type = type;
			SaveGame = saveGame;
			currency = saveGame.GameDataBase.Currency;
			Transactions = saveGame.TransactionsBase;
		}

		public void CurrencyGained(string source, CurrencySourceType sourceType, int amount) {
			// A null or empty source skips the notification and analytics but still updates the
			// Sauron level.
			if (!string.IsNullOrEmpty(source)) {
				if (sourceType == CurrencySourceType.EarnedInGame) {
					NotificationCenter.DefaultCenter.PostNotification(CurrencyGainedNotification, this, new Dictionary<string, object> {
						{ AmountKey, amount },
						{ SourceKey, source }
					});
					int currTotal = pendingCurrencyGainedAmounts.Get(source, 0) + amount;
					pendingCurrencyGainedAmounts[source] = currTotal;
					CurrencyConfiguration currConfig = Type.GetConfiguration();
					
					// Send off the event when the pending amount is at least the event coalescing limit
					if (currConfig.EventCoalescingLimit.Get(source, 0) <= currTotal) {
						RenratixAnalyticsEvents.CurrencyGained(Type, source, sourceType, currTotal);
						pendingCurrencyGainedAmounts.Remove(source);
					}
				} else {
					// Gains from sources other than in-game play are reported immediately, without
					// a notification or coalescing.
					RenratixAnalyticsEvents.CurrencyGained(Type, source, sourceType, amount);
				}
			}
			UpdateSauronCurrencyLevel(amount);
		}
		
		public void CurrencySpent(string source, int amount) {
			if (!string.IsNullOrEmpty(source)) {
				NotificationCenter.DefaultCenter.PostNotification(CurrencySpentNotification, this, new Dictionary<string, object> {
					{ AmountKey, amount },
					{ SourceKey, source }
				});
				int currTotal = pendingCurrencySpentAmounts.Get(source, 0) + amount;
				pendingCurrencySpentAmounts[source] = currTotal;
				CurrencyConfiguration currConfig = Type.GetConfiguration();

				// Send off the event when the pending amount is at least the event coalescing limit
				if (currConfig.EventCoalescingLimit.Get(source, 0) <= currTotal) {
					RenratixAnalyticsEvents.CurrencySpent(Type, source, currTotal);
					pendingCurrencySpentAmounts.Remove(source);
				}
			}
			UpdateSauronCurrencyLevel(-amount);
		}
		
		/// <summary>
		/// Runs only when a PushManager instance exists; a currency marked both primary and
		/// secondary updates the primary value. Callers run this after the balance change, so
		/// ActualBalance already includes delta.
		/// </summary>
		public void UpdateSauronCurrencyLevel(int delta) {
			CurrencyConfiguration Configuration = Type.GetConfiguration();
			if (PushManager.Instance != null) 
			{
				if (Configuration.IsPrimarySauronCurrency || Configuration.IsSecondarySauronCurrency) 
				{
					if (Configuration.IsPrimarySauronCurrency) {
						RequestParameters.Instance.UpdatePrimaryValue(delta, ActualBalance);
					} else {
						RequestParameters.Instance.UpdateSecondaryValue(delta, ActualBalance);
					}
				}
			}
		}
		
		public void BecomeCurrentGame()
		{
			UpdateSauronCurrencyLevel(0);
			Aragog.Instance.OnPause += OnPause;
		}
		
		public void ResignCurrentGame()
		{
			Aragog.Instance.OnPause -= OnPause;
			SendPendingCurrencyChangeEventsNow();
		}
		
		void OnPause()
		{
			SendPendingCurrencyChangeEventsNow();
		}
		
		void SendPendingCurrencyChangeEventsNow()
		{
			SendPendingCurrencyChangeEvents(pendingCurrencyGainedAmounts, (source, amount) => {
				RenratixAnalyticsEvents.CurrencyGained(Type, source, Currency.CurrencySourceType.EarnedInGame, amount);
			});

			SendPendingCurrencyChangeEvents(pendingCurrencySpentAmounts, (source, amount) => {
				RenratixAnalyticsEvents.CurrencySpent(Type, source, amount);
			});
		}

		/// <summary>
		/// Every pending source is sent once, whether or not it reached its limit, and then the
		/// dictionary is emptied.
		/// </summary>
		void SendPendingCurrencyChangeEvents(Dictionary<string, int> pendingCurrencyChanges, Action<string, int> sendEventCall) {
			if (pendingCurrencyChanges != null) {
				foreach (var entry in pendingCurrencyChanges) {
					sendEventCall(entry.Key, entry.Value);
				}
				pendingCurrencyChanges.Clear();
			}
		}
		
		public void UpdateTotalAwardedFromOffers(int newTotalAmountAwardedForOffers) {
			if (Type.GetConfiguration().Tapjoy) {
				// SetTapjoyTotal returns the newly added amount, and only a positive increase is
				// reported; currencies without Tapjoy enabled throw instead.
				int currencyToAdd = Transactions.SetTapjoyTotal(newTotalAmountAwardedForOffers);
				if (currencyToAdd > 0) {
					RenratixAnalyticsEvents.CurrencyFromAds(Type, currencyToAdd);
					UpdateSauronCurrencyLevel(currencyToAdd);
				}
			} else {
				throw new InvalidOperationException(Type + " cannot be obtained by completing offers.");
			}
		}

		/// <summary>
		/// Returns 0 for non-positive amounts or when the balance is already at or above the cap.
		/// The cap is checked only beforehand, so with a cap of 100 and a balance of 90, an award
		/// of 30 brings the balance to 120 and returns 30.
		/// </summary>
		public int AwardInGame(int amount, string source) {
			if (amount > 0) {
				int currBalance = Balance;
				int max = MaxBalance;
				if (currBalance >= max) {
					return 0;
				}
				currency.Earn(Type, amount);
				CurrencyGained(source, CurrencySourceType.EarnedInGame, amount);
				return amount;
			}
			return 0;
		}

		public bool MaxedOut {
			get {
				return Balance >= MaxBalance;
			}
		}

		public bool Spend(int amount, string source) {
			// Zero is allowed; negative amounts and amounts above Balance, Offset included, are
			// refused without side effects.
			if (amount <= Balance && amount >= 0) {
				DoSpend(source, amount);
				return true;
			}
			return false;
		}
		public int ActualBalance {
			get {
				int balance = Transactions.GetCurrency(Type) + currency.GetBalance(Type);
				CurrencyConfiguration currInfo = Type.GetConfiguration();
				if (currInfo.Tapjoy) {
					balance += Transactions.GetTapjoyMergedCurrency();
				}
				return balance;
			}
		}
		public int Balance {
			get {
				return ActualBalance + Offset;
			}
		}
		
		public int MaxBalance {
			get {
				EvaluatorVariables context = new EvaluatorVariables();
				SaveGame.AddToContext(context);
				// Evaluated afresh on each access from the "Currency.<type>.Max" setting with the
				// save game's variables; int.MaxValue, the default, means no cap.
				return ConfigurationFile.Instance.GetIntValue("Currency." + Type + ".Max", context, int.MaxValue);
			}
		}


		public int BalanceDistanceToMax {
			get {
				// An uncapped currency reports int.MaxValue directly rather than subtracting the
				// balance from it.
				if (MaxBalance == int.MaxValue) {
					return int.MaxValue;
				}
				return (MaxBalance - Balance);
			}
		}

		public CurrencyType CurrencyType {
			get {
				return Type;
			}
		}

		protected void DoSpend(string source, int amount) {
			currency.Spend(Type, amount);
			CurrencySpent(source, amount);
		}
	}
}
