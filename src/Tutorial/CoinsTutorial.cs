/*
 * Runs a two-popup tutorial over the card pack view: as pack effects are revealed, it explains
 * repeated card copies and then coins. EffectShownEvent feeds OnCardShown, which sets a flag for
 * each popup so each one shows at most once. A screen click hides the popup, and the tutorial ends
 * once both flags are set. Hiding the card pack view ends the tutorial at once, and
 * OnTutorialEnded removes both handlers.
 */
using TCG.CardPacks;
using TCG.Model;
using IXBERO.Localization;
using TCG.Track;
using TCG.UI;
using TCG.Controller;
using IXBERO.UI;

namespace TCG.Tutorial
{
    public class CoinsTutorial : TutorialBase
    {
        enum Step
        {
            CardText,
            CoinText,
            TutorialEnd
        }

        private bool _cardTextDone;
        private bool _coinTextDone;

        private CardPackView _view;

        public CoinsTutorial(TutorialController controller) : base(controller) { }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            _view = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CardPackView>();
            _view.EffectShownEvent += OnCardShown;
            _view.OnHidingEvent += OnHidingCardPackView;
            _cardTextDone = false;
            _coinTextDone = false;
            MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialCoinsStart);
        }

        public override void OnTutorialEnded()
        {
            base.OnTutorialEnded();
            _view.EffectShownEvent -= OnCardShown;
            _view.OnHidingEvent -= OnHidingCardPackView;
            _view = null;
        }

        void OnHidingCardPackView(ViewController cardPackView)
        {
            EndTutorial();
        }

        void OnCardShown(CardPackEffect effect)
        {
            // Show card popup
            CardEffect cardEffect = effect as CardEffect;
            // While the card popup is still pending, every CardEffect takes this branch, so only
            // non-card effects can reach the coin check. A card counts only if the player's found
            // copy has Progress above 1.
            if (!_cardTextDone && cardEffect != null)
            {
                PlayerCard card = RootController.Instance.Player.FoundCardCollection.Find(x => x.Name == cardEffect.Name);
                _cardTextDone = card != null && card.Progress > 1;
                if (_cardTextDone)
                {
                    GoToStep(Step.CardText);
                }
            }

            // Show coin popup
            else if (!_coinTextDone)
            {
                // The flag stays false for effects that are not coins, so a later CoinEffect can
                // still raise the popup.
                _coinTextDone = effect is CoinEffect;
                if (_coinTextDone)
                {
                    GoToStep(Step.CoinText);
                }
            }
        }

        void GoToStep(Step step)
        {
            if (step == Step.CardText)
            {
                EnableScreenClick();
                ShowTopText(Localization.Key("tutorial_coins_multiple_copies"), playSound: true);

                PointAt("cardPackViewProgresBar");
                RunOnClick(() =>
                {
                    ContinueOpeningCardPack();
                });
            }
            else if (step == Step.CoinText)
            {
                EnableScreenClick();
                ShowCenterText(Localization.Key("tutorial_coins_few_coins"));

                RunOnClick(() =>
                {
                    ContinueOpeningCardPack();
                });
            }
        }

        void ContinueOpeningCardPack()
        {
            HideTexts();
            HidePointers();
            DisableScreenClick();

            // The tutorial ends only after both popups have been shown. Otherwise the pack keeps
            // opening and the other popup can still appear.
            EndTutorialIfAllTextsDone();
        }

        void EndTutorialIfAllTextsDone()
        {
            if (_cardTextDone && _coinTextDone)
            {
                EndTutorial();
            }
        }

        protected void ShowTopText(Localization.RawString localizationKey, bool showOverlay = false, bool playSound = false, bool animateIn = true)
        {
            // Anchors the text at the topOfCoinsTutorial target and leaves the overlay off by
            // default.
            ShowText(localizationKey, "topOfCoinsTutorial", showOverlay, playSound, animateIn);
        }
    }
}
