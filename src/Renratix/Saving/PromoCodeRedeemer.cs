using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving {

    public static class PromoCodeResultExtensions {
        /// <summary>
        /// Gets the error message associated with the promo code result.
        /// </summary>
        /// <returns>The error message.</returns>
        /// <param name="result">Result.</param>
        public static string GetErrorMessage(this PromoCodeResult result) {
            // These message texts are shown to the player by DisplayErrorMesssage implementations.
            switch(result) {
                case PromoCodeResult.AlreadyRedeemedLocally: return "You already redeemed this code.";
                case PromoCodeResult.AlreadyRedeemedRemote: return "This code has already been redeemed.";
                case PromoCodeResult.Unavailable: return "The code could not be redeemed. Check your internet connection and try again.";
                case PromoCodeResult.InvalidCode: return "The code is invalid. Check spelling and try again.";
                case PromoCodeResult.Inactive: return "This code is currently inactive, but will activate soon.";
                case PromoCodeResult.Expired: return "This code has passed its expiration date.";
                case PromoCodeResult.Success: return "Success";
                case PromoCodeResult.Error: default: return "An unknown error occurred trying to redeem the code.";
            }
        }

        /// <summary>
        /// Gets the error title associated with the promo code result.
        /// </summary>
        /// <returns>The error title.</returns>
        /// <param name="result">Result.</param>
        public static string GetErrorTitle(this PromoCodeResult result) {
            switch(result) {
                case PromoCodeResult.AlreadyRedeemedLocally:
                case PromoCodeResult.AlreadyRedeemedRemote:
                    return "Code Used";
                case PromoCodeResult.Unavailable: return "Connection Error";
                case PromoCodeResult.InvalidCode: return "Invalid Code";
                case PromoCodeResult.Inactive: return "Inactive Code";
                case PromoCodeResult.Expired: return "Expired Code";
                // Success has no title, since only failures show an alert.
                case PromoCodeResult.Success: return string.Empty;
                case PromoCodeResult.Error: default: return "Error";
            }
        }
    }

    public abstract class PromoCodeRedeemer {
        // Not a translation issue, internal use only
        public const string PromoCodeRedeemedNotification = "PromoCodeRedeemed";
        public const string PromoCodeKey = "code";
        public const string ContentsKey = "contents";

        /// <summary>
        /// Gets the URL prefix that promo codes use.
        /// </summary>
        /// <value>The URL prefix.</value>
        protected abstract string PromoCodeURLPrefix { get; }

        protected PromoCodeRedeemer() {
        }

        public ISaveGameBase SaveGame { get; set; }

        /// <summary>
        /// Becomes the current game.
        /// </summary>
        public void BecomeCurrentGame() {
            // A URL handled before this save became current is still kept in LastHandledURL, so it
            // is replayed here.
            Aragog.Instance.OnHandleURL += HandleURL;
            if(Aragog.Instance.LastHandledURL != null) {
                HandleURL(Aragog.Instance.LastHandledURL);
            }
        }

        /// <summary>
        /// Resigns the current game.
        /// </summary>
        public void ResignCurrentGame() {
            Aragog.Instance.OnHandleURL -= HandleURL;
        }

        /// <summary>
        /// Handles external URL opens - if they appear to be a promo code,
        /// handle them as promo codes.
        /// </summary>
        /// <param name="url">URL.</param>
        void HandleURL(string url) {
            if (url.StartsWith(PromoCodeURLPrefix)) {
                // The stored URL is cleared so the same code is not handled again by a later
                // BecomeCurrentGame.
                Aragog.Instance.LastHandledURL = null;
                string code = url.Substring(PromoCodeURLPrefix.Length);
                HandleCode(code, HandlePromoCodeResult);
            }
        }

        /// <summary>
        /// Handles the result of handling a promo code. By default, success triggers
        /// claiming the promo codes, while error results in a displayed error
        /// alert.
        /// </summary>
        /// <param name="result">Result.</param>
        protected virtual void HandlePromoCodeResult(PromoCodeResult result) {
            if (result != PromoCodeResult.Success) {
                DisplayErrorMesssage(result);
            } else {
                ClaimPromoCodes();
            }
        }

        /// <summary>
        /// Determines whether the game has internet access and the server time
        /// is available. This information is necessary to set when a promotion expires.
        /// </summary>
        /// <returns><c>true</c> if connected; otherwise, <c>false</c>.</returns>
        protected virtual bool CheckConnectedForDateAvailability() {
            // Both a network connection and server time are needed before a code with dates can be
            // checked.
            return ApplicationUtils.InternetReachability != NetworkReachability.NotReachable && TimeUtil.HasServerTime;
        }

        /// <summary>
        /// Handles the given code. This method first tests to see if the code
        /// was already redeemed, then tries to redeem it locally.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="callback">Callback.</param>
        public void HandleCode(string code, Action<PromoCodeResult> callback) {
            // Codes are compared in lowercase, so lookup and the redeemed-transaction key ignore
            // case.
            code = code.ToLower();

            AwardData awardInfo = null;

            // First test to see if we've already redeemed this code.
            if (SaveGame.TransactionsBase.TransactionExists(code)) {
                if(callback != null) {
                    callback(PromoCodeResult.AlreadyRedeemedLocally);
                }
                return;
            }

            // also test to see if the code is a universal code and if we have data about it
            var result = ProcessLocalPromoCode(code, out awardInfo);
            // Only an unknown code goes to the remote path, and only in play mode. In that path
            // the callback is invoked later and no notification is posted.
            if (result == PromoCodeResult.InvalidCode && Application.isPlaying) {
                // If we aren't got a sufficient answer yet, and we can make a remote request, do it now.

                ThreadingUtil.Instance.RunLater(ProcessRemotePromoCode(code, callback));
            } else {
                // Unlike the redeemed-locally branch above, this branch calls the callback without
                // a null check.
                callback(result);
                if (result == PromoCodeResult.Success) {
                    PostNotification(code, awardInfo);
                }
            }
        }

        /// <summary>
        /// Posts the notification that a promo code has been redeemed.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="award">Award.</param>
        private void PostNotification(string code, AwardData award) {
            NotificationCenter.DefaultCenter.PostNotification(PromoCodeRedeemedNotification, this, new Dictionary<string, object> {
                { PromoCodeKey, code },
                { ContentsKey, award }
            });
        }

        /// <summary>
        /// Awards the given code. This adds an unclaimed transaction for the code
        /// to the save game.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="category">Category.</param>
        /// <param name="data">Data.</param>
        private void ApplyAward(string code, string category, AwardData data) {
            // The transaction is stored unclaimed. ClaimPromoCodes turns it into items later.
            var transaction = new TransactionData(SaveGame, code, GameTime.Now);
            transaction.Source = category;
            transaction.Contents = data;
            SaveGame.TransactionsBase.AddUnclaimedTransaction(transaction);
        }

        /// <summary>
        /// Processes the promo code locally, which works if and only if the code
        /// is a universal code and we have enough local data about it. This data
        /// is satisfied if and only if it has no activation and expiration dates, or
        /// if it has dates and we have access to the device's date.
        /// </summary>
        /// <returns>The code result.</returns>
        /// <param name="code">Promo code.</param>
        /// <param name="award">Award data.</param>
        private PromoCodeResult ProcessLocalPromoCode(string code, out AwardData award) {
            var codeInfo = ConfigurationFile.Instance.UniversalCodes.Get(code);
            award = null;
            if (codeInfo != null) {
                // MinValue and MaxValue mean no date limit. Any other value needs a trusted
                // current date.
                if (codeInfo.ActivationDate != DateTime.MinValue || codeInfo.ExpirationDate != DateTime.MaxValue) {
                    // if we have any kind of activation or expiration, we need to have a working
                    // device time
                    if (CheckConnectedForDateAvailability() == false) {
                        return PromoCodeResult.Unavailable;
                    }

                    // When the game is using device time, GameTime is used; otherwise server time
                    // is used, so a changed device clock cannot move the window.
                    var date = (GameTime.UsingDeviceTime ? GameTime.Now : TimeUtil.CurrentDate);

                    // Make sure the date is within the required window
                    if (date < codeInfo.ActivationDate) {
                        return PromoCodeResult.Inactive;
                    } else if(date > codeInfo.ExpirationDate) {
                        return PromoCodeResult.Expired;
                    }
                }

                award = codeInfo.Award;
                ApplyAward(code, codeInfo.Category, award);

                // if this is the current save, save!
                if(AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == SaveGame) {
                    AbstractSaveManager.AbstractInstance.SaveData();
                }

                return PromoCodeResult.Success;
            } else {
                return PromoCodeResult.InvalidCode;
            }
        }

        /// <summary>
        /// Processes the promo code remotely. By default this reports the code as invalid.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="callback">Callback.</param>
        IEnumerator ProcessRemotePromoCode(string code, Action<PromoCodeResult> callback) {
            callback(PromoCodeResult.InvalidCode);
            yield break;
        }

        /// <summary>
        /// Claims all promo codes. The host application must override this to claim
        /// its redeemed promo codes.
        /// </summary>
        protected abstract void ClaimPromoCodes();

        protected abstract void DisplayErrorMesssage(PromoCodeResult result);
    }
}
