/*
 * Extends the generic item database with two additions. It builds bundles for the "bundle" type,
 * and it answers tag queries from a per-tag cache of items sorted by SortOrder.
 */
using System;
using System.Collections.Generic;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Config
{
    public class StoreItemDatabase : ItemDatabase<StoreItem>
    {
        /// <summary>
        /// Filled lazily by GetItems and never cleared. A tag's array reflects the items present on
        /// its first query.
        /// </summary>
        private Dictionary<string, StoreItem[]> tagToItemList = new Dictionary<string, StoreItem[]>();

        public StoreItemDatabase(IEnumerable<object> list, ConfigurationFile config) : base(list, config)
        {
        }

        public StoreItem[] GetItems(string tag)
        {
            // A missing tag yields null and triggers a build. A tag with no matches caches an
            // empty array, so it is not rebuilt.
            StoreItem[] result = tagToItemList.Get<StoreItem[], string, StoreItem[]>(tag, null);
            if (result == null)
            {
                // build a list of matching items and cache it to make this faster in the future
                var items = new List<StoreItem>();
                foreach (var item in this.items.Values)
                {
                    if (item.HasTag(tag))
                    {
                        items.Add(item);
                    }
                }

                items.Sort(new Sorter());

                result = items.ToArray();
                // The cached array itself is returned to every caller, so changing it changes
                // later results.
                tagToItemList[tag] = result;
            }
            return result;
        }

        protected override StoreItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
        {
            // The base factory gets the first chance at every type. Only when it returns null is
            // "bundle" tried.
            var result = base.MakeItem(index, type, dict, config);
            if (result != null)
            {
                return result;
            }

            if (type == "bundle")
            {
                // The index passed in becomes the bundle's sort order.
                return new StoreItemBundle(config, dict, index);
            }
            return null;
        }

        class Sorter : IComparer<StoreItem>
        {
            #region IComparer implementation
            public int Compare(StoreItem x, StoreItem y)
            {
                // Sorts ascending. For example, orders of 3 and 7 give -4, so x comes first.
                return x.SortOrder - y.SortOrder;
            }
            #endregion

        }
    }
}
