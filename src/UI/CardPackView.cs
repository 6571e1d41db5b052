/*
 * The pack opening screen. OpenPack shows the pack; each tap on the screen then reveals the next
 * of its rewards on a card (a tap while a card is still entering only skips its entry), and the
 * tap after the last reward sends the pack away and shows the summary of all rewards. The
 * summary's continue button leaves the screen through the action set with SetActionAfterExit,
 * which runs once. The pack's contents were credited to the player before the pack is shown; this
 * screen only presents them.
 */
using System;
using System.Collections.Generic;
using TCG.CardPacks;
using TCG.Utilities;
using UnityEngine;

namespace TCG.UI
{
    public class CardPackView : ViewController
    {
        /// <summary>
        /// Raised by OpenPack with the pack about to be shown.
        /// </summary>
        public event Action<CardPack> CardPackShowingEvent;

        /// <summary>
        /// Raised once per reward, when its card is revealed.
        /// </summary>
        public event Action<CardPackEffect> EffectShownEvent;

        [SerializeField] private PackPresenter packPresenter;
        [SerializeField] private PackCardPresenter cardPrefab;
        [SerializeField] private Transform cardParent;
        [SerializeField] private PackSummaryPresenter summary;

        private List<CardPackEffect> _effects = new List<CardPackEffect>();
        private int _shownEffects;
        private PackCardPresenter _currentCard;
        private Action _actionAfterExit;

        public override ViewType Type
        {
            get { return ViewType.CardPack; }
        }

        public CardPack Pack { get; private set; }

        public bool IsShowingSummary
        {
            get { return summary.gameObject.activeSelf; }
        }

        public void SetActionAfterExit(Action action)
        {
            _actionAfterExit = action;
        }

        public void OpenPack(CardPack pack)
        {
            Pack = pack;
            _effects = new List<CardPackEffect>(pack.Effects);
            _shownEffects = 0;
            RemoveCurrentCard(true);
            summary.HideSummary();

            packPresenter.gameObject.SetActive(true);
            packPresenter.SetPack(pack);
            if (packPresenter.isActiveAndEnabled)
            {
                StartCoroutine(packPresenter.CoEnter());
            }

            CardPackShowingEvent.Fire(pack);
        }

        /// <summary>
        /// Bound to the full-screen tap area above the pack.
        /// </summary>
        public void OnScreenClicked()
        {
            if (Pack == null || IsShowingSummary)
            {
                return;
            }

            if (_currentCard != null && _currentCard.IsInEnteringState)
            {
                _currentCard.SkipEnterAnimation();
                return;
            }

            if (_shownEffects < _effects.Count)
            {
                ShowNextEffect();
            }
            else
            {
                ShowSummary();
            }
        }

        /// <summary>
        /// Bound to the summary's continue button.
        /// </summary>
        public void OnContinueClicked()
        {
            summary.HideSummary();
            Pack = null;

            var action = _actionAfterExit;
            _actionAfterExit = null;
            action.Fire();
        }

        private void ShowNextEffect()
        {
            RemoveCurrentCard(false);
            packPresenter.OnClicked();

            var effect = _effects[_shownEffects++];
            var instance = Instantiate(cardPrefab.gameObject);
            instance.transform.SetParent(cardParent, false);
            instance.SetActive(true);
            _currentCard = instance.GetComponent<PackCardPresenter>();
            _currentCard.SetData(effect);

            EffectShownEvent.Fire(effect);
        }

        private void ShowSummary()
        {
            RemoveCurrentCard(true);
            if (packPresenter.isActiveAndEnabled)
            {
                StartCoroutine(packPresenter.CoLeave());
            }
            else
            {
                packPresenter.gameObject.SetActive(false);
            }

            summary.ShowSummary(_effects);
        }

        private void RemoveCurrentCard(bool immediately)
        {
            if (_currentCard == null)
            {
                return;
            }

            // The card destroys itself once its leave animation has played.
            if (_currentCard.isActiveAndEnabled)
            {
                _currentCard.StartCoroutine(_currentCard.CoLeaveAndDestroy(immediately));
            }
            else
            {
                Destroy(_currentCard.gameObject);
            }

            _currentCard = null;
        }
    }
}
