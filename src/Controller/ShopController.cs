/*
 * Runs the shop: card packs and coins sold for diamonds, single cards sold for coins and diamond
 * packs sold through the store. The card offers are drawn from the player's collection, one per
 * rarity, and renewed every cardShop.newCardsEverySeconds; on the legendary day a legendary card
 * is offered too. Each card's price rises with every copy bought until the offers are renewed.
 * TryPurchaseShopItem charges and grants, or refuses when the player can't pay; store items are
 * granted by PostProcessPurchase once the store and the purchase validation both report them paid.
 */
using System;
using System.Collections.Generic;
using StorageHelpers;
using TCG.CardPacks;
using TCG.IAP;
using TCG.Model;
using TCG.Properties;
using TCG.UI.Shop;
using TCG.Utilities;
using TCG.Webservice;
using UnityEngine;

namespace TCG.Controller
{
    public class ShopController : IController
    {
        private const string LastCardsUpdateKey = "LastCardsUpdate";
        private const string CardOffersKey = "CardOffers";
        private const string LegendaryDayStateKey = "LegendaryDayState";
        private const string LegendaryCardsSeenKey = "LegendaryCardsSeen";
        private const string CardNameKey = "Name";
        private const string OriginalCostKey = "OriginalCost";
        private const string TimesBoughtKey = "TimesBought";

        private static readonly CardProperties.CardRarity[] DailyRarities =
        {
            CardProperties.CardRarity.Common, CardProperties.CardRarity.Rare, CardProperties.CardRarity.Epic
        };

        /// <summary>
        /// Fired after a pack, coin, card or validated store purchase has been granted, with the
        /// item that was bought.
        /// </summary>
        public event Action<ShopItem> ProductBoughtEvent;
        public event Action CardShopItemsChangedEvent;
        public event Action CardsSeenByPlayerChangedEvent;
        public event Action IAPProductsAvailableEvent;

        private readonly List<CardShopItem> _cardItems = new List<CardShopItem>();
        /// <summary>
        /// Copies of each offered card bought since the offers were drawn, keyed by card name.
        /// Every card offer has an entry, because drawing, restoring and buying always set the
        /// entry together with the item, and TryPurchaseCards refuses names that have none.
        /// </summary>
        private readonly Dictionary<string, long> _timesBought = new Dictionary<string, long>();
        private readonly List<IAPShopItem> _diamondItems = new List<IAPShopItem>();
        /// <summary>
        /// UTC time the card offers were last drawn; a fresh storage gives tick 0, so the first
        /// UpdateCardsIfNecessary always finds the offers expired.
        /// </summary>
        private DateTime _lastCardsUpdate;
        private bool _legendaryCardsSeenByPlayer;

        public ShopController(Dictionary<string, object> storage)
        {
            Deserialize(storage);
        }

        public IEnumerable<CardPackShopItem> CardPackItems
        {
            get
            {
                var items = new List<CardPackShopItem>();
                // Every pack type is checked, and those with a diamond cost of zero or less are
                // left out of the shop. The list is built again on each read, so price changes
                // show at once.
                foreach (CardPackType type in Enum.GetValues(typeof(CardPackType)))
                {
                    int cost = new CardPackProperties(type).DiamondCost;
                    if (cost > 0)
                    {
                        var item = new CardPackShopItem(type, cost);
                        // Without a discount controller the pack keeps its full price; with one,
                        // GetDiscountedCost halves and rounds up while a discount runs, so a
                        // 45-diamond pack costs 23.
                        if (RootController.Instance != null && RootController.Instance.CardPackDiscountController != null)
                        {
                            item.DiamondsCost = RootController.Instance.CardPackDiscountController.GetDiscountedCost(cost);
                        }
                        items.Add(item);
                    }
                }
                return items;
            }
        }

        public IEnumerable<CoinShopItem> CoinItems
        {
            get
            {
                var items = new List<CoinShopItem>();
                foreach (var offer in new CoinShopProperties().CoinShopItems)
                {
                    items.Add(new CoinShopItem(offer.PriceInDiamonds, offer.CoinsAmount));
                }
                return items;
            }
        }

        public IEnumerable<CardShopItem> CardItems
        {
            get { return _cardItems; }
        }

        public IEnumerable<IAPShopItem> DiamondItems
        {
            get { return _diamondItems; }
        }

        public bool IAPProductsAreAvailable { get; private set; }

        /// <summary>
        /// Whether the current card offers were drawn on the legendary day.
        /// </summary>
        public bool IsStateInLegendaryDay { get; private set; }

        public bool LegendaryCardsSeenByPlayer
        {
            get { return _legendaryCardsSeenByPlayer; }
            set
            {
                // Setting the same value again fires no event.
                if (_legendaryCardsSeenByPlayer == value)
                {
                    return;
                }
                _legendaryCardsSeenByPlayer = value;
                CardsSeenByPlayerChangedEvent.Fire();
            }
        }

        /// <summary>
        /// Asks the store for its diamond packs; the diamond list fills when it answers.
        /// </summary>
        public void Init()
        {
            // Removing before adding keeps a second Init from subscribing the handler twice.
            RootController.Instance.WebController.DataDownloadedEvent -= DeliverUndeliveredCurrencies;
            RootController.Instance.WebController.DataDownloadedEvent += DeliverUndeliveredCurrencies;
            // Grants currencies that were downloaded before this subscription existed.
            DeliverUndeliveredCurrencies();

            if (!IAPManager.IsAvailable)
            {
                Debug.LogWarning("The IAPManager is not available, the shop has no diamond packs.");
                return;
            }

            IAPManager.Instance.GetIAPList(products =>
            {
                // Clearing first keeps a repeated answer from the store from doubling the diamond
                // packs.
                _diamondItems.Clear();
                foreach (var product in products)
                {
                    _diamondItems.Add(new IAPShopItem(new TCGStoreProduct(product)));
                }
                IAPProductsAreAvailable = true;
                IAPProductsAvailableEvent.Fire();
            });
        }

        public void UpdateCardsIfNecessary()
        {
            var properties = new CardShopProperties();
            // The legendary day is checked against the local day of the week, while expiry counts
            // elapsed UTC seconds.
            bool legendaryDay = DateTime.Now.DayOfWeek == properties.LegendaryDay;
            bool expired = (DateTime.UtcNow - _lastCardsUpdate).TotalSeconds >= properties.NewCardsEverySeconds;
            // The offers stay unless they expired, the legendary-day state flipped, or there are
            // none. For example, with NewCardsEverySeconds at 86400, a draw 10 hours ago on an
            // ordinary day and three offers, nothing changes.
            if (!expired && legendaryDay == IsStateInLegendaryDay && _cardItems.Count > 0)
            {
                return;
            }

            var player = RootController.Instance.Player;
            var offered = new List<string>();
            // A rarity the player has found no card of gets no offer, so there can be fewer than
            // three; with no offers at all, the next call draws again.
            foreach (var rarity in DailyRarities)
            {
                AddRandomCardOfRarity(player, rarity, offered);
            }
            if (legendaryDay)
            {
                AddRandomCardOfRarity(player, CardProperties.CardRarity.Legendary, offered);
            }

            // Clearing the counts puts every new offer back at its original price.
            _timesBought.Clear();
            _cardItems.Clear();
            foreach (var name in offered)
            {
                _timesBought[name] = 0;
                _cardItems.Add(CreateCardItem(name));
            }

            _lastCardsUpdate = DateTime.UtcNow;
            IsStateInLegendaryDay = legendaryDay;
            // New offers start unseen; the field is set directly, and both events fire below even
            // when nothing else changed.
            _legendaryCardsSeenByPlayer = false;
            CardShopItemsChangedEvent.Fire();
            CardsSeenByPlayerChangedEvent.Fire();
        }

        /// <summary>
        /// Charges the player and grants the item. Returns false, granting nothing, when the
        /// player can't pay. A store item only starts the store purchase here.
        /// </summary>
        public bool TryPurchaseShopItem(ShopItem item)
        {
            var player = RootController.Instance.Player;

            var packItem = item as CardPackShopItem;
            if (packItem != null)
            {
                // When the diamonds can't be spent, nothing is granted and the discount stays in
                // place.
                if (!player.SpendDiamonds(packItem.DiamondsCost))
                {
                    return false;
                }
                RootController.Instance.CardPackController.BuyPack(packItem.PackType);
                // Any bought pack uses up the one-time discount, whether or not it was discounted.
                RootController.Instance.CardPackDiscountController.OnPackBought();
                ProductBoughtEvent.Fire(item);
                return true;
            }

            var coinItem = item as CoinShopItem;
            if (coinItem != null)
            {
                if (!player.SpendDiamonds(coinItem.DiamondCost))
                {
                    return false;
                }
                player.AddCoins(coinItem.CoinsAmount);
                ProductBoughtEvent.Fire(item);
                return true;
            }

            var cardItem = item as CardShopItem;
            if (cardItem != null)
            {
                // Card offers are paid in coins and priced by how many copies were bought already.
                return TryPurchaseCards(cardItem);
            }

            var iapItem = item as IAPShopItem;
            if (iapItem != null)
            {
                // True here only means the store purchase was started; the diamonds and coins
                // arrive later through PostProcessPurchase.
                PurchaseFromStore(iapItem);
                return true;
            }

            Debug.LogErrorFormat("Unknown shop item: {0}", item);
            return false;
        }

        /// <summary>
        /// Grants a paid store item and marks its order as handled.
        /// </summary>
        public void PostProcessPurchase(ShopItem item, string orderId)
        {
            var iapItem = item as IAPShopItem;
            if (iapItem == null || iapItem.Product == null)
            {
                Debug.LogErrorFormat("Can't post-process the purchase of {0}", item);
                return;
            }

            var player = RootController.Instance.Player;
            // The product's diamond and coin amounts are cast to long before they are added.
            player.AddDiamonds((long)iapItem.Product.DiamondsAmount);
            player.AddCoins((long)iapItem.Product.CashAmount);
            // The order is marked as handled before SaveAll writes the granted currencies to
            // storage.
            IAPPurchaseDatabase.MarkPurchaseAsConsumed(orderId);
            RootController.Instance.SaveAll();
            ProductBoughtEvent.Fire(item);
        }

        public Dictionary<string, object> Serialize()
        {
            var storage = new Dictionary<string, object>();
            // Stored as ticks; Deserialize rebuilds the time as UTC from them.
            DictionaryField.Set(storage, LastCardsUpdateKey, _lastCardsUpdate.Ticks);
            DictionaryField.Set(storage, LegendaryDayStateKey, IsStateInLegendaryDay);
            DictionaryField.Set(storage, LegendaryCardsSeenKey, _legendaryCardsSeenByPlayer);
            var offers = new List<object>();
            foreach (var item in _cardItems)
            {
                var offer = new Dictionary<string, object>();
                DictionaryField.Set(offer, CardNameKey, item.CardName);
                // The saved original cost is the current one from the shop properties for the
                // card's rarity.
                DictionaryField.Set(offer, OriginalCostKey, GetOriginalCost(item.CardName));
                // Safe to index, because every card offer has a count.
                DictionaryField.Set(offer, TimesBoughtKey, _timesBought[item.CardName]);
                offers.Add(offer);
            }
            DictionaryField.Set(storage, CardOffersKey, offers);
            return storage;
        }

        public void Delete()
        {
            RootController.Instance.WebController.DataDownloadedEvent -= DeliverUndeliveredCurrencies;
        }

        /// <summary>
        /// Grants the currencies the server reports as not yet delivered ("diamonds:100,coins:50").
        /// </summary>
        private void DeliverUndeliveredCurrencies()
        {
            string undelivered = RootController.Instance.WebController.TakeUndeliveredCurrencies();
            var player = RootController.Instance.Player;
            // Empty pieces, such as the one after a trailing comma, are skipped.
            foreach (var entry in undelivered.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                long amount;
                // An entry needs exactly one colon and a positive whole amount: "coins:50" grants
                // 50 coins, while "coins", "coins:-3" and "coins:x" are logged and skipped.
                if (parts.Length != 2 || !long.TryParse(parts[1].Trim(), out amount) || amount <= 0)
                {
                    Debug.LogErrorFormat("Can't read the undelivered currency '{0}'.", entry);
                    continue;
                }
                switch (parts[0].Trim())
                {
                    case "diamonds":
                        player.AddDiamonds(amount);
                        break;
                    case "coins":
                        player.AddCoins(amount);
                        break;
                    default:
                        Debug.LogErrorFormat("Unknown undelivered currency '{0}'.", entry);
                        break;
                }
            }
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            _lastCardsUpdate = new DateTime(DictionaryField.Get(storage, 0L, LastCardsUpdateKey), DateTimeKind.Utc);
            IsStateInLegendaryDay = DictionaryField.Get(storage, false, LegendaryDayStateKey);
            _legendaryCardsSeenByPlayer = DictionaryField.Get(storage, false, LegendaryCardsSeenKey);
            // Each saved offer is a dictionary; entries that are not, or that have no card name,
            // are skipped.
            var offers = DictionaryField.Get(storage, new List<object>(), CardOffersKey);
            foreach (var offer in offers)
            {
                var dict = offer as Dictionary<string, object>;
                if (dict == null)
                {
                    continue;
                }
                string name = DictionaryField.Get(dict, string.Empty, CardNameKey);
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                _timesBought[name] = DictionaryField.Get(dict, 0L, TimesBoughtKey);
                // Restored offers keep the original cost saved with them; an offer rebuilt after a
                // purchase takes the cost from the current properties instead.
                _cardItems.Add(new CardShopItem(DictionaryField.Get(dict, 0L, OriginalCostKey), _timesBought[name], name));
            }
        }

        /// <summary>
        /// What the copies chosen on a card offer cost now.
        /// </summary>
        public long CoinCost(CardShopItem item)
        {
            // The price comes from the current offer, so a stale item can't buy at an old price.
            return CreateCardItem(item.CardName).CoinCost(CardAmount(item));
        }

        /// <summary>
        /// The number of copies an offer sells: five, one, or for an upgrade the copies still
        /// missing for the next level, so a card needing 10 with progress 4 buys 6. An upgrade
        /// offer for a card the player doesn't own yields 0.
        /// </summary>
        private static long CardAmount(CardShopItem item)
        {
            var card = RootController.Instance.Player.GetCardByName(item.CardName);
            switch (item.AmountType)
            {
                case CardShopItem.PurchaseAmountType.Five:
                    return 5;
                case CardShopItem.PurchaseAmountType.Upgrade:
                    return card == null ? 0 : card.RequiredProgressForNextLevel - card.Progress;
                default:
                    return 1;
            }
        }

        private bool TryPurchaseCards(CardShopItem item)
        {
            var player = RootController.Instance.Player;
            long amount = CardAmount(item);
            long timesBought;
            // Refuses a zero amount and cards that are not among the current offers.
            if (amount <= 0 || !_timesBought.TryGetValue(item.CardName, out timesBought))
            {
                return false;
            }

            // The price is taken from the current count, not from the item passed in.
            if (!player.SpendCoins(CoinCost(item)))
            {
                return false;
            }

            player.AddCard(item.CardName, (int)amount, CardFoundSource.Undefined);
            // Buying 5 copies of a card already bought twice raises its count to 7, so later
            // copies cost more.
            _timesBought[item.CardName] = timesBought + amount;
            int index = _cardItems.FindIndex(x => x.CardName == item.CardName);
            // The offer is replaced so that its shown price follows the new count.
            _cardItems[index] = CreateCardItem(item.CardName);
            ProductBoughtEvent.Fire(item);
            CardShopItemsChangedEvent.Fire();
            return true;
        }

        private void PurchaseFromStore(IAPShopItem item)
        {
            // Without a store or a product, nothing is bought and only an error is logged.
            if (!IAPManager.IsAvailable || item.Product == null)
            {
                Debug.LogError("The store is not available.");
                return;
            }

            var product = item.Product.StoreProduct;
            // The intent is sent only when the web client exists, before the store purchase
            // starts.
            if (WebClient.IsAvailable)
            {
                WebClient.Instance.SendPurchaseIntent(product, null);
            }

            IAPManager.Instance.PurchaseProduct(product, result =>
            {
                if (!result.Success)
                {
                    Debug.LogWarningFormat("The purchase of {0} failed: {1}", product.Identifier, result.Error);
                    return;
                }

                if (!WebClient.IsAvailable)
                {
                    Debug.LogError("Can't validate the purchase, the web client is not available.");
                    return;
                }

                // The store's data for this order is sent to the web client to be validated.
                var purchase = IAPManager.Instance.GetPurchaseData(result.OrderId);
                WebClient.Instance.ValidatePurchase(purchase, validation =>
                {
                    var reply = TCG.IAP.Parser.StringToDictionary(validation.Response);
                    string status;
                    // Granted only when the validation call succeeded and its reply has status
                    // "valid".
                    if (validation.Success && reply.TryGetValue("status", out status) && status == "valid")
                    {
                        PostProcessPurchase(item, result.OrderId);
                    }
                    else
                    {
                        Debug.LogWarningFormat("The purchase {0} was not validated: {1}", result.OrderId, validation.Response);
                        // An order that was not validated is also marked as handled, without
                        // granting anything.
                        IAPPurchaseDatabase.MarkPurchaseAsConsumed(result.OrderId);
                    }
                });
            });
        }

        private CardShopItem CreateCardItem(string name)
        {
            long timesBought;
            // A card with no count yet is priced as if bought 0 times.
            _timesBought.TryGetValue(name, out timesBought);
            return new CardShopItem(GetOriginalCost(name), timesBought, name);
        }

        private long GetOriginalCost(string name)
        {
            // The base price depends only on the card's rarity.
            return new CardShopProperties().GetCardCostForRarity(new CardProperties(name).Rarity);
        }

        private static void AddRandomCardOfRarity(Player player, CardProperties.CardRarity rarity, List<string> offered)
        {
            // Candidates are the player's found cards of this rarity that are not offered already;
            // Random.Range with ints excludes its upper bound, so the index stays within the list.
            var candidates = player.FoundCardCollection.FindAll(card => card.Rarity == rarity && !offered.Contains(card.Name));
            if (candidates.Count > 0)
            {
                offered.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)].Name);
            }
        }
    }
}
