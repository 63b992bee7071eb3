/*
 * A config item for a promo code with an active date range, a category defaulting to "local", and
 * award contents read from "contents".
 */
using Renratix.Saving;
using Renratix.Util;
using System;
using System.Collections.Generic;

namespace Renratix.Config {
	public class PromoCode : Item {
		public readonly DateTime ActivationDate;
		public readonly DateTime ExpirationDate;
		public readonly string Category;

		private Dictionary<string, object> AwardDict;
		private AwardData ConstructedAward;

		public PromoCode(Dictionary<string, object> dict, int sortOrder)
			: base(dict, sortOrder) {
			AwardDict = dict.GetChildDictionary("contents");
			ActivationDate = dict.GetDateTime("start", DateTime.MinValue, DateTime.MaxValue);
			ExpirationDate = dict.GetDateTime("end", DateTime.MaxValue, DateTime.MinValue);
			Category = dict.Get("category", "local");
		}

		/// <summary>
		/// The award is built on first access by AwardDataParser, after which the raw dictionary is
		/// dropped and the built award returned.
		/// </summary>
		public AwardData Award {
			get {
				if (ConstructedAward == null) {
					ConstructedAward = AwardDataParser.Instance.ConstructFromDictionary(AwardDict, null);
					AwardDict = null;
				}
				return ConstructedAward;
			}
		}
	}
}
