/*
 * Gives each currency type a cached configuration and formats amounts through that configuration's
 * format string.
 */
using System;
using System.Collections.Generic;

namespace Renratix.Saving
{
	public static class CurrencyTypeExtensions
	{
		public static CurrencyConfiguration GetConfiguration(this CurrencyType type)
		{
            CurrencyConfiguration config;
			// The configuration is built from static config on the first request for a type and
			// reused after that.
			if (!currencyConfigurations.TryGetValue(type, out config))
			{
				config = new CurrencyConfiguration(type);
                currencyConfigurations[type] = config;
			}
			return config;
		}

		public static string ToString(this CurrencyType type, float amount, bool shortStr = false)
		{
			string amtStr;
			// With shortStr, amounts of 10000 or more are scaled to K, M or B. They get one
			// decimal at 10 or more and two below, then trailing zeros and a bare point are
			// stripped. Examples: 12345 gives "12.3K", 1500000 gives "1.5M" and 2000000 gives
			// "2M".
			if (amount >= 10000 && shortStr)
            {
				string dim;
				string format;

                if (amount < 1e6f)
                {
					
                    amount = amount / 1e3f;
					format = "N1";
                    dim = "K";
                }
                else if (amount < 1e9)
                {
                    amount = amount / 1e6f;
                    dim = "M";
                }
                else
                {
                    amount = amount / 1e9f;
                    dim = "B";
                }
				if (amount >= 10) {
					format = "N1";
				} else {
					format = "N2";
				}
				amtStr = amount.ToString(format);
				if (amtStr.Contains(".")) {
					for (var i = amtStr.Length-1; i >= 0; i--) {
						if (amtStr[i] == '.') {
							amtStr = amtStr.Substring(0, i);
							break;
						} else if (amtStr[i] != '0') {
							amtStr = amtStr.Substring (0, i + 1);
							break;
						}
					}
				}
				amtStr += dim;
            }
            else
            {
                amtStr = amount.ToString("N0");
            }
            return string.Format(type.GetConfiguration().FormatString,amtStr);
		}

        private static Dictionary<CurrencyType, CurrencyConfiguration> currencyConfigurations = new Dictionary<CurrencyType, CurrencyConfiguration>();
	}
}
