/*
 * Shows one card pack slot by turning on one state activator object at a time, chosen from its
 * CardPackPromise, and drives the unlock countdown and the intro and outro animations. UpdateUI
 * picks the state from the promise and the other-unlocking flag, and runs a once-per-second timer
 * only while the pack is unlocking. Animations wait until the campaign view is shown; if it is
 * not, the slot subscribes to its OnShownEvent, and each deferred handler unsubscribes itself.
 * Opened takes the opened pack, clears the promise and plays the outro, whose callback returns the
 * slot to empty through Init(null).
 */
using IXBERO.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TCG.CardPacks;
using UnityEngine;

namespace TCG.UI
{
    public class CardPackSlotPresenter : MonoBehaviour
    {
        [SerializeField]
        private CardPackController cardPackController = null;

        [SerializeField]
        private CardPackSlotStatePresenter StatePresenter = null;

        [SerializeField]
        private GameObject EmptyActivator = null;

        [SerializeField]
        private GameObject FilledActivator = null;

        [SerializeField]
        private GameObject UnlockingActivator = null;

        [SerializeField]
        private GameObject UnlockImmediatelyActivator = null;

        [SerializeField]
        private GameObject ReadyToOpenActivator = null;

        [SerializeField]
        private GameObject OutroAnimationActivator = null;

        /// <summary>
        /// When another slot is unlocking, a filled slot shows the unlock-immediately state instead
        /// of the plain filled state.
        /// </summary>
        private bool _otherIsUnlocking = false;
        private CardPackPromise _promise = null;
        private IEnumerator _timerRoutine = null;
        private CardPack _outroAnimationPack = null;

        /// <summary>
        /// The one activator that is active now. SetCurrentState hides it before showing the next,
        /// so only one state is visible at a time.
        /// </summary>
        private GameObject _currentActivator;

        public void Awake()
        {
            SetCurrentState(EmptyActivator);
        }

        public void Init(CardPackPromise promise)
        {
            _promise = promise;
            UpdateUI();
        }

        public void SetOtherIsUnlocking(bool unlocking)
        {
            _otherIsUnlocking = unlocking;
            UpdateUI();
        }

        public void StartUnlocking()
        {
            UpdateUI();
        }

        public void OnEnable()
        {
            UpdateUI();
        }

        public void OnDisable()
        {
            // Unity stops coroutines when the object is disabled, so the handle is cleared here.
            // OnEnable's UpdateUI then starts a new timer if the promise is still unlocking.
            StopTimerRoutine();
        }

        public void OnSlotClicked()
        {
            cardPackController.OnSlotClicked(this);
        }

        public void Opened(CardPack pack)
        {
            _outroAnimationPack = pack;

            if (_promise != null && UIBehaviourSingleton<NavigationController>.IsAvailable)
            {
                CampaignViewController campaignView = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CampaignViewController>();

                if (campaignView.ViewStatus == ViewStatus.Shown)
                {
                    PlayOutroAnimation();
                }
                else
                {
                    campaignView.OnShownEvent += OnViewShown_PlayOutro;
                }

                // Cleared after the outro is started or scheduled, so the slot counts as empty
                // from here on, even before the animation ends.
                _promise = null;
            }
        }

        private void UpdateUI()
        {
            // States are checked in priority order: empty, ready to open, unlocking,
            // unlock-immediately, then filled. For example, a promise that reports both available
            // and unlocking shows ready to open.
            if (_promise == null)
            {
                SetCurrentState(EmptyActivator);
                StopTimerRoutine();
            }
            else if (_promise.IsAvailable)
            {
                SetCurrentState(ReadyToOpenActivator);
                StopTimerRoutine();
            }
            else if (_promise.IsUnlocking)
            {
                SetCurrentState(UnlockingActivator);
                // The null check keeps repeated UpdateUI calls from starting a second timer.
                if (_timerRoutine == null)
                {
                    StartCoroutine(_timerRoutine = TimerRoutine());
                }
            }
            else if (_otherIsUnlocking)
            {
                SetCurrentState(UnlockImmediatelyActivator);
                StopTimerRoutine();
            }
            else
            {
                SetCurrentState(FilledActivator);
                StopTimerRoutine();
            }

            // A pack the player has not seen plays its intro, but only while the campaign view is
            // shown. Until then the slot shows empty, so the pack never appears without its intro.
            if (_promise != null && !_promise.SeenByPlayer)
            {
                if (UIBehaviourSingleton<NavigationController>.IsAvailable)
                {
                    CampaignViewController campaignView = UIBehaviourSingleton<NavigationController>.Instance.GetViewOfType<CampaignViewController>();

                    if (campaignView.ViewStatus == ViewStatus.Shown)
                    {
                        PlayIntroAnimation();
                    }
                    else
                    {
                        campaignView.OnShownEvent += OnViewShown_UpdateUI;
                        SetCurrentState(EmptyActivator);
                    }
                }
                else
                {
                    SetCurrentState(EmptyActivator);
                }
            }
        }

        private void OnViewShown_UpdateUI(ViewController viewController)
        {
            viewController.OnShownEvent -= OnViewShown_UpdateUI;
            // Unity's overloaded == is true for a destroyed component, so a slot destroyed while
            // waiting does nothing.
            if (this == null)
            {
                return;
            }
            UpdateUI();
        }

        private void OnViewShown_PlayOutro(ViewController viewController)
        {
            viewController.OnShownEvent -= OnViewShown_PlayOutro;
            if (this == null)
            {
                return;
            }
            PlayOutroAnimation();
        }

        private void PlayIntroAnimation()
        {
            if (_promise != null)
            {
                // Marking the pack as seen stops the intro from playing again on later UpdateUI
                // calls.
                _promise.SeenByPlayer = true;
            }

            StatePresenter.PlayIntro();
        }

        private void PlayOutroAnimation()
        {
            SetCurrentState(OutroAnimationActivator);

            int coins = 0;
            int diamonds = 0;

            if (_outroAnimationPack != null)
            {
                // Takes the first coin effect and the first diamond effect, and a missing one
                // leaves 0. For example, a pack with a 50-coin effect and no diamond effect passes
                // 50 and 0 to PlayOutro.
                List<CardPackEffect> effects = new List<CardPackEffect>(_outroAnimationPack.Effects);
                CardPackEffect coinEffect = effects.Find(x => x is CoinEffect);
                CardPackEffect diamondEffect = effects.Find(x => x is DiamondEffect);

                if (coinEffect != null)
                {
                    coins = coinEffect.Amount;
                }

                if (diamondEffect != null)
                {
                    diamonds = diamondEffect.Amount;
                }
            }

            // The card tab badge stays off during the outro and is turned back on in the
            // completion callback, if the tab bar still exists.
            UIBehaviourSingleton<TabBarController>.Instance.UpdateCardButtonBadge(false);
            StatePresenter.PlayOutro(delegate ()
            {
                if (this == null)
                {
                    return;
                }
                // Init(null) returns the slot to the empty state once the outro ends.
                Init(null);
                if (UIBehaviourSingleton<TabBarController>.IsAvailable)
                {
                    UIBehaviourSingleton<TabBarController>.Instance.UpdateCardButtonBadge(true);
                }
            }, coins, diamonds);

            _outroAnimationPack = null;
        }

        private IEnumerator TimerRoutine()
        {
            // Refreshes the countdown, the speed-up cost and the speed-up icon every second until
            // the pack is ready. The icon also needs a video ad that can play.
            while (_promise != null && !_promise.IsAvailable)
            {
                StatePresenter.UpdateTime(_promise.TimeLeft);
                StatePresenter.UpdateCost(_promise.UpSpeedCostDiamonds);
                StatePresenter.SetUpspeedIcon(_promise.CanUpspeed && Controller.RootController.Instance.VideoAdController.CanPlayVideo);
                yield return new WaitForSeconds(1f);
            }
            // When the loop ends because the pack became ready, UpdateUI switches to ready to
            // open. StopTimerRoutine then clears the handle, so a later unlock can start a new
            // timer.
            if (_promise != null && _promise.IsAvailable)
            {
                UpdateUI();
            }
        }

        private void SetCurrentState(GameObject activator)
        {
            if (_currentActivator != null)
            {
                _currentActivator.gameObject.SetActive(false);
            }

            _currentActivator = activator;

            if (_currentActivator != null)
            {
                _currentActivator.gameObject.SetActive(true);
            }

            if (_promise != null)
            {
                // A running unlock shows its remaining time; otherwise the slot shows the full
                // opening time from the pack properties.
                TimeSpan openingTime = _promise.IsUnlocking ? _promise.TimeLeft : _promise.Properties.OpeningTime;
                StatePresenter.SetData(_promise.Type, _promise.UpSpeedCostDiamonds, openingTime);
            }
        }

        private void StopTimerRoutine()
        {
            // The speed-up icon is hidden whenever the timer stops, so it is not left showing
            // after the unlocking state ends.
            StatePresenter.SetUpspeedIcon(false);
            if (_timerRoutine != null)
            {
                StopCoroutine(_timerRoutine);
                _timerRoutine = null;
            }
        }
    }
}
