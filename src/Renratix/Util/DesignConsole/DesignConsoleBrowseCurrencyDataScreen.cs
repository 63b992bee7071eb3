/*
 * Shows save-game currency figures and lets a designer rewrite balances. The constructor builds
 * every control once. For each currency type it adds text rows for earned, purchased, spent and,
 * for Tapjoy-configured currencies, the merged Tapjoy amount, then an integer field per balance.
 * Balance edits go only into newBalances, which is staged. They reach the save data when Set
 * Balances turns each difference into an Earn or a Spend. Reset Earned/Spent zeroes both counters
 * and reloads the staged balances.
 */
using UnityEngine;
using System;
using Renratix;
using Renratix.Saving;

namespace Renratix.Util.DesignConsole {
    public class DesignConsoleBrowseCurrencyDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;
        /// <summary>
        /// Holds every CurrencyType value in enum order, and newBalances is indexed in parallel
        /// with this array.
        /// </summary>
        private CurrencyType[] currencies = (CurrencyType[]) Enum.GetValues(typeof(CurrencyType));
        private int[] newBalances;

        public DesignConsoleBrowseCurrencyDataScreen(ISaveGameBase saveGame)
            :base("Currency Data")
        {
            this.SaveGame = saveGame;
            var data = this.SaveGame.GameDataBase.Currency;

            foreach (var currency in currencies) 
            {
                // Copied into a local for the lambdas below, so each row is bound to its own
                // currency.
                var currencyType = currency;
                AddText("<b>"+currencyType+"</b>",false);
                AddText("Earned", () => data.GetEarned(currencyType).ToString(),false);
                AddText("Purchased", () => this.SaveGame.TransactionsBase.GetCurrency(currencyType).ToString(), false);
                if (currencyType.GetConfiguration().Tapjoy)
                {
                    AddText("Tapjoy", () => this.SaveGame.TransactionsBase.GetTapjoyMergedCurrency().ToString(), false);
                }
                AddText("Spent", () => data.GetSpent(currencyType).ToString(), false);
            }

            AddText("<b>Balance</b>",false);
            this.newBalances = new int[this.currencies.Length];

            int i = 0;
            foreach (var currency in currencies)
            {
                this.newBalances[i] = saveGame.Currency.GetCurrency(currencies[i]).Balance;
                // The counter i is shared by all iterations, so each field's lambdas capture their
                // own myIdx; capturing i would make every field read
                // newBalances[currencies.Length] once the loop ends.
                int myIdx = i;
                AddIntTextField(currency + " Balance",() => this.newBalances[myIdx],value =>this.newBalances[myIdx] = value,0,int.MaxValue);
                i++;
            }
            AddButton("Set Balances", SetBalances);
            AddButton("Reset Earned/Spent", ResetBalances);
        }

        private void SetBalances()
        {
            var data = this.SaveGame.GameDataBase.Currency;
            int i = 0;
            foreach (var curr in this.currencies)
            {
                int previous = SaveGame.Currency.GetCurrency(curr).Balance;
                // The balance is moved through earned/spent rather than set directly; previous 100
                // and new 70 spends 30, new 130 earns 30, and an equal value earns 0.
                if (newBalances[i] < previous)
                {
                    data.Spend(curr, previous - newBalances[i]);
                }
                else
                {
                    data.Earn(curr, newBalances[i] - previous);
                }
                i++;
            }
        }
        private void ResetBalances()
        {
            int i = 0;
            foreach (var curr in this.currencies)
            {
                SaveGame.GameDataBase.Currency.SetSpent(curr,0);
                SaveGame.GameDataBase.Currency.SetEarned(curr,0);
                // The staged value is re-read from the current balance after the counters are
                // zeroed, so the balance fields match the save data.
                this.newBalances[i] = SaveGame.Currency.GetCurrency(curr).Balance;
                i++;
            }
        }
    }
}
