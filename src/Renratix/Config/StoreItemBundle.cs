/*
 * Implements a store item whose goods are an AwardData parsed from the "contents" entry. That same
 * data drives three things: unlocking, what AwardGoods hands out, and lookups of whether an
 * inventory or expirable item is included.
 */
using System.Collections.Generic;
using System.Linq;
using Renratix.Saving;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Config
{
    public class StoreItemBundle : StoreItem
    {
        public readonly AwardData Contents;

        public readonly string QuantityDescription;

        public StoreItemBundle(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(config, dict, sortOrder)
        {
            var savedAwardData = dict.Get<Dictionary<string, object>, string, object>("contents", null);

            QuantityDescription = dict.Get<string, string, object>("quantityDescription", null);

            var parsedAwardData = AwardDataParser.Instance.ConstructFromDictionary(savedAwardData, null);
            // Missing or unparsable contents are logged and replaced with an empty AwardData, so
            // Contents is never null.
            if (parsedAwardData == null)
            {
                Debug.LogError("Store item bundle " + ID + " has no contents");
                parsedAwardData = new AwardData();
            }
            Contents = parsedAwardData;
        }

        public override bool GetUnlocked(ISaveGameBase saveGame = null, EvaluatorVariables context = null)
        {
            // Without a save game, the contents check is skipped and only the base unlock variable
            // decides.
            return (saveGame == null || Contents.IsValid(saveGame)) &&
                   base.GetUnlocked(saveGame, context);
        }

        protected override void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction)
        {
            // On the store path, the contents are only attached to the transaction record and
            // nothing is applied here. The quantity is then not used.
            if (transaction != null)
            {
                transaction.Contents = Contents;
            }
            else
            {
                // On the virtual-currency path, the contents are applied once per unit. For
                // example, a quantity of 3 applies them three times.
                for (int i = 0; i < quantity; i++)
                {
                    Contents.ApplyAwards(game, ID);
                }
            }
        }

        public bool IncludesItem(InventoryItem inventoryItem)
        {
            return Contents.GetInventory(inventoryItem.ID) != null;
        }

        public bool IncludesExpirable(ExpirableItem expirableItem)
        {
            return Contents.GetExpirable(expirableItem.ID) != null;
        }

        public override string PrimaryInventoryItem
        {
            get
            {
                // Takes the first inventory entry in the order Contents.GetInventory yields them.
                // Returns null when there is none.
                var firstInventory = Contents.GetInventory().FirstOrDefault();
                if (firstInventory != null)
                {
                    return firstInventory.ItemID;
                }
                return null;
            }
        }
    }
}
