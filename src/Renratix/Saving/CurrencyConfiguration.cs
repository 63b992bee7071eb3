/*
 * Reads the settings for one currency type from the Currency section of the static configuration,
 * keyed by the type's name, and falls back to defaults for any setting that is missing. The static
 * ParseCurrency methods use the ConfigSymbols of every currency type to turn text that starts with
 * a currency symbol into a type and an amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
	public class CurrencyConfiguration
	{
		public readonly CurrencyType Type;
		public readonly SecureValue InitialValue;
		public readonly bool Tapjoy;
		public readonly string[] SourceEvents;
		public readonly string SpentEvent;
		public readonly string[] ConfigSymbols;
		public readonly string FormatString;
		public readonly string DisplayName;
		public readonly string Abbreviation;
		public readonly bool IsPrimarySauronCurrency = false;
		public readonly bool IsSecondarySauronCurrency = false;
		public readonly int SortOrder;
		public readonly Dictionary<string, int> EventCoalescingLimit;
	
		public CurrencyConfiguration(CurrencyType type)
		{
			Type = type;
			var dict = StaticConfigurationFile.StaticConfig.GetChildDictionary("Currency", type.ToString());
			InitialValue = dict.GetValueType<int>("InitialValue", 0);
			Tapjoy = dict.GetValueType<bool>("Tapjoy", false);
			// SourceEvents stays null when absent, whereas ConfigSymbols below falls back to an
			// empty array, which lets ParseCurrency loop over it with no null check.
			var sourceObjList = dict.GetList<string>("SourceEvents");
			if (sourceObjList != null)
			{
				SourceEvents = sourceObjList.Select(StringUtil.SafeToString).ToArray();
			}
			else
			{
				SourceEvents = null;
			}

			SpentEvent = dict.Get<string, string, object>("SpentEvent", null);

			var configObjList = dict.GetList<string>("ConfigSymbols", ',');
			if (configObjList != null)
			{
				ConfigSymbols = configObjList.Select(s => s.ToString()).ToArray();
			}
			else
			{
				ConfigSymbols = new string[0];
			}

			DisplayName = dict.Get("DisplayName", string.Empty);

			FormatString = dict.Get("FormatString", string.Empty);

            // abbreviation defaults to the enum name
            var abbreviation = dict.Get<string, string, object>("Abbreviation", null);
            // Without an explicit setting, Basic becomes "bas", Premium becomes "prm", and any
            // other type uses its enum name.
            if (abbreviation == null)
            {
                switch (Type.ToString())
                {
                    case "Basic":
                        abbreviation = "bas";
                        break;
                    case "Premium":
                        abbreviation = "prm";
                        break;
                    default:
                        abbreviation = Type.ToString();
						break;
                }
            }
            Abbreviation = abbreviation;

			// Primary defaults to true only for Premium. A currency that is primary is never also
			// secondary, and secondary defaults to true only for Basic.
			IsPrimarySauronCurrency = dict.GetValueType<bool>("PrimaryCurrency", Type.ToString() == "Premium");
			IsSecondarySauronCurrency = !IsPrimarySauronCurrency && dict.GetValueType<bool>("SecondaryCurrency", Type.ToString() == "Basic");

		    // The default sort order puts Premium first (1), Basic second (2) and any other type
		    // at its enum value.
		    SortOrder = dict.GetValueType<int>("SortOrder", Type.ToString() == "Premium" ? 1 : Type.ToString() == "Basic" ? 2 : (int)Type);


			EventCoalescingLimit = new Dictionary<string, int>();
			var coalesce = dict.Get<Dictionary<string, object>, string, object>("EventCoalescingLimits", null);
			if (coalesce != null)
			{
				foreach (var kvp in coalesce)
				{
					// Each child must itself be a dictionary; its minChange (default 0) is stored
					// under the child's key, and other values are skipped.
					var kvpDict = kvp.Value as Dictionary<string,object>;
					if (kvpDict != null)
					{
						int minChange = kvpDict.Get("minChange", 0);
						EventCoalescingLimit[kvp.Key] = minChange;
					}
				}
			}
		}

        public static bool ParseCurrency(string input, out CurrencyType type, out int amount)
        {
            EvaluatorFunc<double> function;
            bool isConstant;
            if (ParseCurrency(input, out type, out function, out isConstant))
            {
                // The amount expression is evaluated with no variables and the result truncated
                // toward zero, so 2.9 gives 2; on failure the amount is 0.
                amount = (int)function(null);
                return true;
            }
            amount = 0;
            return false;
        }

        
        public static bool ParseCurrency(string input, out CurrencyType type, out EvaluatorFunc<double> amountFunc, out bool isConstant)
        {
            // Types are tried in enum order and symbols in configured order. The first symbol that
            // prefixes the input and whose remainder parses to a function wins; a remainder that
            // fails to parse lets the search continue.
            foreach (CurrencyType t in Enum.GetValues(typeof(CurrencyType)))
            {
                foreach (var symbol in t.GetConfiguration().ConfigSymbols)
                {
                    if (input.StartsWith(symbol))
                    {
                        amountFunc = input.Substring(symbol.Length).ParseInfixToSecureFunction<double>(out isConstant, false);
                        if (amountFunc != null)
                        {
                            type = t;
                            return true;
                        }
                    }
                }
            }
            // With no match, type is None, the function is null and isConstant is true.
            type = CurrencyType.None;
            amountFunc = null;
            isConstant = true;
            return false;
        }
	}
}
