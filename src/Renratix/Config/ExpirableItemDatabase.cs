/*
 * Item database for expirables that adds a "duration" type on top of whatever types the base
 * database builds.
 */
using System.Collections.Generic;
using Renratix.Saving;

namespace Renratix.Config
{
	public class ExpirableItemDatabase : ItemDatabase<ExpirableItem>
	{
		public ExpirableItemDatabase(List<object> list, ConfigurationFile config) : base(list, config)
		{
		}

		protected override ExpirableItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
		{
			ExpirableItem result = base.MakeItem(index, type, dict, config);
			if ( result != null )
			{
				return result;
			}
			// Reached only when the base returns null; the item index becomes the sort order, and
			// any other type yields null.
			if ( type == "duration" )
			{
				return new DurationItem(dict, index);
			}
			return null;
		}
	}
}
