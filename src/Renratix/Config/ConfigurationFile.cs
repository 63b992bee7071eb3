/*
 * Turns a parsed configuration dictionary into typed item databases and a flat table of named
 * values, then serves those values as numbers, integers, booleans or strings. Construction runs
 * Load(root), which flattens the "values" section into dotted keys and builds the databases. The
 * parameterless Load() must then be called to publish those keys into the shared
 * EvaluatorVariables, and Unload() takes them back out. Numeric lookups check design console
 * overrides first, then the shared variables, then the caller's default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Util;
using Renratix.Util.CTL.ExpressionTree;

namespace Renratix.Config
{
	public class ConfigurationFile
	{
		public int Revision { get; private set; }
		public Dictionary<string, object> RawValues{get; private set;}
		public InventoryItemDatabase Inventory{get; private set;}
		public ExpirableItemDatabase Expirables{get; private set;}
		public StoreItemDatabase Store{get; private set;}
		public InAppPurchaseDatabase InAppPurchases { get; private set; }
		public PromoCodeDatabase UniversalCodes { get; private set; }

		private List<string> sortedKeys;
		/// <summary>
		/// Flattened values keyed by dotted path, holding either raw strings (expression text) or
		/// non-string values.
		/// </summary>
		private Dictionary<string, object> variables = new Dictionary<string, object>();
		/// <summary>
		/// String-typed expressions, filled by Load() and lazily by GetStringValue, which also
		/// caches null for keys that have no string value.
		/// </summary>
		private Dictionary<string, IEvaluatorExpression<string>> stringExpressions = new Dictionary<string, IEvaluatorExpression<string>>();

		public static ConfigurationFile Instance { get; protected internal set; }

		protected ConfigurationFile(Dictionary<string, object> root)
		{
			LoadInternal(root);
		}
		private void LoadInternal(Dictionary<string, object> root )
		{
			if ( root == null )
			{
				Debug.LogError("No config file available for " + GetType().Name + ". Many things will not work correctly.");
			}
			// A file without "revision" gets 0, so it counts as the oldest revision.
			Revision = root.GetValueType<int>("revision", 0);
			Load(root);
		}
		
		protected virtual InventoryItemDatabase LoadInventory(Dictionary<string, object> root)
		{
			return new InventoryItemDatabase(root.Get<List<object>, string, object>("inventory", null), this);
		}

		protected virtual ExpirableItemDatabase LoadExpirables(Dictionary<string, object> root)
		{
			return new ExpirableItemDatabase(root.Get<List<object>, string, object>("expirables", null), this);
		}

		protected virtual InAppPurchaseDatabase LoadInAppPurchases(Dictionary<string, object> root)
		{
			return new InAppPurchaseDatabase(root.Get<List<object>, string, object>("iap", null), this);
		}

		protected virtual StoreItemDatabase LoadStore(Dictionary<string, object> root)
		{
			return new StoreItemDatabase(root.Get<List<object>, string, object>("store", null), this);
		}

		protected virtual PromoCodeDatabase LoadUniversalCodes(Dictionary<string, object> root)
		{
			return new PromoCodeDatabase(root.Get<List<object>, string, object>("codes", null), this);
		}

		protected virtual void Load(Dictionary<string, object> root)
		{
			RawValues = root.Get<Dictionary<string, object>, string, object>("values", null);
			if ( RawValues == null )
			{
				Debug.LogError("Invalid configuration file. No value data.");
			}
			else
			{
				LoadValuesDict(RawValues);
			}
			// InAppPurchases is loaded before Store, whose IAP-backed items look their products up.
			Inventory = LoadInventory(root);
			Expirables = LoadExpirables(root);
			InAppPurchases = LoadInAppPurchases(root);
			Store = LoadStore(root);
			UniversalCodes = LoadUniversalCodes(root);
		}

		public static void SetDesignConsoleOverride(string variableName, double constantValue)
		{
			GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides[variableName] = constantValue;
		}

		public static bool HasDesignConsoleOverride(string variableName)
		{
			return GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.ContainsKey(variableName);
		}

		public static void RemoveDesignConsoleOverride(string variableName)
		{
			GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.Remove(variableName);
		}

		/// <summary>
		/// Reverses Load(): every flattened key is removed from the shared EvaluatorVariables
		/// before the databases are unloaded.
		/// </summary>
		public virtual void Unload()
		{
			EvaluatorVariables evaluatorVariables = EvaluatorVariables.Instance;
			foreach (string key in variables.Keys)
			{
				evaluatorVariables.RemoveVariable(key);
			}
			
			Inventory.Unload();
			Store.Unload();
			if (InAppPurchases != null)
			{
				InAppPurchases.Unload();
			}
			UniversalCodes.Unload();
		}

		public virtual void Load()
		{
			// Add all variables to the global list.
			EvaluatorVariables evaluatorVariables = EvaluatorVariables.Instance;
			foreach (string key in variables.Keys)
			{
				// String values are treated as infix expression text; anything else is converted
				// to double, with NaN as the default.
				if ( variables[key] is string )
				{
					string expressionString = (string)variables[key];
					// A string that fails to parse, or parses to neither a numeric nor a string
					// expression, ends up in neither table.
					var expression = ExpressionParser.ParseInfixToExpression(expressionString, false);
					if (expression != null)
					{
						if (expression is IEvaluatorExpression<double>)
						{
							evaluatorVariables.SetVariable(key, VariableValue.Wrap((IEvaluatorExpression<double>)expression, expressionString));
						}
						else if (expression is IEvaluatorExpression<string>)
						{
							stringExpressions[key] = (IEvaluatorExpression<string>)expression;
						}
					}
				}
				else
				{
					evaluatorVariables.SetVariable(key, (VariableValue)variables.Get<double, string, object>(key, double.NaN));
				}
			}
		}

		public IEnumerable<string> EnumerateSortedVariables
		{
			get
			{
				// Built on first access and reused afterwards.
				if ( sortedKeys == null )
				{
					sortedKeys = new List<string>(variables.Keys);
					sortedKeys.Sort();
				}
				return sortedKeys;
			}
		}

		protected virtual bool GetOverride(string variableName, out double overrideValue)
		{
			return GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.TryGetValue(variableName, out overrideValue);
		}

		/// <summary>
		/// Priority is design console override, then the shared EvaluatorVariables, then
		/// defaultValue.
		/// </summary>
		public double GetValue(string variableName, EvaluatorVariables context = null, double defaultValue = 0.0)
		{
			double overrideValue;
			if (GetOverride(variableName, out overrideValue))
			{
				return overrideValue;
			}

			EvaluatorVariables evaluatorVariables = EvaluatorVariables.Instance;
			double value;
			if (!evaluatorVariables.HasVariable(variableName))
			{
				value = defaultValue;
			}
			else
			{
				value = evaluatorVariables.GetValue(variableName, ref context);
			}
			return value;
		}

		public string GetStringValue(string key, EvaluatorVariables context = null, string defaultValue = null)
		{
			IEvaluatorExpression<string> value;
			// On a cache miss a raw string is wrapped as a constant, so a key whose text Load()
			// registered as a numeric expression, such as "1+2", comes back as the text "1+2". The
			// result is cached even when null, so a missing key returns defaultValue without
			// another lookup.
			if (!stringExpressions.TryGetValue(key, out value))
			{
				if (variables.ContainsKey(key) && variables[key] is string)
				{
					value = new ConstantExpression<string>((string)variables[key]);
				}
				stringExpressions[key] = value;
			}
			if (value == null)
			{
				return defaultValue;
			}
			return value.GetValue(context);
		}

		public int GetIntValue(string variableName, EvaluatorVariables context = null, int defaultValue = 0)
		{
			// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
			return (int)Math.Round(GetValue(variableName, context, (double)defaultValue));
		}

		public bool GetBoolValue(string variableName, EvaluatorVariables context = null, bool defaultValue = false)
		{
			// True for any value that rounds to nonzero: 0.4 is false, while 0.6 and -1 are true.
			return GetIntValue(variableName, context, defaultValue?1:0) != 0;
		}

		/// <summary>
		/// Checks the flattened keys, so a nested value is found as "parent.child", and the name of
		/// an intermediate dictionary on its own is not.
		/// </summary>
		public bool DefinesValue(string variableName)
		{
			return variables.ContainsKey(variableName);
		}
		
		/// <summary>
		/// Recursively flattens nested dictionaries by joining keys with '.', so
		/// {"enemy":{"hp":10}} stores "enemy.hp" = 10.
		/// </summary>
		private void LoadValuesDict(Dictionary<string, object> values, string path = null)
		{
			foreach (KeyValuePair<string, object> entry in values)
			{
				// A dot inside a key would collide with the path separator, so that entry and
				// everything nested under it are skipped.
				if (entry.Key.Contains("."))
				{
					Debug.LogError("Invalid configuration file variable name: " + entry.Key);
					continue;
				}
				if (entry.Value is Dictionary<string, object>)
				{
					// path already ends in '.', so only the key and a new dot are appended.
					string subpath = (path == null?entry.Key:path+entry.Key) + ".";
					LoadValuesDict((Dictionary<string, object>)entry.Value, subpath);
				}
				else
				{
					string fullPath = (path == null?entry.Key:path+entry.Key);
					variables[fullPath] = entry.Value;
				}
			}
		}
	}
}
