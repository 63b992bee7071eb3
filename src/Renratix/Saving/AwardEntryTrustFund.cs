using System;
using System.Collections.Generic;
using Renratix.Config;
using Renratix.Util;

namespace Renratix.Saving
{
    /// <summary>
    /// A reward that pays its total out in daily slices rather than all at once. Amount is the
    /// total and Withdrawn counts what has been paid so far.
    /// </summary>
    public class AwardEntryTrustFund : AwardEntry
    {

        public CurrencyType Currency;
        public SecureValue AmountPerDay;
        public SecureValue Withdrawn = 0;
        public DateTime LastDateWithdrawn;

        internal AwardEntryTrustFund()
            : base("Award.TrustFund.<Unset>", 1)
        { }

        public AwardEntryTrustFund(CurrencyType currency, int totalAmount, int amountPerDay)
            : base("Award.TrustFund." + currency + "." + amountPerDay, totalAmount)
        {
            // A zero or negative rate would never pay anything out, and the day count shown in
            // GetDisplayString would divide by zero.
            if (amountPerDay <= 0)
            {
                throw new ArgumentException("amountPerDay must be greater than 0", "amountPerDay");
            }

            Currency = currency;
            AmountPerDay = amountPerDay;
        }

        /// <summary>
        /// Restores a fund that is partly paid out, so that the progress carries across into a
        /// transaction copy.
        /// </summary>
        public AwardEntryTrustFund(CurrencyType currency, int totalAmount, int amountPerDay, int withdrawn, DateTime lastDateWithdrawn)
            : this(currency, totalAmount, amountPerDay)
        {
            Withdrawn = withdrawn;
            LastDateWithdrawn = lastDateWithdrawn;
        }

        /// <summary>
        /// Applying the award deposits nothing. The currency is only paid out later, one day's
        /// slice per call to Withdraw.
        /// </summary>
        public override void Apply(ISaveGameBase saveGame, string source)
        {
            // Nothing to award - the funds will withdraw over time
        }

        public override AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
        {
            // Returns a fresh copy that keeps the withdrawal progress, so the transaction does not
            // share this mutable instance.
            return new AwardEntryTrustFund(Currency, Amount, AmountPerDay, Withdrawn, LastDateWithdrawn);
        }

        public override string GetDisplayString()
        {
            // Integer division rounds the day count down. For example, 1000 at 300 per day shows
            // as 3 days, even though a fourth payout of 100 remains.
            return Currency.ToString(Amount, true) + " over " + Amount / AmountPerDay + " days";
        }

        /// <summary>
        /// Withdrawn and LastDateWithdrawn are not written here. Only the total, the rate and the
        /// currency are serialized.
        /// </summary>
        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            var list = dict.GetList<string>("tf");
            var fundDict = new Dictionary<string, object>
			{
				{
					"typ",
					Currency.GetConfiguration().Abbreviation
				},
				{
					"amt",
					Amount
				},
				{
					"pay",
					AmountPerDay
				}
			};

            // With no existing "tf" list, a new list is started so later funds are appended to it.
            if (list == null)
            {
                dict["tf"] = new List<object> { fundDict };
            }
            else
            {
                list.Add(fundDict);
            }
        }

        /// <summary>
		/// Combines the specified entries, if possible.
		/// </summary>
		/// <returns>The combined entry, or <c>null</c> if the entries are not of a type or have settings that can be combined.</returns>
		/// <param name="other">Other.</param>
		public override AwardEntry Combine(AwardEntry other)
        {
            var otherFund = other as AwardEntryTrustFund;

            // Funds merge only when both the currency and the daily rate match. The merged fund
            // starts over, with nothing withdrawn.
            if (otherFund == null
                || otherFund.Currency != Currency
                || (int)otherFund.AmountPerDay != (int)AmountPerDay
            )
            {
                return null;
            }

            return new AwardEntryTrustFund(Currency, Amount + otherFund.Amount, AmountPerDay);

        }


        /// <summary>
        /// Attempt to withdraw for the specified date
        /// </summary>
        public bool Withdraw(DateTime now)
        {
            var nowDate = now.Date;

            // At most one payout per calendar day. Comparing dates rather than times means any
            // moment on a later day qualifies.
            if (LastDateWithdrawn.Date < nowDate && Amount > Withdrawn)
            {
                // ok they can withdraw more
                if (Withdrawn + AmountPerDay > Amount)
                {
                    // close enough, can't withdraw more than there's left
                    Withdrawn = Amount;
                }
                else
                {
                    Withdrawn = Withdrawn + AmountPerDay;
                }
                // do this last in case another listener interrupts the loop
                LastDateWithdrawn = now.Date;

                return true;
            }

            return false;
        }

        public DateTime NextWithdrawalDate
        {
            // Uses midnight of the day after the last withdrawal. An untouched fund has a default
            // date, so it is withdrawable at once.
            get { return LastDateWithdrawn.AddDays(1).Date; }
        }

        public int Withdrawable
        {
            get
            {
                // The last slice is capped at the remainder. For example, with 1000 at 300 per day
                // and 900 withdrawn, it yields 100.
                return (Withdrawn + AmountPerDay > Amount)
                    ? Amount - Withdrawn
                    : AmountPerDay;
            }
        }
    }
}
