/*
 * Describes a purchasable store entry and how buying it works. The constructor reads a config
 * dictionary and picks one of two pricing modes: a real-money product looked up by IAP ID, or a
 * virtual-currency price parsed into an evaluator function. Purchase first checks the hidden and
 * unlocked config variables. It then goes down one of two paths. For a product, it returns a
 * deferred result that the store callback finishes later. For virtual currency, ExecutePurchase
 * spends currency at once. Both paths hand delivery to the subclass's AwardGoods and save only
 * when the target game is the current save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renratix;
using Renratix.Analytics;
using Renratix.Saving;
using Renratix.Util;
using Renratix.Store;
using UnityEngine;

namespace Renratix.Config
{
    public abstract class StoreItem : Item
    {
        /// <summary>
        /// Filled from the "tags" entry. HasTag compares entries with exact, case-sensitive string
        /// equality.
        /// </summary>
        public readonly string[] Tags;

        public readonly InAppPurchase Product;
        /// <summary>
        /// Set only when the price string parses as a virtual currency. When null, Price returns
        /// -1.
        /// </summary>
        private EvaluatorFunc<double> priceFunction = null;
        /// <summary>
        /// Text shown to the player. When null, DisplayPrice works the text out on each read from
        /// the product or the currency.
        /// </summary>
        private string displayPrice = null;
        public readonly CurrencyType? VirtualCurrency;

        public ExpirableItem ExpiringItem { get; protected set; }

        /// <summary>
        /// Shared by all store items. Purchase sets it to DefaultPurchaseResultFactory on first
        /// use. ExecutePurchase reads it without that check, so it relies on Purchase having run
        /// first.
        /// </summary>
        public static IPurchaseResultFactory PurchaseResultFactory { get; set; }

        protected StoreItem(ConfigurationFile tacklebox, Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder)
        {
            Tags = dict.GetList<string>("tags", ',').Select(e => e.ToString()).ToArray();

            var iapID = dict.Get<string, string, object>("iapID", null);
            var priceString = dict.Get<string, string, object>("price", null);
            // A non-empty IAP ID wins over any currency price. In that case the price string is
            // only kept as optional display text.
            if (!string.IsNullOrEmpty(iapID))
            {
                VirtualCurrency = null;
                priceFunction = null;

                Product = tacklebox.InAppPurchases.Get(iapID);
                if (Product == null)
                {
                    throw new ArgumentException("Store item ID " + ID + " (" + Name + ") has an invalid IAP ID: " + iapID);
                }

                // An empty price becomes null, so DisplayPrice falls back to the product's own
                // store price.
                if (string.Empty.Equals(priceString))
                {
                    priceString = null;
                }

                displayPrice = priceString;
            }
            else if (string.IsNullOrEmpty(priceString))
            {
                throw new ArgumentException("Store item ID " + ID + " (" + Name + ") has no price and no In App Purchase ID. All items must reference an IAP product, or have a price, even if it is ¢0");
            }
            else
            {
                CurrencyType currency;
                bool dynamicPrice;
                // On success, VirtualCurrency and priceFunction are set. A price that does not
                // parse is kept as literal display text, with no currency and no price function.
                if (CurrencyConfiguration.ParseCurrency(priceString, out currency, out priceFunction, out dynamicPrice))
                {
                    VirtualCurrency = currency;

                    if (dynamicPrice)
                    {
                        // Product is null and VirtualCurrency is set here, so DisplayPrice formats
                        // the price as it evaluates right now, and that text is stored.
                        // Non-dynamic prices leave displayPrice null and are formatted fresh on
                        // every read.
                        displayPrice = DisplayPrice;
                    }
                }
                else
                {
                    VirtualCurrency = null;
                    priceFunction = null;
                    displayPrice = priceString;
                }
            }

            var expiringItemName = dict.Get<string, string, object>("expiringItem", null);
            if (expiringItemName != null)
            {
                // Optional. When the key is absent, ExpiringItem stays null.
                ExpiringItem = tacklebox.Expirables.Get(expiringItemName);
            }
        }

        /// <summary>
        /// Gets the price to purchase this item.  Returns -1 if price is inherited from a <see cref="InAppPurchase"/>.
        /// </summary>
        /// <value>The price.</value>
        public int Price
        {
            get
            {
                if (priceFunction == null)
                {
                    return -1;
                }
                // The evaluator yields a double, and the cast truncates it. For example, 12.9
                // becomes a price of 12.
                return (int)priceFunction.Invoke(null);
            }
        }

        /// <summary>
        /// Gets the display price.
        /// </summary>
        public string DisplayPrice
        {
            get
            {
                // The order of precedence is: explicit text, then the product's store price, then
                // a formatted currency amount.
                if (displayPrice == null && Product != null)
                {
                    return Product.Price;
                }
                else if (displayPrice == null)
                {
                    if (VirtualCurrency.HasValue)
                    {
                        // Clamping to 0 means the -1 sentinel from Price is never shown as a
                        // negative amount.
                        return ((CurrencyType)VirtualCurrency).ToString(Mathf.Max(0, Price), false);
                    }
                }
                return displayPrice;
            }
        }

        /// <summary>
        /// Checks if the item has a certain tag.
        /// </summary>
        public bool HasTag(string tag)
        {
            foreach (string t in Tags)
            {
                if (t == tag)
                {
                    return true;
                }
            }
            return false;
        }

        protected abstract void AwardGoods(ISaveGameBase game, int quantity, TransactionData transaction);

        public virtual IPurchaseResult Purchase(ISaveGameBase game, string location, int quantity = 1, EvaluatorVariables context = null)
        {
            if (PurchaseResultFactory == null)
            {
                PurchaseResultFactory = new DefaultPurchaseResultFactory();
            }

            // Hidden or locked items are rejected before any money or currency is touched.
            if (GetHidden(game, context) || !GetUnlocked(game, context))
            {
                return PurchaseResultFactory.CreateInvalidPurchaseResult();
            }
            if (Product != null)
            {
                IDeferredPurchaseResult result = PurchaseResultFactory.CreateDeferredPurchaseResult();
                // The callback runs when the store reports back. The deferred result returned
                // below is finished from inside that callback.
                bool success = Product.Purchase(purchaseResult =>
                {
                    if (purchaseResult.Success)
                    {
                        // The store's purchase ID and the current game time identify this
                        // transaction record.
                        var td = new TransactionData(game, purchaseResult.Purchase.PurchaseID, GameTime.Now);
                        td.Source = Product.ProductID;

                        // Goods are awarded and the transaction is recorded before the save, so
                        // the saved game already contains them.
                        AwardGoods(game, quantity, td);
                        game.TransactionsBase.AddTransaction(td);

                        RenratixAnalyticsEvents.StoreItemPurchased(this, quantity);

                        result.Finish(DeferredPurchaseResultState.Success);

                        // The purchase is consumed only after a save of the current game.
                        // Purchases applied to any other game are not consumed here.
                        if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
                        {
                            // only save if the current save game is the game this is getting applied to
                            AbstractSaveManager.AbstractInstance.SaveData();

                            // this is the only point in the game to acknowledge the purchase - everything has been saved
                            Product.ConsumePurchase();
                        }
                    }
                    else if (purchaseResult.Canceled)
                    {
                        result.Finish(DeferredPurchaseResultState.Cancel);
                    }
                    else if (purchaseResult.Error != null)
                    {
                        result.Finish(DeferredPurchaseResultState.Failure, purchaseResult.Error);
                    }
                });

                // A false return means the store did not start the purchase. The result is then
                // finished as Cancel immediately.
                if (!success)
                {
                    // instant fail, likely because of an invalid product
                    result.Finish(DeferredPurchaseResultState.Cancel);
                }

                return result;
            }
            return ExecutePurchase(game, location, quantity);
        }

        protected virtual IPurchaseResult ExecutePurchase(ISaveGameBase game, string location, int quantity)
        {
            Debug.Log("VIRTUAL FOR LIFE!");
            // virtual currency case
            int totalPrice = Price * quantity;
            if (game.Currency.GetCurrency((CurrencyType)VirtualCurrency).Spend(totalPrice, location))
            {
                RenratixAnalyticsEvents.StoreItemPurchased(this, quantity);
                // A null transaction tells AwardGoods this is a direct virtual-currency grant
                // rather than a store receipt.
                AwardGoods(game, quantity, null);
                if (AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == game)
                {
                    // only save if the current save game is the game this is getting applied to
                    AbstractSaveManager.AbstractInstance.SaveData();
                }
                return PurchaseResultFactory.CreateSuccessPurchaseResult();
            }
            else
            {
                // The shortfall is reported as the total minus the current balance. For example, a
                // total of 150 against a balance of 100 gives 50.
                return PurchaseResultFactory.CreateFailurePurchaseResult((CurrencyType)VirtualCurrency, totalPrice - game.Currency.GetCurrency((CurrencyType)VirtualCurrency).Balance, location);
            }
        }

        /// <summary>
        /// Gets the variable name pointing to the unlocked state of this.
        /// </summary>
        public string UnlockedVariable { get { return "StoreItem." + ID + ".Unlocked"; } }

        /// <summary>
        /// Gets the variable name pointing to the hidden state of this.
        /// </summary>
        public string HiddenVariable { get { return "StoreItem." + ID + ".Hidden"; } }

        public bool HasInvalidProduct()
        {
            // Only product-backed items can be invalid. Virtual-currency items always return
            // false.
            return Product != null && Product.Validity != InAppPurchaseValidity.Valid;
        }

        /// <summary>
        /// With a save game, its variables are added to the given context. A new context is created
        /// if none was passed, so the caller's object is modified. Without a save game, the context
        /// is returned as it came in, possibly null.
        /// </summary>
        static EvaluatorVariables CreateSaveGameContext(ISaveGameBase saveGame, EvaluatorVariables existingContext)
        {
            if (saveGame != null)
            {
                existingContext = existingContext ?? (new EvaluatorVariables());
                saveGame.AddToContext(existingContext);
                return existingContext;
            }
            return existingContext;
        }

        /// <summary>
        /// Gets whether the item is typically unlocked for a given save game
        /// If a saveGame is not given, or no context is provided, the current one will be used.
        /// </summary>
        public virtual bool GetUnlocked(ISaveGameBase saveGame = null, EvaluatorVariables context = null)
        {
            // Passes true as the last argument, where GetHidden passes false.
            return ConfigurationFile.Instance.GetBoolValue(UnlockedVariable, CreateSaveGameContext(saveGame, context), true);
        }

        /// <summary>
        /// Gets whether the item is typically hidden for a given save game
        /// If a saveGame is not given, or no context is provided, the current one will be used.
        /// </summary>
        public virtual bool GetHidden(ISaveGameBase saveGame = null, EvaluatorVariables context = null)
        {
            return ConfigurationFile.Instance.GetBoolValue(HiddenVariable, CreateSaveGameContext(saveGame, context), false);
        }

        /// <summary>
        /// Product-backed items always count as affordable. Virtual items compare the balance
        /// against the price of a single unit, not a quantity.
        /// </summary>
        public bool IsAffordable(ISaveGameBase saveGame)
        {
            if (!VirtualCurrency.HasValue)
            {
                return true;
            }
            return saveGame.Currency.GetCurrency((CurrencyType)VirtualCurrency).Balance >= Price;
        }

        /// <summary>
        /// Short-circuits in order: affordability, then hidden, then unlocked. The config variables
        /// are evaluated only while the earlier checks pass.
        /// </summary>
        public bool CanPurchase(ISaveGameBase saveGame, EvaluatorVariables context = null)
        {
            return IsAffordable(saveGame) &&
                   !GetHidden(saveGame, context) &&
                   GetUnlocked(saveGame, context);
        }

        /// <summary>
        /// Returns null here. Subclasses can override it to name the main inventory item they
        /// grant.
        /// </summary>
        public virtual string PrimaryInventoryItem
        {
            get
            {
                return null;
            }
        }
    }
}
