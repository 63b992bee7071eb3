/*
 * Keeps a player's item counts: how many of each item were earned and spent, plus which items are
 * owned outright. Default items come from the static configuration once per process and seed every
 * new instance: a count above 1 becomes an earned count, and a count of 1 marks the item owned.
 * Ownership is stored twice, as a list and as a set built from it. Each method that changes
 * ownership updates both, and Deserialize rebuilds the set after loading. HasNontrivialData treats
 * an inventory equal to a fresh default instance as holding nothing worth saving.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
    public class InventoryData : ReflectionSerializable
    {
        /// <summary>
        /// Item id to starting count, filled by the static constructor from the "Inventory"
        /// section's "DefaultItems" list; every constructed InventoryData copies from it.
        /// </summary>
        public static readonly Dictionary<string, SecureValue> DefaultItems = new Dictionary<string, SecureValue>();

        [IgnoreNonTrivialValue]
        private Dictionary<string, SecureValue> inventoryEarned = new Dictionary<string, SecureValue>();        // store how many items were earned
        private Dictionary<string, SecureValue> inventorySpent = new Dictionary<string, SecureValue>();         // store how many items were spent

        [IgnoreNonTrivialValue]
        private List<string> owned = new List<string>();                // store the list of purchased items

        /// <summary>
        /// Set copy of owned for constant-time lookups; it is not serialized, so the constructor
        /// and Deserialize must both rebuild it from owned.
        /// </summary>
        [DoNotSerialize]
        private HashSet<string> ownedSet;

        static InventoryData()
        {
            var dict = StaticConfigurationFile.StaticConfig.GetChildDictionary("Inventory");
            if (dict.ContainsKey("DefaultItems"))
            {
                var itemList = dict.GetList<string>("DefaultItems");
                foreach (object item in itemList)
                {
                    // Entries that are not dictionaries are skipped without error.
                    if (item is Dictionary<string, object>)
                    {
                        var itemDict = item as Dictionary<string, object>;
                        var itemID = itemDict.Get<string, string, object>("id", null);
                        // A missing "count" means 1, so an entry with only an id becomes an owned
                        // item. An entry with no id or a count of zero or less is dropped.
                        var itemCount = itemDict.Get<int, string, object>("count", 1);

                        if (itemID != null && itemCount > 0)
                        {
                            // Dictionary.Add throws if the same id appears twice in the list.
                            DefaultItems.Add(itemID, itemCount);
                        }
                    }
                }
            }
        }

        public InventoryData()
        {
            foreach (var item in DefaultItems)
            {
                // Counts are always at least 1 here, so this splits counted items from single
                // owned ones. {"id":"gem","count":5} gives inventoryEarned["gem"] = 5, while
                // {"id":"hat"} puts "hat" in owned.
                if (item.Value > 1)
                {
                    inventoryEarned[item.Key] = item.Value;
                }
                else
                {
                    owned.Add(item.Key);
                }
            }

            ownedSet = new HashSet<string>(owned);
        }

        public override void Deserialize(IDeserializer deserializer)
        {
            base.Deserialize(deserializer);
            // Must run after base.Deserialize has filled owned, or the set would reflect the
            // pre-load list.
            ownedSet = new HashSet<string>(owned);
        }

        public int GetEarned(string id)
        {
            return inventoryEarned.Get<SecureValue, string, SecureValue>(id, 0);
        }

        public void SetEarned(string id, int amount)
        {
            inventoryEarned[id] = amount;
        }

        public int GetSpent(string id)
        {
            return inventorySpent.Get<SecureValue, string, SecureValue>(id, 0);
        }

        public void SetSpent(string id, int amount)
        {
            inventorySpent[id] = amount;
        }

        /// <summary>
        /// Clears both counts and ownership for id; an id that was never recorded is a no-op.
        /// </summary>
        public void ResetInventory(string id)
        {
            inventorySpent.Remove(id);
            inventoryEarned.Remove(id);
            
            //  trying to reset id to non-owned status
            if (ownedSet.Remove(id))
            {
                owned.Remove(id);
            }
        }

        public bool GetOwned(string id)
        {
            return ownedSet.Contains(id);
        }

        public void SetOwned(string id, bool own)
        {
            // Changes only on a real change of state, so owned never gains a duplicate entry and
            // the list and set stay equal.
            if (own != ownedSet.Contains(id))
            {
                if (own)
                {
                    owned.Add(id);
                    ownedSet.Add(id);
                }
                else
                {
                    owned.Remove(id);
                    ownedSet.Remove(id);
                }
            }
        }

        public override bool HasNontrivialData()
        {
            if (base.HasNontrivialData())
            {
                return true;
            }

            // A new instance holds only the default items, so an inventory that has returned to
            // its defaults reports false here.
            return DiffersFrom(new InventoryData());
        }

        /// <summary>
        /// Writes "Name=count" pairs using display names from the live inventory configuration.
        /// {gem:5, coin:2} becomes "Gem=5, Coin=2", and an id missing from the configuration prints
        /// as "Unknown Item (id)".
        /// </summary>
        private static void DictToString(StringBuilder builder, Dictionary<string, SecureValue> dict)
        {
            foreach (var id in dict.Keys)
            {
                var item = Renratix.Config.ConfigurationFile.Instance.Inventory.Get(id);
                string name = item != null ? item.Name : "Unknown Item (" + id + ")";
                builder.AppendFormat("{0}={1}, ", name, dict[id]);
            }

            // Nothing was appended for an empty dictionary, so trimming is skipped to avoid
            // cutting the text before it.
            if (dict.Count > 0)
            {
                // remove the last ", "
                builder.Remove(builder.Length - 2, 2);
            }
        }

        /// <summary>
        /// Produces text like "[InventoryEarned: {Gem=5}, InventorySpent: {}, Owned: [hat, cap]]".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("[InventoryEarned: {");
            DictToString(builder, inventoryEarned);
            builder.Append("}, InventorySpent: {");
            DictToString(builder, inventorySpent);
            builder.Append("}, Owned: [");
            bool first = true;
            foreach (var item in owned)
            {
                if (!first)
                    builder.Append(", ");
                first = false;
                builder.Append(item);
            }
            builder.Append("]]");

            return builder.ToString();
        }
    }
}
