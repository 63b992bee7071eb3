/*
 * Holds a save's purchase and reward transactions, plus per-device Tapjoy totals, and derives
 * balances from them. Item counts, currency totals and the Tapjoy total are sums over the stored
 * data. They are cached in one dictionary keyed by item ID, currency type name or TapjoyBalanceID.
 * Expiration dates are cached separately. Each mutating method either updates the matching cache
 * entries in place or removes them, so the next read re-sums. Incoming transactions may be held as
 * unclaimed until ClaimTransaction moves them into the main list. Currency events are reported
 * through SaveGame, which BecomeCurrentGame must set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Renratix;
using Renratix.Analytics;
using Renratix.Sauron;
using Renratix.Saving;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving {
    /// <summary>
    /// Only the members marked [Serialize] are listed for serialization; the caches and SaveGame
    /// carry no such mark.
    /// </summary>
    [SerializationInclusionStrategy(InclusionStrategyLevel.All, InclusionStrategyLevel.All, IncludeProperties = InclusionStrategyLevel.None, IncludeFields = InclusionStrategyLevel.None)]
    public class MergedTransactionDataBase : ReflectionSerializable {
        [Serialize]
        protected List<TransactionData> Transactions = new List<TransactionData>();

        [Serialize]
        List<TransactionData> UnclaimedTransactions = new List<TransactionData>();

        [Serialize]
        Dictionary<string, TapjoyData> TapjoyBalances = new Dictionary<string, TapjoyData>();

        private const string TapjoyBalanceID = "TapjoyBalance";

        /// <summary>
        /// Sums cached by key; item IDs, currency type names and TapjoyBalanceID all share this one
        /// key space.
        /// </summary>
        private Dictionary<string, SecureValue> knownBalances;
        private Dictionary<string, DateTime> knownExpirationDates;

        /// <summary>
        /// Set by BecomeCurrentGame; AddTransaction with a non-empty Source and ClaimTransaction
        /// both dereference it.
        /// </summary>
        protected ISaveGameBase SaveGame;

        public MergedTransactionDataBase() { }

        //*************
        // Helper
        //************

        private Dictionary<string, SecureValue> KnownBalances {
            // Created on first use, so the cache starts empty whenever the object is new or
            // freshly loaded.
            get {
                if (knownBalances == null) {
                    knownBalances = new Dictionary<string, SecureValue>();
                }
                return knownBalances;
            }
        }

        private Dictionary<string, DateTime> KnownExpirationDates {
            get {
                if (knownExpirationDates == null) {
                    knownExpirationDates = new Dictionary<string, DateTime>();
                }

                return knownExpirationDates;
            }
        }


        //********
        // Public accessors
        //********

        public virtual void Merge(MergedTransactionDataBase other) {
            // Appends the other side's transactions whose Identifier is not already present. The
            // set is updated as it goes, so a duplicate within other is also added only once.
            // Unclaimed transactions are not merged.
            var transactionIds = new HashSet<string>(Transactions.Select(tx => tx.Identifier));
            foreach (var tx in other.Transactions) {
                if (!transactionIds.Contains(tx.Identifier)) {
                    transactionIds.Add(tx.Identifier);
                    Transactions.Add(tx);
                }
            }

            // For a device present on both sides, each field keeps the larger value independently:
            // ours Earned 10, ZeroValue 50 and theirs Earned 12, ZeroValue 40 give Earned 12,
            // ZeroValue 50. A device seen only on the other side is adopted as is.
            foreach (var tjKey in other.TapjoyBalances.Keys) {
                if (TapjoyBalances.ContainsKey(tjKey)) {
                    var ourTjData = TapjoyBalances[tjKey];
                    var theirTjData = other.TapjoyBalances[tjKey];
                    ourTjData.Earned = Mathf.Max(ourTjData.Earned, theirTjData.Earned);
                    ourTjData.ZeroValue = Mathf.Max(ourTjData.ZeroValue, theirTjData.ZeroValue);
                }
                else {
                    TapjoyBalances[tjKey] = other.TapjoyBalances[tjKey];
                }
            }
            // Cached sums may now be wrong, so all of them are dropped. Expiration dates are not
            // cleared here.
            KnownBalances.Clear();
        }

        public int GetTapjoyMergedCurrency() {
            SecureValue balance;
            if (!KnownBalances.TryGetValue(TapjoyBalanceID, out balance)) {
                // Sums Earned over every device's record, so rewards reported from several devices
                // add up.
                int total = TapjoyBalances.Values.Sum(tj => (int)tj.Earned);
                KnownBalances[TapjoyBalanceID] = balance = total;
            }
            return balance;
        }

        public int GetInventory(string itemID) {
            SecureValue amount;
            if (!KnownBalances.TryGetValue(itemID, out amount)) {
                // Sums the item across all transactions on a cache miss; AddTransaction keeps an
                // existing entry current afterwards.
                int v = Transactions.Sum(tx => tx.GetInventory(itemID));
                KnownBalances[itemID] = amount = v;
            }
            return amount;
        }

        public int GetCurrency(CurrencyType type) {
            SecureValue value;
            if (!KnownBalances.TryGetValue(type.ToString(), out value)) {
                int v = Transactions.Sum(tx => tx.GetCurrency(type));
                KnownBalances[type.ToString()] = value = v;
            }

            return value;
        }

        public int CountTransactionsWithWithdrawableCurrency(DateTime now, CurrencyType? type) {
            return Transactions.Count(tx => tx.GetWithdrawableCurrency(now, type) > 0);
        }

        public bool WithdrawAll(DateTime now) {
            bool withdrew = false;
            // Every transaction is asked to withdraw; none is skipped after the first success.
            foreach (TransactionData tx in Transactions) {
                if (tx.WithdrawFromAll(now)) {
                    withdrew = true;
                }
            }

            // Withdrawal changes currency sums, so every currency type's cached total is removed;
            // item counts stay cached.
            if (withdrew) {
                foreach (string type in Enum.GetNames(typeof(CurrencyType))) {
                    KnownBalances.Remove(type);
                }
            }

            return withdrew;
        }

        public int GetWithdrawableCurrency(DateTime now, CurrencyType type) {
            return Transactions.Sum(tx => tx.GetWithdrawableCurrency(now, type));
        }

        public int GetTotalRemainingTrustFundBalance(CurrencyType type) {
            return Transactions.Sum(tx => tx.GetRemainingTrustFundCurrency(type));
        }

        public DateTime GetExpirationDate(ExpirableItem item) {
            DateTime date;
            if (!KnownExpirationDates.TryGetValue(item.ID, out date)) {
                // Purchase dates of transactions containing this item, in UTC and in ascending
                // order.
                var dates = from tx in Transactions where tx.HasExpirable(item.ID) select tx.TransactionDate.ToUniversalTime() into txDate orderby txDate select txDate;
                DateTime newest = DateTime.MinValue;
                foreach (var txDate in dates) {
                    // A purchase made while the item is still active extends from the current
                    // expiry instead of from the purchase date. If CalculateExpirationDate added
                    // seven days, purchases on day 0 and day 3 would give day 7, then day 14. A
                    // further purchase on day 20 would give day 27.
                    if (txDate < newest) {
                        newest = item.CalculateExpirationDate(newest);
                    }
                    else {
                        newest = item.CalculateExpirationDate(txDate);
                    }
                }

                // With no matching transactions this caches DateTime.MinValue.
                KnownExpirationDates[item.ID] = date = newest;
            }

            return date;
        }

        public int Count { get { return Transactions.Count; } }

        public void AddTransaction(TransactionData txData) {
            // Matches claimed and unclaimed transactions alike, so adding the same Identifier
            // twice has no effect.
            if (TransactionExists(txData.Identifier)) {
                // already claimed!
                return;
            }

            Transactions.Add(txData);
            foreach (var pair in txData.GetInventoryEntries()) {
                // Cached balances are updated in place instead of cleared, keeping them correct
                // without a full re-sum.
                // A balance not cached yet stays uncached, so it is summed over all transactions
                // when next asked for.
                if (KnownBalances.ContainsKey(pair.Key)) {
                    KnownBalances[pair.Key] += pair.Value;
                }
            }

            foreach (var expirableId in txData.GetExpirables()) {
                KnownExpirationDates.Remove(expirableId);
            }

            // Runs for every currency type, which also reports currency gained through SaveGame
            // when the transaction has a Source.
            foreach (var type in (CurrencyType[])Enum.GetValues(typeof(CurrencyType))) {
                AddCurrencyToKnownBalances(txData.TransactionDate, txData, type);
            }

            // DateTime.MaxValue with no currency type asks for everything that could still be
            // withdrawn at any time. A zero result means the source reference is no longer needed.
            if (txData.Source != null) {
                if (txData.GetWithdrawableCurrency(DateTime.MaxValue, null) == 0) {
                    // no need to keep a reference to the effect if we've already withdrawn funds.
                    txData.Source = null;
                }
            }

            // Hook for subclasses, called once all caches have been updated.
            TransactionAdded(txData);
        }

        protected virtual void TransactionAdded(TransactionData txData) { }

        /// <summary>
        /// The now argument is not read; only txData and type decide the outcome.
        /// </summary>
        private void AddCurrencyToKnownBalances(DateTime now, TransactionData txData, CurrencyType type) {
            var key = type.ToString();
            int v = txData.GetCurrency(type);
            // Only positive amounts update an existing cache entry, and a type not yet cached is
            // left to be summed on the next GetCurrency.
            if (v > 0) {
                if (KnownBalances.ContainsKey(key)) {
                    KnownBalances[key] += v;
                }
            }

            // Reports once per currency type, including types whose amount v is zero.
            if (!string.IsNullOrEmpty(txData.Source)) {
                SaveGame.Currency.GetCurrency(type).CurrencyGained(txData.Source, Currency.CurrencySourceType.Purchased, v);
            }
        }

        public void AddUnclaimedTransaction(TransactionData txData) {
            if (TransactionExists(txData.Identifier)) {
                // already claimed!
                return;
            }

            UnclaimedTransactions.Add(txData);
        }

        /// <summary>
        /// Acts only if tx was in the unclaimed list, so a second claim of the same transaction
        /// does nothing.
        /// </summary>
        public void ClaimTransaction(TransactionData tx) {
            if (UnclaimedTransactions.Remove(tx)) {
                // A transaction with no Source is recorded under the label "promo code".
                string source = tx.Source ?? "promo code";

                // Clearing Source stops AddTransaction from reporting the currency as Purchased;
                // it is reported below as promo-code income instead.
                tx.Source = null;
                // Reading each balance here also fills the cache, which AddTransaction then
                // increments in place.
                var old = new Dictionary<CurrencyType, int>();
                foreach (var type in (CurrencyType[])Enum.GetValues(typeof(CurrencyType))) {
                    old[type] = GetCurrency(type);
                }

                AddTransaction(tx);

                foreach (var type in (CurrencyType[])Enum.GetValues(typeof(CurrencyType))) {
                    // Only the increase is reported: gold going from 100 to 150 reports 50, and a
                    // type that did not rise reports nothing.
                    int amt = GetCurrency(type) - old[type];
                    if (amt > 0) {
                        SaveGame.Currency.GetCurrency(type).CurrencyGained(source, Currency.CurrencySourceType.EarnedFromPromoCode, amt);
                    }
                }

                RenratixAnalyticsEvents.PromoCodeRedeemed(tx, source);
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller affect this object directly.
        /// </summary>
        public List<TransactionData> GetUnclaimedTransactions() {
            return UnclaimedTransactions;
        }

        /// <summary>
        /// Does not check that tx belongs to Transactions; if anything was withdrawn, all cached
        /// currency totals are removed.
        /// </summary>
        public void WithdrawForTransaction(TransactionData tx, DateTime now) {
            if (tx.WithdrawFromAll(now)) {
                foreach (string type in Enum.GetNames(typeof(CurrencyType))) {
                    KnownBalances.Remove(type);
                }
            }
        }

        public List<TransactionData> GetTransactionsWithWithdrawableCurrency(DateTime now, CurrencyType? currency) {
            return Transactions.Where(tx => tx.GetWithdrawableCurrency(now, currency) > 0).ToList();
        }

        /// <summary>
        /// Linear scans over both lists.
        /// </summary>
        public bool TransactionExists(string id) {
            if (Transactions.Any(tx => tx.Identifier == id)) {
                return true;
            }
            else if (UnclaimedTransactions.Any(tx => tx.Identifier == id)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears both caches and both transaction lists, which leaves TapjoyBalances untouched.
        /// </summary>
        public void ClearTransactions(ISaveGameBase saveGame) {
            KnownBalances.Clear();
            KnownExpirationDates.Clear();
            UnclaimedTransactions.Clear();

            var oldTransactions = new List<TransactionData>(Transactions);
            Transactions.Clear();

            // Runs after the lists are emptied, so anything it reads from this object sees no
            // transactions. An expirable found in several transactions is updated once for each of
            // them.
            foreach (var tx in oldTransactions) {
                foreach (var id in tx.GetExpirables()) {
                    var e = ConfigurationFile.Instance.Expirables.Get(id);
                    if (e != null) {
                        e.UpdateExpirationDate(saveGame);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the running total Tapjoy reports for this device and returns only the newly earned
        /// part.
        /// </summary>
        public int SetTapjoyTotal(int newTotalAmountAwardedForOffers) {
            string deviceID = DeviceUID.GetStandardDeviceID();
            TapjoyData tjData;
            int awardedForThisOffer = 0;
            // A device seen for the first time takes its current total as the baseline, so the
            // first report awards 0.
            if (!TapjoyBalances.TryGetValue(deviceID, out tjData)) {
                tjData = new TapjoyData();
                tjData.ZeroValue = newTotalAmountAwardedForOffers;
            }

            // With a baseline of 30, a total of 45 adds 15 to Earned, moves the baseline to 45 and
            // returns 15. A later 40 returns 0 and keeps the baseline at 45.
            if (tjData.ZeroValue < newTotalAmountAwardedForOffers) {
                awardedForThisOffer = newTotalAmountAwardedForOffers - tjData.ZeroValue;
                tjData.Earned += awardedForThisOffer;
                tjData.ZeroValue = newTotalAmountAwardedForOffers;
            }

            TapjoyBalances[deviceID] = tjData;

            // Drops the cached Tapjoy sum so GetTapjoyMergedCurrency re-sums with the new Earned
            // value.
            KnownBalances.Remove(TapjoyBalanceID);

            return awardedForThisOffer;
        }

        //****************************
        // Serialization Functions
        //***************************

        public void BecomeCurrentGame(ISaveGameBase saveGame) {
            // Links this object and every claimed and unclaimed transaction to the save game; call
            // it before adding or claiming transactions.
            SaveGame = saveGame;

            foreach (TransactionData tx in Transactions) {
                tx.SaveGame = saveGame;
            }

            foreach (TransactionData tx in UnclaimedTransactions) {
                tx.SaveGame = saveGame;
            }
        }

        //***********************************
        // For Debugging
        //**********************************
        public override string ToString() {
            // Debug text listing each transaction on its own line.
            var txString = string.Join("\n", Transactions.Select(e => e.ToString()).ToArray());
            var unclaimedTxString = string.Join("\n", UnclaimedTransactions.Select(e => e.ToString()).ToArray());
            return string.Format("[MergedTransactionData: Transactions=\n{0}\n, TapjoyBalances={1}, UnclaimedTransactions=\n{2}\n]", txString, TapjoyBalances, unclaimedTxString);

        }

        /// <summary>
        /// One record per device: ZeroValue is the last running total seen from Tapjoy, and Earned
        /// is the sum of increases above it.
        /// </summary>
        public class TapjoyData : ReflectionSerializable, IEquatable<TapjoyData> {
            public SecureValue ZeroValue = 0;
            public SecureValue Earned = 0;

            public TapjoyData() { }

            public override bool Equals(object other) {
                return ((IEquatable<TapjoyData>)this).Equals(other as TapjoyData);
            }

            public override int GetHashCode() {
                return ZeroValue.GetHashCode() ^ Earned.GetHashCode();
            }

            bool IEquatable<TapjoyData>.Equals(TapjoyData other) {
                if (other == null) {
                    return false;
                }

                // Equality compares the int values of both fields, so two records with equal
                // amounts are equal.
                return (int)other.ZeroValue == (int)ZeroValue && (int)other.Earned == (int)Earned;
            }

            public override string ToString() {
                return string.Format("[TapjoyData: ZeroValue={0}, Earned={1}]", ZeroValue, Earned);
            }
        }
    }
}
