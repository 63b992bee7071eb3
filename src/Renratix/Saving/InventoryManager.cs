using UnityEngine;
using Renratix.Util;

namespace Renratix.Saving {
    public class InventoryManager {

        private MergedTransactionDataBase transactions;
        private InventoryData inventory;

        /// <summary>
        /// Creates a new manager, wrapping an inventory and a transaction database.
        /// </summary>
        /// <param name="saveGame">
        /// Save game.
        /// </param>
        public InventoryManager(ISaveGameBase saveGame) {
            this.transactions = saveGame.TransactionsBase;
            this.inventory = saveGame.GameDataBase.Inventory;
        }

        /// <summary>
        /// Gets the inventory count of the specified id.
        /// </summary>
        /// <param name='id'>
        /// Identifier of the inventory to look up.
        /// </param>
        public int this[string id] {
            get {
                // Count is the transaction total, plus 1 if the owned flag is set, plus earned,
                // minus spent. Example: 2 from transactions, owned, 3 earned, 1 spent gives 2 + 1
                // + 3 - 1 = 5.
                return transactions.GetInventory(id) + (inventory.GetOwned(id) ? 1 : 0) + inventory.GetEarned(id) - inventory.GetSpent(id);
            }
        }

        /// <summary>
        /// Determines whether any amount of the given inventory id is owned.
        /// This is useful to check if an object is unlocked.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the specified id has a non-zero count; otherwise, <c>false</c>.
        /// </returns>
        /// <param name='id'>
        /// Identifier.
        /// </param>
        public bool OwnAny(string id) {
            // Same total as the indexer, compared against spent so that no sum is needed; the
            // owned flag alone is enough to count as owning some.
            return inventory.GetOwned(id) || transactions.GetInventory(id) + inventory.GetEarned(id) > inventory.GetSpent(id);
        }

        /// <summary>
        /// Spends the given amount of the id. If there is not enough of the id to spend,
        /// nothing occurs and false is returned. If there are enough, the spending is recorded
        /// and true is returned.
        /// </summary>
        /// <param name='id'>
        /// Identifier of the id to spend.
        /// </param>
        /// <param name='amount'>
        /// Amount of the id to spend.
        /// </param>
        public bool Spend(string id, int amount = 1) {
            // The owned flag is folded into earned first, so the spend is recorded against a plain
            // earned count and the flag stays in step with it.
            ConvertOwnedToEarned(id);

            var currentCount = this[id];
            // Not enough to spend leaves the save as it is, apart from the owned-to-earned change
            // above.
            if(currentCount < amount) {
                return false;
            }

            inventory.SetSpent(id, inventory.GetSpent(id) + amount);
            return true;

        }

        /// <summary>
        /// converts an owned inventory item to an earned item.
        /// </summary>
        /// <param name="id">Id.</param>
        private void ConvertOwnedToEarned(string id) {
            // An owned item counts as exactly 1, so it becomes earned = 1. This overwrites earned,
            // so it assumes earned was 0 while the flag was set, which is how AwardInGame sets it.
            if (inventory.GetOwned(id)) {
                inventory.SetOwned(id, false);
                inventory.SetEarned(id, 1);
            }
        }

        /// <summary>
        /// Resets the given id to the given value. This is for an edge case where
        /// there are no earned or spent values, but there is an external value.
        /// It is not designed for general use.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="amount">Amount.</param>
        public void ResetToValue(string id, int amount) {
            inventory.ResetInventory(id);
            // A count of exactly 1 is stored as the owned flag; zero or negative amounts leave the
            // item cleared.
            if (amount == 1) {
                inventory.SetOwned(id, true);
            } else if (amount > 0) {
                inventory.SetEarned(id, amount);
            }
        }

        /// <summary>
        /// Unlike Spend, this never fails: the amount is capped at the current count, so the total
        /// can go down to 0 but not below it.
        /// </summary>
        public void Subtract(string id, int amount) {
            ConvertOwnedToEarned(id);
            var currentCount = this[id];
            if (amount > currentCount) {
                amount = currentCount;
            }
            inventory.SetSpent(id, inventory.GetSpent(id) + amount);
        }

        /// <summary>
        /// Occurs when a player earns an inventory item while playing the game.
        /// </summary>
        /// <param name="id">The type of inventory item to award.</param>
        /// <param name="amount">Amount.</param>
        public void AwardInGame(string id, int amount = 1) {
            // The first single award on an empty item only sets the owned flag. Any other case
            // converts the flag and adds to earned, so the flag and earned are never both in use.
            if (amount == 1 && inventory.GetEarned(id) == 0 && !inventory.GetOwned(id) && transactions.GetInventory(id) == 0) {
                inventory.SetOwned(id, true);
            } else {
                ConvertOwnedToEarned(id);
                var count = amount + inventory.GetEarned(id);
                inventory.SetEarned(id, count);
            }
        }

        /// <summary>
        /// Overrides the current count of the given inventory item.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="amount">Amount.</param>
        public void OverrideCurrentValue(string id, int amount) {
            // Spent is set to the transaction total so that it cancels it out. The count then
            // comes only from earned, which is set to amount.
            ConvertOwnedToEarned(id);
            inventory.SetEarned(id, amount);
            inventory.SetSpent(id, transactions.GetInventory(id));
        }

        /// <summary>
        /// Initialize evaluator functions - should be called before any possible use!
        /// </summary>
        public static void Initialize() {
            // The @Inventory check guards against registering the three functions twice, so
            // calling this more than once does no harm.
            if (EvaluatorFunctions.HasFunction("@Inventory") == false) {
                EvaluatorFunctions.AddFunction("@Inventory", (context, id) => context.GetSaveGame().Inventory[id]);
                EvaluatorFunctions.AddFunction("@InventorySpent", (context, id) => context.GetSaveGame().GameDataBase.Inventory.GetSpent(id));
                EvaluatorFunctions.AddFunction("@InventoryEarned", (context, id) => context.GetSaveGame().GameDataBase.Inventory.GetEarned(id));
            }
        }
    }
}
