/*
 * Top-level save data holding a save ID and the expirable, inventory and currency sections, each
 * created new on construction.
 */
using System;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
    public class GameDataBase : ReflectionSerializable
    {

        [Optional]
        [IgnoreNonTrivialValue]
        public string SaveID;

        public ExpirableData Expirables;

        public InventoryData Inventory;

        public CurrencyData Currency;
        
        public GameDataBase()
        {
            // Each new instance gets a fresh random GUID as its ID.
            SaveID = Guid.NewGuid().ToString();
            Expirables = new ExpirableData();
            Currency = new CurrencyData();
            Inventory = new InventoryData();
        }
    }
}
