using System.Collections.Generic;
using UnityEngine;
using Renratix.Crypto;
using Renratix.Util;
using Renratix.Sauron;
using Renratix.Analytics;
using Renratix.Config;
using System.Linq;
using Renratix.Saving;

namespace Renratix.Saving {
    public interface ISaveGameBase {
        IdentityData Identity { get; }
        GameDataBase GameDataBase { get; }
        MergedTransactionDataBase TransactionsBase { get; }
        void AddToContext(EvaluatorVariables context);
        CurrencyManager Currency { get; }
        PromoCodeRedeemer PromoCodesBase { get; }
        ExpirablesManager Expirables { get; }
        InventoryManager Inventory { get; }
    }

    // This must be a class so that it can be worked with by reference.
    public class SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> : ISaveGameBase where TMainData : MainDataBase<TGameData, TMergedTransactionData> where TGameData : GameDataBase where TMergedTransactionData : MergedTransactionDataBase where TPromoCodeRedeemer : PromoCodeRedeemer, new() {

        // Data which is saved. Inheritors may add more fields.
        readonly IdentityData identity;
        public IdentityData Identity {
            get { return identity; }
        }

        TGameData gameData;
        public TGameData GameData {
            get { return gameData; }
        }
        public GameDataBase GameDataBase {
            get { return gameData; }
        }

        TMergedTransactionData transactions;
        public TMergedTransactionData Transactions {
            get { return transactions; }
        }
        public MergedTransactionDataBase TransactionsBase {
            get { return transactions; }
        }

        internal TMainData LastSaveData;

        public TPromoCodeRedeemer PromoCodes { get; private set; }
        public PromoCodeRedeemer PromoCodesBase {
            get { return PromoCodes; }
        }

        /// <summary>
        /// Gets the currency manager.
        /// </summary>
        /// <value>The currency.</value>
        public CurrencyManager Currency { get; private set; }

        /// <summary>
        /// Gets the expirables manager.
        /// </summary>
        /// <value>The expirables.</value>
        public ExpirablesManager Expirables { get; private set; }

        /// <summary>
        /// Gets the inventory manager.
        /// </summary>
        /// <value>The inventory.</value>
        public InventoryManager Inventory { get; private set; }

        public SaveGameBase(TMainData data) {
            this.identity = data.IdentityData;
            this.gameData = data.GameData;
            this.transactions = data.TransactionData;
            // The redeemer is given its save before the managers are made. InventoryManager reads
            // TransactionsBase and GameDataBase here, so those fields must already be set.
            PromoCodes = new TPromoCodeRedeemer();
            PromoCodes.SaveGame = this;
            Currency = new CurrencyManager(this);
            Expirables = new ExpirablesManager(this);
            Inventory = new InventoryManager(this);
        }

        public SaveGameBase(TGameData gameData, IdentityData identities, TMergedTransactionData transactions) {
            this.identity = identities;
            this.gameData = gameData;
            this.transactions = transactions;
            PromoCodes = new TPromoCodeRedeemer();
            PromoCodes.SaveGame = this;
            Currency = new CurrencyManager(this);
            Expirables = new ExpirablesManager(this);
            Inventory = new InventoryManager(this);
        }
        #region Overridable
        protected bool ManualResolutionMerge { get; private set; }

        // Merge in data from disk into ourselves, either because we just loaded
        // or we were updated by an external source during [AbstractGame.Synchronize]()
        public virtual void Merge(TMainData other) {
            // Identity is taken from the other data only when this save has none, so an existing
            // identity is never replaced. Game data is not merged here; only transactions are.
            if(string.IsNullOrEmpty(Identity.ID)) {
                Identity.ID = other.IdentityData.ID;
                Identity.IdentityName = other.IdentityData.IdentityName;
                Identity.Provider = other.IdentityData.Provider;
            }

            Transactions.Merge(other.TransactionData);
        }

        public virtual void Merge(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> other) {
            if (string.IsNullOrEmpty(Identity.ID)) {
                Identity.ID = other.Identity.ID;
                Identity.IdentityName = other.Identity.IdentityName;
                Identity.Provider = other.Identity.Provider;
            }

            Transactions.Merge(other.Transactions);
        }

        public virtual void PrepareForMerge(bool manualResolution) {
            this.ManualResolutionMerge = manualResolution;
        }

        public virtual void FinishMerge() {
            this.ManualResolutionMerge = false;
        }

        // Allow variations (mostly demo mode) to say whether this data is worth saving.
        public virtual bool HasNontrivialData() {
            return Transactions.HasNontrivialData() || GameData.HasNontrivialData();
        }

        // Test game data for sanity, say if we are cheating, whether we have lost bits of transactions
        // overwritten by a player's mis-merged transaction data, etc.
        public virtual bool Validate() {
            return GameData.Validate() && Transactions.Validate();
        }

        public virtual void CollectDifferences(SaveGameBase<TMainData, TGameData, TMergedTransactionData, TPromoCodeRedeemer> originalGame, List<Difference> differences, CollectDifferencesContext context) {
            context.SaveGame = this;
            GameData.CollectDifferences(originalGame.GameData, differences, "Game", context);
            Difference.AddNewIfDifferent(differences, "Identity", "ID", originalGame.Identity.ID, Identity.ID);
            Difference.AddNewIfDifferent(differences, "Identity", "IdentityName", originalGame.Identity.IdentityName, Identity.IdentityName);
            Difference.AddNewIfDifferent(differences, "Identity", "Provider", originalGame.Identity.Provider, Identity.Provider);

            this.Transactions.CollectDifferences(originalGame.Transactions, differences, "Transactions", context);
        }
        #endregion

        #region Public API

        /// <summary>
        /// Actions taken when this game becomes the active save.
        /// </summary>
        public void BecomeCurrentGameBase() {
            // Transactions are activated first, so the promo and currency handlers run against the
            // current transactions. A URL replayed by PromoCodes can add a transaction at this
            // point.
            Transactions.BecomeCurrentGame(this);
            PromoCodes.BecomeCurrentGame();
            Currency.BecomeCurrentGame();
            BecomeCurrentGame();
        }

        /// <summary>
        /// ACtions taken when this game is no longer active.
        /// </summary>
        public void ResignCurrentGameBase() {
            // Transactions have no resign step here, unlike BecomeCurrentGameBase.
            PromoCodes.ResignCurrentGame();
            Currency.ResignCurrentGame();
            ResignCurrentGame();
        }

        /// <summary>
        /// Overridable method called by <see cref="BecomeCurrentGameBase"/>.
        /// </summary>
        public virtual void BecomeCurrentGame() {

        }

        /// <summary>
        /// Overridable method called by <see cref="ResignCurrentGameBase"/>.
        /// </summary>
        public virtual void ResignCurrentGame() {

        }
        #endregion

        #region Evaluator and Loading
        public void AddToContext(EvaluatorVariables context) {
            // GetSaveGame reads this "SaveGame" key, which lets evaluator functions find this
            // save.
            context.SetContextValue("SaveGame", this);
        }
        #endregion
    }
}
