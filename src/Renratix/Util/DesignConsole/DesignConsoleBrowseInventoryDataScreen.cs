/*
 * Inspects and edits save-game inventory through three nested screens. The top screen groups the
 * configuration's inventory items by runtime type and adds one button per group. Each button
 * pushes an InventorySetScreen that has bulk own/unown actions and one button per item showing its
 * quantity. An item button pushes AdjustInventoryQuantityScreen for that item's earned, spent and
 * owned values. Item labels are fixed strings, so InventorySetScreen rebuilds all its controls
 * through Reset on show, on appear and after bulk actions to keep quantities current.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Renratix;
using Renratix.Saving;
using Renratix.Config;

namespace Renratix.Util.DesignConsole {
    
    public class DesignConsoleBrowseInventoryDataScreen : DesignConsoleScreen
    {
        private ISaveGameBase SaveGame;

        public DesignConsoleBrowseInventoryDataScreen(ISaveGameBase saveGame)
            :base("Inventory Data")
        {
            this.SaveGame = saveGame;

            Reset();
        }
        private void Reset()
        {
            // Clears existing controls first, so calling Reset again does not add duplicate group
            // buttons.
            RemoveAllControls();
            var configFile = ConfigurationFile.Instance;
            // Grouping by runtime type gives each item subclass its own button; each group is
            // passed as button context and cast back to IEnumerable<InventoryItem> in
            // ShowInventorySet.
            var groups = from e in configFile.Inventory
                         group e by e.GetType();
            foreach (var group in groups)
            {
                AddButton(group.Key.Name, ShowInventorySet, group);
            }
        }
        private void ShowInventorySet(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            parameters.Displayer.PushScreen(new InventorySetScreen(this.SaveGame, ((IEnumerable<InventoryItem>) parameters.Context)));
        }
        
        class InventorySetScreen : DesignConsoleScreen
        {
            private ISaveGameBase SaveGame;
            private List<InventoryItem> items;

            public InventorySetScreen(ISaveGameBase saveGame, IEnumerable<InventoryItem> itemsEnum)
                : base("Inventory Set")
            {
                this.SaveGame = saveGame;
                // Copied to a list so the group is enumerated once and every Reset walks the same
                // items.
                items = itemsEnum.ToList();
                Reset();
            }
            private void Reset()
            {
                // Clears existing controls first, so Reset can rebuild the screen any number of
                // times without stacking buttons.
                this.RemoveAllControls();
                var data = SaveGame.Inventory;
                AddButton("Own 1 of all", (parameters) =>
                {                    
                    foreach (var item in this.items)
                    {
                        this.SaveGame.GameDataBase.Inventory.SetOwned(item.ID,true);
                        Reset();    
                    }
                    
                });
                AddButton("Own 0 of all", (parameters) =>
                {
                    foreach (var item in this.items)
                    {
                        this.SaveGame.GameDataBase.Inventory.SetOwned(item.ID, false);
                        // Spends the item's current count so its balance goes to zero; for example
                        // a count of 5 spends 5.
                        this.SaveGame.Inventory.Spend(item.ID,this.SaveGame.Inventory[item.ID]);
                        Reset();
                    }
                });
                foreach (var item in this.items)
                {
                    // The quantity is baked into the label when the button is made, which is why
                    // Reset is called again to refresh it; the item ID rides along as context.
                    AddButton(item.ID + ": " + item.Name + " = " + data[item.ID], GotoAdjustInventoryScreen, item.ID);
                }
            }
            public override void OnShow()
            {
                Reset();
            }
            /// <summary>
            /// Both display hooks rebuild the controls, so item labels are recomputed whenever the
            /// displayer fires either one.
            /// </summary>
            public override void OnAppear()
            {
                Reset();
            }
            void GotoAdjustInventoryScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
            {
                parameters.Displayer.PushScreen(new AdjustInventoryQuantityScreen(this.SaveGame, ((string) parameters.Context)));
            }
        }

        class AdjustInventoryQuantityScreen : DesignConsoleScreen
        {
            /// <summary>
            /// The title is computed by a static helper because the base constructor argument must
            /// be built before the instance exists.
            /// </summary>
            public AdjustInventoryQuantityScreen(ISaveGameBase saveGame, string itemID) : base(GetTitle(itemID))
            {
                var data = saveGame.GameDataBase.Inventory;

                // Slider range is about 50 either side of the current value, clamped to at least
                // 0..100; earned 30 gives 0..100, earned 200 gives 150..250.
                AddIntSlider("Quantity Earned", Mathf.Max(0, data.GetEarned(itemID) - 50), Mathf.Max(data.GetEarned(itemID) + 50, 100), data.GetEarned(itemID), f => data.SetEarned(itemID, (int)f));
                // The text field takes any int, so values beyond the slider's range can be entered
                // here.
                AddIntTextField("Quantity Earned (field)", () => data.GetEarned(itemID), value => data.SetEarned(itemID,value), int.MinValue, int.MaxValue);
                AddText("Earned from transactions: " + saveGame.TransactionsBase.GetInventory(itemID));

                AddIntSlider("Quantity Spent", Mathf.Max(0, data.GetSpent(itemID) - 50), Mathf.Max(data.GetSpent(itemID) + 50, 100), data.GetSpent(itemID), f => data.SetSpent(itemID, (int)f));
                AddIntTextField("Quantity Spent (field)", () => data.GetSpent(itemID), value => data.SetSpent(itemID, value), int.MinValue, int.MaxValue);

                AddToggle("Owned (Single)", data.GetOwned(itemID), value => data.SetOwned(itemID, value));
                AddText(() => "Balance: " + saveGame.Inventory[itemID]);
          
            }

            private static string GetTitle(string itemID)
            {
                var configFile = ConfigurationFile.Instance;

                var name="Unknown item";
                // An ID that is missing from the configuration keeps the title readable as
                // "Unknown item".
                var item = configFile.Inventory.Get(itemID);
                if (item != null)
                {
                    name = item.Name;
                }
                return "Adjust Inventory: " + itemID + ": " + name;
            }
        }
    }
}
