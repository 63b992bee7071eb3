/*
 * Keeps a per-ID cache of session objects with least-recently-used eviction. Subclasses supply
 * only how to create an empty object and how to fetch one. Get returns a fresh-enough cached value
 * at once; otherwise it starts one Fetch per ID and queues every later caller on that pending
 * fetch until the result arrives and is stored. Non-retained entries form a doubly linked list
 * from oldest to newest, which GetCached, InsertIntoCache and Release reorder. Retain takes an
 * entry out of that list so it cannot be evicted until Release puts it back.
 */
using System;
using System.Collections.Generic;

namespace Renratix.Sauron.TeamPlay
{
    /// <summary>
    /// Hint passed to player fetches for tournament-specific data; default(PlayerFetchContext)
    /// carries zero for both IDs.
    /// </summary>
    public struct PlayerFetchContext
    {
        public readonly long TournamentScheduleID;
        public readonly long TournamentID;

        public PlayerFetchContext(long scheduleID, long tournamentID)
        {
            TournamentScheduleID = scheduleID;
            TournamentID = tournamentID;
        }
    }

	/// <summary>
	/// This class provides a cache for SessionObject subclasses and handles fetching unique ID'd
	/// instances of those objects.  This is an abstract base class that is parameterized with the
	/// type of object, and the type that will be used for its unique ID.
	/// </summary>
    public abstract class CachingObjectFactory<TID, TValue, TFetchHint> : ITeamPlayObjectFactory<TID, TValue, TFetchHint>
        where TValue : SessionObject
    {
        /// <summary>
        /// One node per cached ID. Next points toward newer entries and Previous toward older ones;
        /// both stay null while Retained, since retained entries live only in the dictionary.
        /// </summary>
        protected class CacheEntry
        {
            public TID ID;
            public TValue Value;
            public bool Retained;
            public CacheEntry Next = null;
            public CacheEntry Previous = null;
        }

        /// <summary>
        /// Ends of the eviction list: oldest is removed first and newest is the most recently used.
        /// Both are null when there are no non-retained entries.
        /// </summary>
        CacheEntry newest = null;
        CacheEntry oldest = null;
        int capacity;
        /// <summary>
        /// Counts only the entries in the linked list, not retained ones; ShrinkToCapacity compares
        /// it against capacity.
        /// </summary>
        int nonretainedItems = 0;

        protected Dictionary<TID, CacheEntry> cache = new Dictionary<TID, CacheEntry>();

        /// <summary>
        /// IDs with a fetch in flight, mapped to the callbacks waiting for it; an ID's presence
        /// here makes later Get calls wait instead of fetching again.
        /// </summary>
        Dictionary<TID, List<TeamPlayCallback<TValue>>> callbacks = new Dictionary<TID, List<TeamPlayCallback<TValue>>>();

        public TeamPlaySession Session { get; private set; }

        public CachingObjectFactory(TeamPlaySession session, int capacity)
        {
            this.capacity = capacity;
            Session = session;
        }

        protected abstract TValue CreateNew(TID objectID);

        protected abstract void Fetch(TID objectID, DateTime timeRequirement, TFetchHint fetchHint, TeamPlayCallback<TValue> callback);

        public virtual TValue GetCached(TID objectID)
        {
            CacheEntry result;
            if (cache.TryGetValue(objectID, out result))
            {
                // Retained entries are not in the list, and the newest one is already at the end,
                // so both are returned without relinking.
                if (!result.Retained && result != newest)
                {
                    // Move this node to the front of the queue.
                    if (newest != null)
                        newest.Next = result;
                    if (result.Previous == null)
                        oldest = result.Next;
                    else
                        result.Previous.Next = result.Next;
                    // result is not newest here, so result.Next is never null. Example: with list
                    // A→B→C, reading A sets C.Next=A, oldest=B, B.Previous=null, A.Previous=C and
                    // newest=A, giving B→C→A.
                    result.Next.Previous = result.Previous;
                    result.Next = null;
                    result.Previous = newest;
                    newest = result;
                }
                return result.Value;
            }
            return null;
        }

        public void Get(TID objectID, DateTime timeRequirement, TFetchHint fetchHint, TeamPlayCallback<TValue> callback)
        {
            TValue cachedValue = GetCached(objectID);
            // A cached value is used only if it was updated strictly after timeRequirement;
            // otherwise it is refetched, though the old value stays cached meanwhile.
            if (cachedValue != null && timeRequirement < cachedValue.LastUpdate)
            {
                if (callback != null)
                    callback(null, cachedValue);
                return;
            }

            List<TeamPlayCallback<TValue>> callbacksList;
            // A later caller joins the fetch already in flight, whatever its own timeRequirement
            // or fetchHint.
            if (callbacks.TryGetValue(objectID, out callbacksList))
            {
                if (callback != null)
                    callbacksList.Add(callback);
                return;
            }

            callbacksList = new List<TeamPlayCallback<TValue>>();
            callbacks.Add(objectID, callbacksList);
            if (callback != null)
                callbacksList.Add(callback);

            // callbacksList is captured, so every waiter queued before the fetch completes is
            // notified.
            Fetch(objectID, timeRequirement, fetchHint, delegate(Response<TValue> response, TValue fetchedValue)
            {
                // A null result leaves any existing cache entry untouched.
                if (fetchedValue != null)
                    InsertIntoCache(objectID, fetchedValue);
                // The pending entry is removed before notifying. A callback that calls Get for the
                // same ID then starts a new fetch instead of adding to the list being enumerated,
                // which would throw.
                callbacks.Remove(objectID);
                foreach (TeamPlayCallback<TValue> perCallback in callbacksList)
                {
                    // An exception from one callback is logged through Unity and does not stop the
                    // remaining callbacks.
                    try
                    {
                        perCallback(response, fetchedValue);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            });
        }

        /// <summary>
        /// Unlike Get, this never contacts the server: a missing object is created empty and cached
        /// at once.
        /// </summary>
        public TValue GetCachedOrCreateNew(TID objectID)
        {
            TValue result = GetCached(objectID);
            if (result != null)
            {
                return result;
            }
            result = CreateNew(objectID);
            InsertIntoCache(objectID, result);
            return result;
        }

        /// <summary>
        /// Reuses an existing node when there is one, so its retained state is kept; a non-retained
        /// node is also moved to the newest end.
        /// </summary>
        private void InsertIntoCache(TID objectID, TValue value)
        {
            CacheEntry entry;
            bool insertingNewEntry;
            if (cache.TryGetValue(objectID, out entry))
            {
                insertingNewEntry = false;
                entry.Value = value;
            }
            else
            {
                insertingNewEntry = true;
                entry = new CacheEntry();
                entry.Value = value;
                entry.ID = objectID;
            }
            // A retained entry only gets its Value replaced; it stays out of the list and is
            // already in the dictionary.
            if (!entry.Retained)
            {
                if (entry != newest)
                {
                    // An entry already in the list is unlinked from its place first.
                    if (!insertingNewEntry)
                    {
                        if (entry.Previous == null)
                            oldest = entry.Next;
                        else
                            entry.Previous.Next = entry.Next;
                        // entry is not newest here, so entry.Next is not null.
                        entry.Next.Previous = entry.Previous;
                        entry.Next = null;
                    }
                    // Move this node to the front of the queue.
                    if (newest != null)
                        newest.Next = entry;
                    entry.Previous = newest;
                    newest = entry;
                    if (oldest == null)
                        oldest = entry;
                }

                cache[objectID] = entry;

                // Only a new node raises the count, so storing again under an existing ID never
                // triggers eviction.
                if (insertingNewEntry)
                {
                    nonretainedItems++;
                    ShrinkToCapacity();
                }
            }
        }

        /// <summary>
        /// Pins a value so it cannot be evicted. A new ID is created already retained and is never
        /// counted. An existing non-retained node is unlinked, its neighbours are joined, and
        /// oldest or newest is updated if it sat at an end.
        /// </summary>
        public void Retain(TID objectID, TValue value)
        {
            CacheEntry entry;
            if (!cache.TryGetValue(objectID, out entry))
            {
                entry = new CacheEntry();
                entry.ID = objectID;
                entry.Retained = true;
                cache[objectID] = entry;
            }
            entry.Value = value;
            if (!entry.Retained)
            {
                entry.Retained = true;
                if (entry == newest)
                {
                    newest = entry.Previous;
                }
                if (entry == oldest)
                {
                    oldest = entry.Next;
                }
                if (entry.Next != null)
                {
                    entry.Next.Previous = entry.Previous;
                }
                if (entry.Previous != null)
                {
                    entry.Previous.Next = entry.Next;
                }
                entry.Next = null;
                entry.Previous = null;

                nonretainedItems--;
            }
        }

        /// <summary>
        /// Returns true whenever the ID is cached, even if it was not retained. A retained entry is
        /// appended at the newest end and counted again, which may evict the oldest entry.
        /// </summary>
        public bool Release(TID objectID)
        {
            CacheEntry entry;
            if (cache.TryGetValue(objectID, out entry))
            {
                if (entry.Retained)
                {
                    entry.Retained = false;
                    entry.Previous = newest;
                    if (newest == null)
                        oldest = entry;
                    else
                        newest.Next = entry;
                    newest = entry;

                    nonretainedItems++;
                    ShrinkToCapacity();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes at most the single oldest entry. Each caller first adds exactly one to
        /// nonretainedItems, so one removal brings the count back to capacity. Example: with
        /// capacity 100, adding the 101st non-retained entry evicts the least recently used one.
        /// </summary>
        void ShrinkToCapacity()
        {
            if (nonretainedItems > capacity)
            {
                cache.Remove(oldest.ID);
                oldest = oldest.Next;
                oldest.Previous = null;
                nonretainedItems--;
            }
        }
    }
}
