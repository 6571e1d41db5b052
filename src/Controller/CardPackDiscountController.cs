/*
 * Lowers the diamond price of the shop's card packs for a while: a timed discount lasts a number
 * of hours, a one-time discount lasts until the first pack is bought. The card pack discount
 * tutorial turns one of them on; the shop asks for the discounted price of each pack.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;

namespace TCG.Controller
{
    public class CardPackDiscountController : IController
    {
        private const string TimedDiscountEndKey = "TimedDiscountEnd";
        private const string OneTimeDiscountKey = "OneTimeDiscount";
        private const float DiscountFactor = 0.5f;

        private DateTime _timedDiscountEnd;
        private bool _oneTimeDiscount;

        public CardPackDiscountController(Dictionary<string, object> storage)
        {
            _timedDiscountEnd = new DateTime(DictionaryField.Get(storage, 0L, TimedDiscountEndKey), DateTimeKind.Utc);
            _oneTimeDiscount = DictionaryField.Get(storage, false, OneTimeDiscountKey);
        }

        public bool DiscountsAreAvailable
        {
            get { return _oneTimeDiscount || DateTime.UtcNow < _timedDiscountEnd; }
        }

        public void Init(ShopController shop)
        {
        }

        public void EnableTimedDiscounts(int durationInHours)
        {
            _timedDiscountEnd = DateTime.UtcNow.AddHours(durationInHours);
        }

        public void EnableOneTimeDiscounts()
        {
            _oneTimeDiscount = true;
        }

        public long GetDiscountedCost(long cost)
        {
            return DiscountsAreAvailable ? (long)Math.Ceiling(cost * DiscountFactor) : cost;
        }

        /// <summary>
        /// A bought pack uses up the one-time discount.
        /// </summary>
        public void OnPackBought()
        {
            _oneTimeDiscount = false;
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            DictionaryField.Set(storage, TimedDiscountEndKey, _timedDiscountEnd.Ticks);
            DictionaryField.Set(storage, OneTimeDiscountKey, _oneTimeDiscount);
            return storage;
        }

        public void Delete()
        {
        }
    }
}
