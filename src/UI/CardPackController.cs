/*
 * Keeps four pack-slot presenters in step with the root card pack controller and turns slot clicks
 * into pack claims. Awake fills every slot from the controller's promises and then subscribes to
 * its added, started-unlocking, opened and bought events; OnDestroy removes the same handlers from
 * the same RootController.Instance.CardPackController. A clicked slot either shows an OK alert
 * when empty, opens its pack when available, or shows an unlock alert whose showing, shown and
 * hidden moments are re-raised as this component's events. Opened and bought packs both go through
 * ShowPack, which shows the pack view and locks navigation until that view exits.
 */
using UnityEngine;
using IXBERO.UI;
using IXBERO.AlertSystem;
using TCG.Track;
using TCG.CardPacks;
using TCG.Controller;
using TCG.Audio;

namespace TCG.UI
{
    public class CardPackController : MonoBehaviour
    {
        /// <summary>
        /// Indexed by the controller's slot number. FillSlots and OnSlotClicked loop a fixed 0..3,
        /// so at least four presenters must be assigned.
        /// </summary>
        [SerializeField] private CardPackSlotPresenter[] slots;

        #region UnlockAlertShowingEvent

        /// <summary>
        /// Raised inside the alert's setup callback before SetData, so subscribers get the alert
        /// before it holds the promise.
        /// </summary>
        public delegate void UnlockAlertShowingEventHandler(Alert alert);
        public event UnlockAlertShowingEventHandler UnlockAlertShowingEvent;

        private void FireUnlockAlertShowingEvent(Alert alert)
        {
            if(UnlockAlertShowingEvent != null){
                UnlockAlertShowingEvent(alert);
            }
        }
        #endregion

        #region UnlockAlertShownEvent

        public delegate void UnlockAlertShownEventHandler(Alert alert);
        public event UnlockAlertShownEventHandler UnlockAlertShownEvent;

        private void FireUnlockAlertShownEvent(Alert alert)
        {
            if(UnlockAlertShownEvent != null){
                UnlockAlertShownEvent(alert);
            }
        }
        #endregion

        #region UnlockAlertHiddenEvent

        public delegate void UnlockAlertHiddenEventHandler(Alert alert);
        public event UnlockAlertHiddenEventHandler UnlockAlertHiddenEvent;

        private void FireUnlockAlertHiddenEvent(Alert alert)
        {
            if(UnlockAlertHiddenEvent != null){
                UnlockAlertHiddenEvent(alert);
            }
        }
        #endregion

        private void Awake()
        {
            var cardPackController = RootController.Instance.CardPackController;

            // Slots are filled before subscribing, so the initial state comes from the
            // controller's promises and later changes arrive as events.
            FillSlots();

            cardPackController.CardPackAddedEvent += OnCardPackAdded;
            cardPackController.CardPackStartedUnlockingEvent += OnCardPackStartedUnlocking;
            cardPackController.CardPackOpenedEvent += OnCardPackOpened;
            cardPackController.CardPackBoughtEvent += OnCardPackBought;
        }

        private void OnDestroy()
        {
            var cardPackController = RootController.Instance.CardPackController;

            cardPackController.CardPackAddedEvent -= OnCardPackAdded;
            cardPackController.CardPackStartedUnlockingEvent -= OnCardPackStartedUnlocking;
            cardPackController.CardPackOpenedEvent -= OnCardPackOpened;
            cardPackController.CardPackBoughtEvent -= OnCardPackBought;
        }

        /// <summary>
        /// Only Tutorial1 packs are tracked, once per call, before the view opens; the caller picks
        /// the view to return to, Campaign by default.
        /// </summary>
        public void OpenCardPack(CardPack cardPack, ViewController.ViewType openViewAfterExit = ViewController.ViewType.Campaign)
        {
            if(cardPack.Properties.PackType == CardPackType.Tutorial1){
                MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialBattleCardpack);
            }

            ShowPack(cardPack, openViewAfterExit);
        }

        public void OnSlotClicked(CardPackSlotPresenter slot)
        {
            // Matches by reference against the first four presenters only; a presenter not among
            // them claims nothing.
            for(int i = 0; i < 4; i++){
                if(slots[i] == slot){
                    ClaimPack(i);
                }
            }
        }

        public CardPackSlotPresenter GetSlotPresenter(int slotIndex)
        {
            return slots[slotIndex];
        }

        private void OnCardPackBought(CardPack boughtPack)
        {
            // After the pack view exits, the view that was current when the pack was bought is
            // shown again.
            ShowPack(boughtPack, NavigationController.Instance.CurrentView.Type);
        }

        private void OnCardPackAdded(int slot, CardPackPromise promiseAdded)
        {
            slots[slot].Init(promiseAdded);
        }

        private void OnCardPackStartedUnlocking(int slot, CardPackPromise promiseAdded)
        {
            slots[slot].StartUnlocking();

            // Every slot except the one now unlocking is flagged, and that slot gets false, so the
            // UI treats one slot at a time as unlocking.
            for(int i = 0; i < slots.Length; i++){
                slots[i].SetOtherIsUnlocking(i != slot);
            }
        }

        private void OnCardPackOpened(int slot, CardPack claimedPack)
        {
            ShowPack(claimedPack, NavigationController.Instance.CurrentView.Type);

            // A negative slot skips the slot updates, but the pack view has already been shown.
            if(slot >= 0){
                slots[slot].Opened(claimedPack);

                var controller = RootController.Instance.CardPackController;
                for(int i = 0; i < slots.Length; i++){
                    // Flags are recomputed from the controller after opening: with nothing
                    // unlocking every slot gets false; otherwise every slot but the unlocking one
                    // gets true.
                    slots[i].SetOtherIsUnlocking(controller.IsUnlockingSomeSlot && controller.CurrentlyUnlockingSlot.OccupiedSlotIndex != i);
                }
            }
        }

        private void ClaimPack(int slotNumber)
        {
            // Clicks are dropped while any alert is up or while the card pack view is not hidden,
            // so a second click can't stack alerts or open a pack over the opening screen.
            bool alreadyShowingAlert = AlertController.Instance.IsAlertShowing();
            bool isInPackOpeningScreen = !NavigationController.Instance.HasStatus<CardPackView>(ViewStatus.Hidden);
            if(alreadyShowingAlert || isInPackOpeningScreen){
                return;
            }

            var controller = RootController.Instance.CardPackController;
            var promise = controller.GetPromise(slotNumber);
            // A null promise means the slot is empty, so only a localized OK alert is shown.
            if(promise == null){
                AlertController.Instance.Show<GenericAlert>(
                    (alert) => alert.LookLikeOkAlert(IXBERO.Localization.Localization.Key("defeat_to_win_card_packs")));
            } else if(promise.IsAvailable){
                controller.OpenPack(slotNumber);
            }else{
                // The hidden handler is attached during setup, while the shown handler is passed
                // as Show's second argument.
                AlertController.Instance.Show<OpenPackAlert>((showingAlert) => {
                    FireUnlockAlertShowingEvent(showingAlert);
                    showingAlert.SetData(promise);
                    showingAlert.AddOnHiddenEvent(FireUnlockAlertHiddenEvent);
                }, FireUnlockAlertShownEvent);
            }
        }

        private void FillSlots()
        {
            var cardPacksController = RootController.Instance.CardPackController;

            for(int i = 0; i < 4; i++){
                slots[i].Init(cardPacksController.GetPromise(i));

                // Flags are set only when some slot is unlocking; otherwise the presenters keep
                // the state Init gave them.
                if(cardPacksController.IsUnlockingSomeSlot){
                    slots[i].SetOtherIsUnlocking(i != cardPacksController.CurrentlyUnlockingSlot.OccupiedSlotIndex);
                }
            }
        }

        private void ShowPack(CardPack claimedPack, ViewController.ViewType openViewAfterExit = ViewController.ViewType.Campaign)
        {
            var cardPackView = (CardPackView) NavigationController.Instance.Show(ViewController.ViewType.CardPack);
            // Navigation stays non-interactable until the view's exit action runs, which shows the
            // chosen view and then re-enables it.
            NavigationController.Instance.SetInteractable(false);

            cardPackView.SetActionAfterExit(() => {
                NavigationController.Instance.Show(openViewAfterExit);
                NavigationController.Instance.SetInteractable(true);
            });

            cardPackView.OpenPack(claimedPack);

            AudioPlayer.PlayIfAvailable(AudioPlayer.Clip.UnlockCardPack);
        }
    }
}
