/*
 * Stores an expiration date per expirable item ID and treats any date earlier than the current
 * game time, in UTC, as expired. Expired entries stay in the dictionary until Validate calls
 * Clean. Comparisons and the non-trivial check work on filtered copies, so a stale entry never
 * makes two saves differ or marks the data as non-trivial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
    public class ExpirableData : ReflectionSerializable
    {
        Dictionary<string, DateTime> ExpirationDates = new Dictionary<string, DateTime>();

        public void SetExpirationDate(string id, DateTime expiration, ISaveGameBase game = null)
        {
            // The date is first passed through PropertyList.NearestPListDateTime. When a game is
            // given and configuration is loaded, the item's configuration is then told to update
            // its expiration for that game.
            ExpirationDates[id] = PropertyList.NearestPListDateTime(expiration);

            if (game != null && ConfigurationFile.Instance != null)
            {
                var item = ConfigurationFile.Instance.Expirables.Get(id);
                if (item != null)
                {
                    item.UpdateExpirationDate(game);
                }
            }
        }

        public DateTime GetExpirationDate(string id)
        {
            DateTime val;
            if (ExpirationDates.TryGetValue(id, out val))
            {
                return val;
            }
            // An unknown ID gives DateTime.MinValue, which is earlier than any stored date.
            return DateTime.MinValue;
        }

        static DateTime Now
        {
            get { return GameTime.Now.ToUniversalTime(); }
        }

        void Clean()
        {
            var now = Now;
            // Keys are collected first and removed afterwards, because removing from a Dictionary
            // while enumerating it throws.
            List<string> toRemove = null;

            // collect
            foreach (var kvp in ExpirationDates)
            {
                if (kvp.Value < now)
                {
                    if (toRemove == null)
                    {
                        toRemove = new List<string>();
                    }
                    toRemove.Add(kvp.Key);
                }
            }

            // remove
            if (toRemove != null)
            {
                toRemove.ForEach(key => ExpirationDates.Remove(key));
            }
        }

        static Dictionary<string, DateTime> Cleaned(DateTime now, Dictionary<string, DateTime> dict)
        {
            // create a copy containing only the non-expired expirables
            var cleaned = new Dictionary<string, DateTime>();

            foreach (var kvp in dict)
            {
                // An entry expiring exactly now is kept, matching Clean, which removes only dates
                // strictly earlier.
                if (kvp.Value >= now)
                {
                    cleaned.Add(kvp.Key, kvp.Value);
                }
            }

            return cleaned;
        }

        #region ReflectionSerializable
        public override bool DiffersFrom(ReflectionSerializable otherSerializable)
        {
            // The cast expects the other object to be ExpirableData. Both sides are filtered with
            // the same now, so timing cannot keep an entry on one side and drop it on the other.
            var otherExpirables = (ExpirableData)otherSerializable;

            // run the cleaned copies through the normal comparison operator
            var now = Now;
            var thisCleaned = Cleaned(now, ExpirationDates);

            var otherCleaned = Cleaned(now, otherExpirables.ExpirationDates);

            // since there is nothing fancy happening, we can do this pretty dumbly
            if (thisCleaned.Count != otherCleaned.Count)
            {
                return true;
            }

            foreach (var key in thisCleaned.Keys)
            {
                if (!otherCleaned.ContainsKey(key))
                {
                    return true;
                }

                if (thisCleaned[key] != otherCleaned[key])
                {
                    return true;
                }
            }

            // no differences!
            return false;
        }

        public override bool HasNontrivialData()
        {
            return Cleaned(Now, ExpirationDates).Count > 0;
        }

        public override bool Validate()
        {
            Clean();
            return true;
        }

        public override string ToString()
        {
            // Lists every stored entry, expired ones included.
            return "[ExpirableData: {" + string.Join(", ",
                ExpirationDates.Select(e => e.Key + "=" + e.Value).ToArray()) + "}]";
        }
        #endregion ReflectionSerializable
    }
}
