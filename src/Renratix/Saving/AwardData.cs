/*
 * Collects award entries into one list that can be validated and applied to a save game, described
 * as text, exported as variables and serialized. The entries are currency, inventory items,
 * expirables, trust funds and real items. Entries that go through Add are merged with an existing
 * entry of the same key by that entry's Combine, so a list usually holds one entry per key;
 * AddRange appends without merging. ApplyAwards runs IsValid over all entries before applying any
 * of them, and the display methods sort entries before joining their strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Renratix.Util;

namespace Renratix.Saving
{
	public class AwardData : ReflectionSerializable, ICollection<AwardEntry>
    {
        /// <summary>
        /// Backing list in insertion order; a merged entry keeps the slot of the entry it replaced.
        /// </summary>
        private List<AwardEntry> Entries;

        public AwardData()
        {
            Entries = new List<AwardEntry>();
        }

        #region Awars&Consolation
        /// <summary>
        /// Appends straight to the list without going through Add, so these entries are neither
        /// merged by key nor dropped for a null or non-positive amount.
        /// </summary>
        public AwardData AddRange(IEnumerable<AwardEntry> other)
        {
            Entries.AddRange(other);
            return this;
        }

        public AwardData AddCurrency(CurrencyType type, int amount)
        {
            // A zero or negative amount is silently ignored rather than rejected; AddInventory
            // behaves the same way.
            if (amount > 0)
            {
                Add(new AwardEntryCurrency(type, amount));
            }
            return this;
        }

        public AwardData AddInventory(string itemID, int amount)
        {
            if (amount > 0)
            {
                Add(new AwardEntryInventory(itemID, amount));
            }
            return this;
        }

        public AwardData AddExpirable(string itemID)
        {
            Add(new AwardEntryExpirable(itemID));
            return this;
        }

        public AwardData AddTrustFund(CurrencyType currency, int amount, int paidPerDay)
        {
            // Unlike the other adders, invalid trust fund values throw instead of being skipped.
            if (amount <= 0)
            {
                throw new ArgumentException("Trust fund must have a positive total", "total");
            }

            if (paidPerDay <= 0)
            {
                throw new ArgumentException("Trust fund must have a positive per day withdrawal limit", "perDayWithdrawal");
            }
            Add(new AwardEntryTrustFund(currency, amount, paidPerDay));
            return this;
        }

        public AwardData AddRealItem(string id, string name, string verificationCode)
        {
            // An entry is built only when both the ID and the name are non-empty; the verification
            // code is passed through unchecked.
            if ( ! string.IsNullOrEmpty(id) && ! string.IsNullOrEmpty(name))
            {
                Add(new AwardEntryRealItem(id, name, verificationCode));
            }
            return this;
        }
        #endregion

        #region Query
        public AwardEntryCurrency GetCurrency(CurrencyType type)
        {
            // Each query returns the first entry of the given type that matches, or null when
            // there is none.
            return this.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == type);
        }

        public AwardEntryTrustFund GetTrustFund(CurrencyType type)
        {
            return this.OfType<AwardEntryTrustFund>().FirstOrDefault(e => e.Currency == type);
        }

        public AwardEntryInventory GetInventory(string id)
        {
            return this.OfType<AwardEntryInventory>().FirstOrDefault(e => e.ItemID == id);
        }

        public IEnumerable<AwardEntryInventory> GetInventory()
        {
            return this.OfType<AwardEntryInventory>();
        }

        public AwardEntryExpirable GetExpirable(string id)
        {
            return this.OfType<AwardEntryExpirable>().FirstOrDefault(e => e.ExpirableItemID == id);
        }

        public AwardEntryRealItem GetRealItem()
        {
            return this.OfType<AwardEntryRealItem>().FirstOrDefault();
        }
        #endregion

        /// <summary>
        /// Returns false and applies nothing if validation fails; otherwise each entry's Apply runs
        /// in list order with the same source, and true is returned.
        /// </summary>
        public bool ApplyAwards(ISaveGameBase saveGame, string source)
        {
            if (!IsValid(saveGame))
            {
                return false;
            }
            foreach (var entry in Entries)
            {
                entry.Apply(saveGame, source);
            }
            return true;
        }

        /// <summary>
        /// Is the data valid for the given user's save game? Invalid if any entry is always invalid; otherwise valid if at least one entry is valid.
        /// </summary>
        public bool IsValid(ISaveGameBase saveGame)
        {
            if (Count == 0)
            {
                return true; // nothing to apply is always valid
            }

            // Starts false, so a non-empty list whose entries all report Undetermined, or any
            // result other than Valid, yields false. Example: Valid plus Undetermined gives true,
            // while Valid plus AlwaysInvalid gives false whatever their order.
            bool isValid = false;

            foreach (var entry in Entries)
            {
                switch (entry.GetValidity(saveGame))
                {
                    case AwardEntry.Validity.AlwaysInvalid:
                        return false;
                    case AwardEntry.Validity.Valid:
                        isValid = true;
                        // keep looping - another entry may be AlwaysInvalid
                        break;
                }
            }
            // if we've gotten here there are no objections
            // isValid will be true if at least one entry is valid
            // otherwise all were Undetermined and won't block this one
            return isValid;
        }

        private string[] GetOrderedDisplayableEntries()
        {
            // Sorts by DisplayOrder and breaks ties by type name. Only then are entries whose
            // display string is null dropped, such as an expirable with no configuration.
            return this.OrderBy(e => e.DisplayOrder)
                .ThenBy(e => e.GetType().ToString())
                .Select(e => e.GetDisplayString())
                .Where(e => e != null)
                .ToArray();
        }

        public string GetDisplayString(bool includeNothing = false)
        {
            var entries = GetOrderedDisplayableEntries();
            // Joins entries as an English list: a single entry unchanged, two as "A and B", and
            // three or more as "A, B, and C".
            switch (entries.Length)
            {
                case 0:
                    return includeNothing ? "Nothing" : string.Empty;
                case 1:
                    return entries[0];
                case 2:
                    return entries[0] + " and " + entries[1];
                default:
                    return string.Join(", ", entries.Take(entries.Length - 1).ToArray()) + ", and "
                     + entries[entries.Length - 1];
            }
        }

        public string GetList(string separator = " ", bool includeNothing = false)
        {
            // Uses the same ordered strings as GetDisplayString but joins them only with the
            // separator, with no "and".
            var entries = GetOrderedDisplayableEntries();
            if (entries.Length == 0)
            {
                return includeNothing ? "Nothing" : string.Empty;
            }
            return string.Join(separator, entries);
        }

        public void AddToContext(EvaluatorVariables context)
        {
            foreach (var entry in Entries)
            {
                entry.AddToContext(context);
            }
        }
        #region ICollection implementation

        /// <summary>
        /// Ignores null entries and non-positive amounts, then looks for the first entry with the
        /// same key. If that entry's Combine returns a value, the value replaces the entry in
        /// place. If Combine returns null, the loop stops and the new entry is appended, so only
        /// the first matching key is ever tried. Example: two trust funds in the same currency at
        /// 10 per day, with totals 100 and 50, become one fund of 150.
        /// </summary>
        public virtual void Add(AwardEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            // don't add entries with no cash
            if (entry.Amount <= 0)
            {
                return;
            }

            for (int i = 0; i < Entries.Count; ++i)
            {
                if (Entries[i].Key == entry.Key)
                {
                    // Combine returns null for entries that must stay apart (real prizes); the
                    // new entry is then added on its own.
                    AwardEntry combined = Entries[i].Combine(entry);
                    if (combined != null)
                    {
                        Entries[i] = combined;
                        return;
                    }
                    break;
                }
            }

            // not present, add as-is
            Entries.Add(entry);
        }

        public void Clear()
        {
            Entries.Clear();
        }

        public int Count
        {
            get
            {
                return Entries.Count;
            }
        }
        public AwardEntry this[int index]
        {
            get
            {
                return Entries[index];
            }
        }

        public bool Contains(AwardEntry entry)
        {
            // Matches by Key rather than by reference, so an entry with the same key but a
            // different amount counts as contained.
            return Entries.Any(e => e.Key == entry.Key);
        }

        public void CopyTo(AwardEntry[] array, int index)
        {
            Entries.CopyTo(array, index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<AwardEntry> System.Collections.Generic.IEnumerable<AwardEntry>.GetEnumerator()
        {
            return Entries.GetEnumerator();
        }

        public bool Remove(AwardEntry entry)
        {
            // Removes at most one entry: the first whose key matches.
            var index = Entries.FindIndex(e => e.Key == entry.Key);
            if (index >= 0)
            {
                Entries.RemoveAt(index);
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion ICollection implementation
        #region Serialization
        /// <summary>
        /// Each entry writes its own part into the shared dictionary; expirable entries, for
        /// example, all append their IDs to one "exp" list.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            foreach (var entry in Entries)
            {
                entry.AddToDictionary(dict);
            }
            return dict;
        }

        public override string ToString()
        {
            // The text form is the JSON of ToDictionary.
            return ToDictionary().ToJson();
        }
        #endregion

        #region Properties

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion
    }
}
