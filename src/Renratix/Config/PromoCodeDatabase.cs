/*
 * Builds promo codes, lowercasing any "id" value before factories or the PromoCode constructor see
 * it, so stored IDs are lowercase. Any type falls back to a plain PromoCode.
 */
using Renratix.Util;
using System.Collections.Generic;

namespace Renratix.Config {
	public class PromoCodeDatabase : ItemDatabase<PromoCode> {
		public PromoCodeDatabase(List<object> list, ConfigurationFile config)
			: base(list, config) {
		}

		protected override PromoCode MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			if (dict.ContainsKey("id")) {
				dict["id"] = dict["id"].ToString().ToLower();
			}
			PromoCode promoCode = base.MakeItem(index, type, dict, config);
			if (promoCode != null) {
				return promoCode;
			}
			return new PromoCode(dict, index);
		}
	}
}
