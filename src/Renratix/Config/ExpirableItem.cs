/*
 * Base class for items that expire. Subclasses compute an expiration date from a start date, while
 * the save game holds the actual date that the activity checks compare against the game clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renratix.Saving;
using Renratix.Util;

namespace Renratix.Config
{
	public abstract class ExpirableItem : Item
	{
		public const string ExpirableItemExpirationDateChangedNotification = "ExpirableItemExpirationDateChanged";
		public const string ExpirableItemIDKey = "item";
		public const string ExpirationDateKey = "expiration";

		public string[] PreferredStoreItems { get; private set; }
		public bool AccurateTimeRequired;

		public abstract DateTime CalculateExpirationDate(DateTime startDate);

		public ExpirableItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
		{
			// Optional list of store item IDs; when it is absent, GetStoreItem fills it on first
			// use.
			List<object> storeItemsList = dict.GetList<string>("storeItems", ',');
			if ( storeItemsList != null )
			{
				PreferredStoreItems = storeItemsList.Cast<string>().ToArray();
			}
			AccurateTimeRequired = dict.GetValueType<bool>("accuracyRequired", false);
		}

		public virtual void UpdateExpirationDate(ISaveGameBase saveGame)
		{
			NotificationCenter.DefaultCenter.PostNotification(ExpirableItemExpirationDateChangedNotification, this, new Dictionary<string, object>
			{
				{ ExpirableItemIDKey, ID },
				{ ExpirationDateKey, saveGame.Expirables.GetExpirationDate(this) }
			});
		}

		public bool IsActive(ISaveGameBase saveGame)
		{
			// An item that requires accurate time is never active until server time is known,
			// whatever its expiration date.
			if ( AccurateTimeRequired && !TimeUtil.HasServerTime )
			{
				return false;
			}
			return !IsExpired(saveGame);
		}

		public bool IsExpired(ISaveGameBase saveGame)
		{
			// An item whose expiration equals the current game time already counts as expired.
			return saveGame.Expirables.GetExpirationDate(this) <= GameTime.Now;
		}

		public StoreItem GetStoreItem()
		{
			// since this is checked so frequently we cache the store items we want.
			StoreItemDatabase storeItems = ConfigurationFile.Instance.Store;
			if ( PreferredStoreItems == null )
			{
				// Computed once from the current store: the IDs of every bundle that includes this
				// expirable.
				PreferredStoreItems = storeItems
										.OfType<StoreItemBundle>()
										.Where(item => item.IncludesExpirable(this))
										.Select(item => item.ID).ToArray();
			}
			// Returns the first listed bundle that exists, is unlocked and is not hidden, or null
			// when none of them qualifies.
			foreach (string preferredID in PreferredStoreItems)
			{
				StoreItemBundle preferred = storeItems.Get<StoreItemBundle>(preferredID);
				if ( preferred == null )
				{
					continue;
				}
				if ( !preferred.GetUnlocked(null, null) )
				{
					continue;
				}
				if ( preferred.GetHidden(null, null) )
				{
					continue;
				}
				return preferred;
			}
			return null;
		}
	}
}
