/*
 * Represents an award of one expirable item, identified by ID and looked up in the loaded
 * configuration whenever it is applied, displayed or measured. Its key includes the item ID, so
 * AwardData.Add pairs it only with an entry for the same item. Combine then keeps the existing
 * entry, so granting the same expirable twice yields a single entry.
 */
using System;
using System.Collections.Generic;
using Renratix.Util;
using UnityEngine;
using Renratix.Config;

namespace Renratix.Saving
{
	public class AwardEntryExpirable : AwardEntry
    {
        public string ExpirableItemID;

        /// <summary>
        /// Leaves ExpirableItemID unset; the key carries a placeholder instead of an ID.
        /// </summary>
        internal AwardEntryExpirable() : base("Award.Expirable.<Unset>", 1) {}

        public AwardEntryExpirable(string expirableItem)
            : base("Award.Expirable." + expirableItem, 1)
        {
            ExpirableItemID = expirableItem;
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            var itemConfig = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);

            // Hands the item configuration to the save game's expirables as an in-game purchase.
            saveGame.Expirables.PurchaseInGame(itemConfig);
        }

        public override string GetDisplayString()
        {
            var itemConfig = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);
            if (itemConfig == null)
            {
                // A null result makes AwardData leave this entry out of its display text.
                return null;
            }
            return itemConfig.Name;
        }

        public override void AddToContext(EvaluatorVariables context)
        {
            context.SetVariable("Award.Expirable." + ExpirableItemID, 1);
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            var list = dict.GetList<string>("exp");
            if (list == null)
            {
                // The first expirable serialized creates the shared "exp" list; later ones append
                // to it.
                dict["exp"] = list = new List<object>();
            }
            list.Add(ExpirableItemID);
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            var otherExpirable = other as AwardEntryExpirable;

            if (otherExpirable == null
                || otherExpirable.ExpirableItemID != ExpirableItemID
            )
            {
                return null;
            }

            // Returns the existing entry unchanged rather than a sum, so the grant does not stack.
            return this;
        }

        public override string QuantityDisplay
        {
            get
            {
                var itemConfig = ConfigurationFile.Instance.Expirables.Get(ExpirableItemID);
                if (itemConfig != null)
                {
                    var durationConfig = itemConfig as DurationItem;
                    if (durationConfig != null)
                    {
                        // Formats by size. Under a minute it shows seconds: 45 s gives "45 sec".
                        // Under an hour it shows minutes or m:ss: 300 s gives "5 min" and 90 s
                        // gives "1:30". Otherwise it shows whole total hours or h:mm, so 26 h 5
                        // min gives "26:05" and leftover seconds are dropped.
                        TimeSpan duration = TimeSpan.FromTicks(durationConfig.Duration.Ticks);
                        if (duration.TotalSeconds < 60)
                        {
                            return duration.Seconds + " sec";
                        }
                        else if (duration.TotalMinutes < 60)
                        {
                            if (duration.Seconds == 0)
                            {
                                return duration.Minutes + " min";
                            }
                            else
                            {
                                return duration.Minutes + ":" + duration.Seconds.ToString("00");
                            }
                        }
                        else
                        {
                            var hrs = (int)duration.TotalHours;
                            if (duration.Minutes == 0)
                            {
                                return hrs + " hr";
                            }
                            else
                            {
                                return hrs + ":" + duration.Minutes.ToString("00");
                            }
                        }
                    }
                    else
                    {
                        // Items without a duration, and IDs with no configuration, show no
                        // quantity.
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
