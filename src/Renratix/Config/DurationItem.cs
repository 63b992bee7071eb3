/*
 * Expirable item whose lifetime is a fixed duration measured from its start date.
 */
using System;
using System.Collections.Generic;
using Renratix.Saving;
using Renratix.Util;

namespace Renratix.Config
{
	public class DurationItem : ExpirableItem
	{
		public TimeSpan Duration;
		
		public DurationItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
		{
			// Defaults to 86400 seconds, one day; a value of 3600 makes a start at 10:00 expire at
			// 11:00.
			int durationSeconds = dict.GetValueType<int>("duration", 86400);
			Duration = TimeSpan.FromSeconds(durationSeconds);
		}
		
		public override DateTime CalculateExpirationDate(DateTime startDate)
		{
			return startDate + Duration;
		}
	}
}
