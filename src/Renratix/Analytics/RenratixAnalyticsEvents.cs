/*
 * Turns game occurrences (referrer, purchases, ad requests and displays, currency changes, store
 * items, promo codes) into EventParameters and passes them to AnalyticsManager.LogEvent or
 * LogTransaction, choosing an AnalyticsTarget for each event. Most events use ProductionOrTest as
 * their label so that test devices can be told apart. Ad display and click events go through
 * LogAdInteraction, which sends a detailed event and a category-based lookup in the
 * GoogleConsoleEvents map, which the static constructor loads from the static config. For currency
 * earned from ads to be attributed, StartIncentivizedAd must be called for a currency type before
 * CurrencyFromAds is called for that type.
 */
using System;
using System.Collections.Generic;
using Renratix.Saving;
using Renratix.Util;
using Object = UnityEngine.Object;

namespace Renratix.Analytics
{

    public static class RenratixAnalyticsEvents
    {
        #region Google Console

        /// <summary>
        /// Maps names such as "Banner Ad Clicked" to IDs from configuration. The static constructor
        /// always creates this map, and it stays empty when the config has no GoogleConsoleEvents
        /// section.
        /// </summary>
        static Dictionary<string, string> GoogleConsoleEvents;

        #endregion

        #region Initialization

        static RenratixAnalyticsEvents()
        {
            // Reads the nested "Analytics" and then "GoogleConsoleEvents" sections, passing null
            // as the default for a missing key.
            var analyticsDict = Config.StaticConfigurationFile.StaticConfig.Get<Dictionary<string, object>, string, object>("Analytics", null);
            var googleConsoleDict = analyticsDict.Get<Dictionary<string, object>, string, object>("GoogleConsoleEvents", null);

            // The map is created before the null check, so SendGoogleConsoleEvent always has a
            // dictionary to query.
            GoogleConsoleEvents = new Dictionary<string, string>();
            if (googleConsoleDict != null)
            {
                foreach (var kv in googleConsoleDict)
                {
                    // Values are stored as invariant-culture strings, so numeric IDs in the config
                    // become text.
                    GoogleConsoleEvents[kv.Key] = kv.Value.ToStringInvariant();
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Checked on every call rather than cached, and used as the label or "label" parameter of
        /// most events.
        /// </summary>
        public static string ProductionOrTest()
        {
            return Sauron.TestDevice.IsTestDevice() ? "Test" : "Production";
        }

        #endregion

        #region Events

        /// <summary>
        /// The formatted referrer is always sent, while the full referrer is sent only when it is
        /// non-empty. Both go to the Facebook target under the "value" key.
        /// </summary>
        public static void SetReferrer(string formattedReferrer, string referrer)
        {
            AnalyticsManager.LogEvent(EventParameters.ToFacebook("Set Referrer", "value", formattedReferrer));
            if (referrer.Length > 0)
                AnalyticsManager.LogEvent(EventParameters.ToFacebook("Set Full Referrer", "value", referrer));
        }
        
        /// <summary>
        /// No amount is passed, so CreateGoogleLikeEventParameters leaves out the "amount" key.
        /// </summary>
        public static void InAppPurchaseStarted(string productID)
        {
            AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(
                AnalyticsTarget.GoogleFacebook, "In App Purchase Started",
                productID, ProductionOrTest(), null
            ));
        }

        public static void InAppPurchaseCompleted(IAPPurchase purchase, IAPProduct product)
        {
            AnalyticsManager.LogTransaction(purchase, product);
        }

        public static void AdRequested(string typeName)
        {
            AnalyticsManager.LogEvent(EventParameters.ToGoogleAndAdjust("Ad Requested", typeName, ProductionOrTest(), 1));
        }

        /// <summary>
        /// A failure reuses the "Ad Requested" name with amount -1, so successes (1) and failures
        /// fall under one event and differ only by sign. The error text goes to a separate Facebook
        /// event whose name includes the type.
        /// </summary>
        public static void AdRequestFailed(string typeName, string errorMessage)
        {
            AnalyticsManager.LogEvent(EventParameters.ToGoogleAndAdjust("Ad Requested", typeName, ProductionOrTest(), -1));
            AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Misc Fail - " + typeName, "error", errorMessage));
        }

        public static void AdRequestError(string typeName, string errorMessage)
        {
            AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Addl Error - " + typeName, "error", errorMessage));
        }

        public static void AdFilled(string typeName)
        {
            AnalyticsManager.LogEvent(EventParameters.ToGoogleAndAdjust("Ad Filled", typeName, ProductionOrTest(), 1));
        }

        /// <summary>
        /// The fill-rate event carries no error text. The message is sent only in the Facebook
        /// event, which is named per type.
        /// </summary>
        public static void AdNotFilled(string typeName, string errorMessage)
        {
            AnalyticsManager.LogEvent(EventParameters.ToGoogleAndAdjust("Ad Not Filled", typeName, ProductionOrTest(), 1));
            AnalyticsManager.LogEvent(EventParameters.ToFacebook("Ad Not Filled - " + typeName, "error", errorMessage));
        }

        /// <summary>
        /// Sends up to three things: an optional Google event, a detailed event to Unity, Facebook
        /// and Adjust, and a console lookup by category. LogFillRate passes includeGoogle as false
        /// because it has already sent its own Google and Adjust event.
        /// </summary>
        static void LogAdInteraction(string interactionType, Sauron.AdPoint adPoint, string typeName, Sauron.AnalyticsAdCategory category, bool includeGoogle = true)
        {
            bool incentivized = false;
            // Only interstitial ad points carry an Incentivized flag, so banner and other ad
            // points report false.
            if (adPoint is Sauron.InterstitialAdPoint)
                incentivized = ((Sauron.InterstitialAdPoint)adPoint).Incentivized;

            var eventName = "Ad " + interactionType;

            // The display type comes from the runtime type of the ad point: BannerAdPoint gives
            // "Banner", InterstitialAdPoint gives "Interstitial", and anything else gives
            // "Custom".
            var param = new EventParameters(AnalyticsTarget.UnityFacebookAdjust, eventName) {
                { "adDisplayType", adPoint is Sauron.BannerAdPoint ? "Banner" : (adPoint is Sauron.InterstitialAdPoint ? "Interstitial" : "Custom") },
                { "adPointName", adPoint.AdPointName },
                { "adTypeName", typeName },
                { "adIsIncentivized", incentivized.ToString() },
            };

            int contentID = adPoint.AdContentID;
            // The content ID is attached only when it is positive, so 0 or a negative value adds
            // no key.
            if (contentID > 0)
                param.Add("adContentID", contentID);

            string contentName = adPoint.AdContentName;
            // For example, "Video" with content name "Level5" becomes "Video:Level5". This happens
            // after param is built, so the detailed event keeps the plain type name and only the
            // Google label gets the suffix.
            if (!String.IsNullOrEmpty(contentName))
                typeName = typeName + ":" + contentName;

            if (includeGoogle)
            {
                AnalyticsManager.LogEvent(EventParameters.ToGoogle(
                    eventName,
                    adPoint.AdPointName,
                    typeName,
                    1
                ));
            }

            AnalyticsManager.LogEvent(param);

            // Categories not listed here send no console event. For example, Interstitial with
            // "Clicked" looks up "Interstitial Ad Clicked".
            switch (category)
            {
                case Sauron.AnalyticsAdCategory.Banner:
                    SendGoogleConsoleEvent("Banner Ad " + interactionType);
                    break;
                case Sauron.AnalyticsAdCategory.Interstitial:
                    SendGoogleConsoleEvent("Interstitial Ad " + interactionType);
                    break;
                case Sauron.AnalyticsAdCategory.Incentivized:
                    SendGoogleConsoleEvent("Incentivized Ad " + interactionType);
                    break;
                case Sauron.AnalyticsAdCategory.Promotional:
                    SendGoogleConsoleEvent("Promotional Ad " + interactionType);
                    break;
            }
        }

        static void LogFillRate(Sauron.AdPoint adPoint, string typeName, Sauron.AnalyticsAdCategory category, bool success)
        {
            // The action is the category's enum name, the label is the ad point name, and the
            // amount is 1. The event name depends on success.
            AnalyticsManager.LogEvent(EventParameters.ToGoogleAndAdjust("Ad " + (success ? "Displayed2" : "Not Displayed"), category.ToString(), adPoint.AdPointName, 1));
            LogAdInteraction(success ? "Displayed" : "Not Displayed", adPoint, typeName, category, false);
        }

        public static void AdDisplayed(Sauron.AdPoint adPoint, string typeName, Sauron.AnalyticsAdCategory category)
        {
            LogFillRate(adPoint, typeName, category, true);
        }

        public static void AdNotDisplayed(Sauron.AdPoint adPoint, Sauron.AnalyticsAdCategory category)
        {
            LogFillRate(adPoint, "<none>", category, false);
        }

        public static void AdClicked(Sauron.AdPoint adPoint, string typeName, Sauron.AnalyticsAdCategory category)
        {
            LogAdInteraction("Clicked", adPoint, typeName, category);
        }

        #region Currency

        /// <summary>
        /// Amounts of zero or less are ignored. The event ID is read from SourceEvents at the
        /// source's numeric enum value, and the length check skips sources beyond the array. For
        /// example, a source with value 2 needs an array of length at least 3.
        /// </summary>
        static void TrackCurrencyGainedInGoogleConsole(CurrencyType type, Saving.Currency.CurrencySourceType source, int amount)
        {
            if (amount <= 0)
                return;

            var configuration = type.GetConfiguration();
            if (configuration.SourceEvents != null && configuration.SourceEvents.Length > (int)source)
            {
                var eid = configuration.SourceEvents[(int)source];
                if (!String.IsNullOrEmpty(eid))
                {
                }
            }
        }
    
        /// <summary>
        /// Holds one pending ad source per currency type and is created lazily. A second
        /// StartIncentivizedAd for the same type before the reward overwrites the first.
        /// </summary>
        static Dictionary<CurrencyType, string> ActiveIncentivizedAdSource;
        public static void StartIncentivizedAd(CurrencyType type, string source)
        {
            if (ActiveIncentivizedAdSource == null)
                ActiveIncentivizedAdSource = new Dictionary<CurrencyType, string>();
            ActiveIncentivizedAdSource[type] = source;
        }

        /// <summary>
        /// Takes the source recorded for this currency and removes it, so it is used once. Without
        /// a recorded source it uses "Unknown". Sends to all targets, with action, label and amount
        /// repeated in the parameter dictionary.
        /// </summary>
        public static void CurrencyFromAds(CurrencyType type, int amount)
        {
            string from;
            if (ActiveIncentivizedAdSource != null && ActiveIncentivizedAdSource.ContainsKey(type))
            {
                from = ActiveIncentivizedAdSource[type];
                ActiveIncentivizedAdSource.Remove(type);
            }
            else
            {
                from = "Unknown";
            }

            var dict = new Dictionary<string, object>();
            dict["label"] = ProductionOrTest();
            dict["adTypeName"] = from;
            dict["amount"] = amount;

            AnalyticsManager.LogEvent(new EventParameters(
                AnalyticsTarget.All,
                type + " Currency from Ads",
                from, ProductionOrTest(), amount,
                dict
            ));

            TrackCurrencyGainedInGoogleConsole(type, Saving.Currency.CurrencySourceType.EarnedFromTapjoy, amount);
        }

        /// <summary>
        /// Only these four source types log anything. Any other type returns before both the event
        /// and the console tracking. For example, Purchased with currency X gives "X Currency
        /// Purchased".
        /// </summary>
        public static void CurrencyGained(CurrencyType type, string source, Saving.Currency.CurrencySourceType sourceType, int amount)
        {
            string suffix;
            switch (sourceType) {
                case Saving.Currency.CurrencySourceType.EarnedFromPromoCode:
                    suffix = " Currency from Promo"; break;
                case Saving.Currency.CurrencySourceType.EarnedInGame:
                    suffix = " Currency Earned"; break;
                case Saving.Currency.CurrencySourceType.Purchased:
                    suffix = " Currency Purchased"; break;
                case Saving.Currency.CurrencySourceType.Withdrawn:
                    suffix = " Currency from Trust"; break;
                default:
                    return;
            }

            AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(
                AnalyticsTarget.All,
                type + suffix, source, ProductionOrTest(), amount
            ));

            TrackCurrencyGainedInGoogleConsole(type, sourceType, amount);
        }

        /// <summary>
        /// The event is always logged, even for zero or negative amounts. Only the configuration
        /// check requires a positive amount.
        /// </summary>
        public static void CurrencySpent(CurrencyType type, string source, int amount)
        {
            AnalyticsManager.LogEvent(CreateGoogleLikeEventParameters(
                AnalyticsTarget.All,
                type + " Currency Spent", source, ProductionOrTest(), amount
            ));

            if (amount > 0)
            {
                var configuration = type.GetConfiguration();
                if (!String.IsNullOrEmpty(configuration.SpentEvent))
                {
                }
            }
        }

        #endregion

        #region State Change Events (Level Up, Sky Unlock, etc)

        /// <summary>
        /// Fills both the positional action, label and amount and a matching dictionary, leaving
        /// out empty strings and a null amount, so targets that read either form see the same
        /// values.
        /// </summary>
        static EventParameters CreateGoogleLikeEventParameters(AnalyticsTarget target, string eventName, string action, string label, long? amount)
        {
            var parameters = new Dictionary<string, object>();
            if (!String.IsNullOrEmpty(action))
                parameters["action"] = action;
            if (!String.IsNullOrEmpty(label))
                parameters["label"] = label;
            if (amount.HasValue)
                parameters["amount"] = amount.Value;

            return new EventParameters(target, eventName, action, label, amount, parameters);
        }

        #endregion

        #region Tapjoy Promos

        static CurrencyType? GetTapjoyCurrency()
        {
            foreach (var c in EnumUtil.GetValues<CurrencyType>(true))
            {
                if (c.GetConfiguration().Tapjoy)
                    return c;
            }
            return null;
        }

        #endregion

        #region Store Items

        /// <summary>
        /// Currency and price are added only when the item has a virtual currency. The
        /// "storeItemID" parameter holds the item object itself, while Action holds its ID and
        /// Amount holds the quantity.
        /// </summary>
        public static void StoreItemPurchased(Config.StoreItem storeItem, int quantity = 1)
        {
            var parameters = new Dictionary<string, object>();
            parameters["storeItemID"] = storeItem;
            if (storeItem.VirtualCurrency != null)
            {
                parameters["currency"] = storeItem.VirtualCurrency.Value.ToString();
#pragma warning disable 252,253 // disable reference equality warnings
                parameters["price"] = storeItem.Price;
#pragma warning restore
            }

            var evt = new EventParameters(
                AnalyticsTarget.All,
                "Store Item Purchased")
            {
                Action = storeItem.ID,
                Label = ProductionOrTest(),
                Amount = quantity,
                Parameters = parameters
            };
            AnalyticsManager.LogEvent(evt);
        }

        /// <summary>
        /// The transaction identifier is used both as the label and as the "code" parameter, with
        /// the category as the action and a fixed amount of 1.
        /// </summary>
        public static void PromoCodeRedeemed(Saving.TransactionData tx, string category)
        {
            AnalyticsManager.LogEvent(new EventParameters(
                AnalyticsTarget.GoogleFacebook,
                "Code Redeemed")
            {
                Action = category,
                Label = tx.Identifier,
                Amount = 1,
                Parameters = new Dictionary<string, object>() {
                    {"code", tx.Identifier}, {"category", category}
                }
            });
        }

        #endregion

        public static void SendGoogleConsoleEvent(string eventName, int amount = 1)
        {
            // A name that is not in the configured map gives an empty string.
            var eventID = GoogleConsoleEvents.Get(eventName, string.Empty);
            if (!String.IsNullOrEmpty(eventID))
            {
            }
        }
        
        #endregion
    }

}
