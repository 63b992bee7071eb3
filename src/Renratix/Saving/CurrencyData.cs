/*
 * Tracks per currency the running totals earned and spent, and derives the balance as earned minus
 * spent rather than storing it. Example: an initial value of 100, then earning 50 and spending 30,
 * gives 150 earned, 30 spent and a balance of 120.
 */
using System;
using System.Collections.Generic;

using Renratix.Util;

using ProductSKU = System.String;

namespace Renratix.Saving
{
	public class CurrencyData : ReflectionSerializable
	{
		// non-canonical, but: for backwards compatbility
		[IgnoreNonTrivialValue]
		Dictionary<CurrencyType, SecureValue> Earned = new Dictionary<CurrencyType, SecureValue> ();

		Dictionary<CurrencyType, SecureValue> Spent = new Dictionary<CurrencyType, SecureValue>();

		public CurrencyData()
		{
			// Earned starts at each type's configured initial value, so the starting balance comes
			// from configuration; Spent starts empty and reads as 0.
			foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType)))
			{
				Earned[type] = type.GetConfiguration().InitialValue;
			}
		}

		public int GetBalance(CurrencyType type)
		{
			return GetEarned(type) - GetSpent(type);
		}

		public void Spend(CurrencyType type, int amount)
		{
			// Only the spent total grows; nothing here compares it with the balance.
			SetSpent(type, GetSpent(type) + amount);
		}

		public void Earn(CurrencyType type, int amount)
		{
			SetEarned(type, GetEarned(type) + amount);
		}

		public int GetSpent(CurrencyType type)
		{
			SecureValue value;
			if (!Spent.TryGetValue(type, out value))
			{
				return 0;
			}

			return value;
		}

		public void SetSpent(CurrencyType type, int amount)
		{
			Spent[type] = amount;
		}

		public int GetEarned(CurrencyType type)
		{
			SecureValue value;
			if (!Earned.TryGetValue(type, out value))
			{
				return 0;
			}

			return value;
		}

		public void SetEarned(CurrencyType type, int amount)
		{
			Earned[type] = amount;
		}

        public override bool HasNontrivialData()
        {
            return base.HasNontrivialData();
        }
	}
}
