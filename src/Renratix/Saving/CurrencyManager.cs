/*
 * Holds one Currency per CurrencyType value for a save game and forwards the current-game
 * lifecycle to each of them. Initialize registers a "Currency.<type>" evaluator variable for every
 * type, which reads that balance from whichever save game the evaluation context resolves to, so
 * configuration expressions can use balances.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Renratix;
using Renratix.Config;
using Renratix.Analytics;
using Renratix.Testing;
using Renratix.Util;
using Renratix.Commerce;

namespace Renratix.Saving
{
	public class CurrencyManager
	{
		public readonly Dictionary<CurrencyType, Currency> Currencies = new Dictionary<CurrencyType, Currency>();
		
		public CurrencyManager(ISaveGameBase saveGame) {
			foreach (CurrencyType type in Enum.GetValues(typeof(CurrencyType))) {
				Currencies[type] = new Currency(type, saveGame);
			}
		}

		/// <summary>
		/// A value outside the defined enum members has no entry and makes the dictionary lookup
		/// throw.
		/// </summary>
		public Currency GetCurrency(CurrencyType type) {
			return Currencies[type];
		}

		public static void Initialize() {
			foreach (CurrencyType constType in Enum.GetValues(typeof(CurrencyType))) {
				// Each lambda captures its own loop variable, so each registered variable reads
				// its own currency type.
				EvaluatorVariables.Instance.SetVariable("Currency." + constType, (ref EvaluatorVariables context) => {
					return (double)SaveGameExtensions.GetSaveGame(context).Currency.GetCurrency(constType).Balance;
				});
			}
		}

		// Currency is managed as part of SaveGame, so it is managed by SaveGame's BecomeCurrentGame
		public void BecomeCurrentGame()
		{
			foreach (Currency currency in Currencies.Values)
			{
				currency.BecomeCurrentGame();
			}
		}

		// See comment for BecomeCurrentGame
		public void ResignCurrentGame()
		{
			foreach (Currency currency in Currencies.Values)
			{
				currency.ResignCurrentGame();
			}
		}
	}
}
