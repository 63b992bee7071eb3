using System;
using Renratix.Util;
using Renratix.Config;

namespace Renratix.Saving
{
    /// <summary>
    /// Manages the amount of time remaining for various expirable items owned by the player. This allows
    /// the player to purchase an item in game using currency, or in the store (in-app-purchase) to gain the item. Versions of
    /// the item already owned are calculated into the time awarded.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Items are "purchased" in the game when they are made available and an in-game currency is spent
    /// for them. This is handled by <see cref="PurchaseInGame"/>.
    /// </para>
    /// <para>
    /// Items are "purchased" when transactions are applied to a save game; if the transaction contains an expirable
    /// item's ID, it can be purchased. If more of the item has already been owned relative to <see cref="GameTime.Now"/>, the
    /// new expiration date is extended appropriately.
    /// </para>    
    /// </remarks>
    public class ExpirablesManager
    {

        private ISaveGameBase SaveGame;
        private MergedTransactionDataBase Transactions;
        private ExpirableData Expirables;

        public ExpirablesManager(ISaveGameBase saveGame)
        {
            this.SaveGame = saveGame;
            this.Transactions = saveGame.TransactionsBase;
            this.Expirables = saveGame.GameDataBase.Expirables;
        }

        /// <summary>
        /// Gets the date on which the specified expirable item expires as of now.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The date and time the item expires (in game or because of a transaaction, whichever is later.</returns>
        public DateTime GetExpirationDate(ExpirableItem item) {
            // The later of the transaction-granted date and the in-game date wins.
            DateTime transDate = Transactions.GetExpirationDate(item);
            DateTime expDate = Expirables.GetExpirationDate(item.ID);

            return (transDate > expDate) ? transDate : expDate;
        }

        /// <summary>
        /// Purchases an expirable item in game, extending its expiration date.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="referenceDate">The date to extend from, or null to use the current game time.</param>
        public void PurchaseInGame(ExpirableItem item, DateTime? referenceDate = null)
        {
            DateTime baseDate = referenceDate ?? GameTime.Now;
            DateTime currentExpirationDate = GetExpirationDate(item);
            // Unexpired time is kept by extending from the current expiration rather than from
            // now. For example, with 2 days left, a 7-day item ends 9 days from now. If the item
            // has expired, the extension runs from baseDate.
            if (currentExpirationDate > baseDate)
            {
                baseDate = currentExpirationDate;
            }

            DateTime newExpirationDate = item.CalculateExpirationDate(baseDate);
            // Only the in-game record is updated. Transaction-granted time is left unchanged.
            Expirables.SetExpirationDate(item.ID, newExpirationDate, SaveGame);

        }

    }
}
