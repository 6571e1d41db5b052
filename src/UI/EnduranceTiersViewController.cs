/*
 * The endurance mode screen: the ladder of tiers with their rewards, the time left in the run and
 * the button that starts the battle for the next tier with the run's deck, which is the player's
 * active deck until the run starts. A finished run, or a deck with used cards, disables the
 * battle button; the reset button ends the run for its diamond cost. Once the run has started, the
 * deck button opens the run's deck, where used cards are swapped for unused ones. The back button
 * returns to the main scene.
 */
using System.Collections;
using System.Collections.Generic;
using IXBERO.Localization;
using TCG.Controller;
using TCG.Model;
using TCG.SceneLoading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
    public class EnduranceTiersViewController : ViewController
    {
        [SerializeField] private EnduranceTierPresenter tierPrefab;
        [SerializeField] private Transform tierParent;
        [SerializeField] private Button battleButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private Button deckButton;
        [SerializeField] private TextMeshProUGUI resetCostLabel;
        [SerializeField] private TextMeshProUGUI timeRemainingLabel;

        private readonly List<EnduranceTierPresenter> _tiers = new List<EnduranceTierPresenter>();

        public override ViewType Type
        {
            get { return ViewType.EnduranceTiers; }
        }

        public IList<EnduranceTierPresenter> Tiers
        {
            get { return _tiers; }
        }

        private EnduranceController Endurance
        {
            get { return RootController.Instance.EnduranceController; }
        }

        protected override void OnShowing()
        {
            base.OnShowing();
            Endurance.OnCurrentTierChanged += UpdateContent;
            UpdateContent();
            StartCoroutine(UpdateTimeEverySecond());
        }

        protected override void OnHiding()
        {
            base.OnHiding();
            Endurance.OnCurrentTierChanged -= UpdateContent;
            StopAllCoroutines();
        }

        /// <summary>
        /// Leaving the scene destroys the view without hiding it.
        /// </summary>
        protected override void OnDestroy()
        {
            Endurance.OnCurrentTierChanged -= UpdateContent;
            base.OnDestroy();
        }

        public void OnBattleClicked()
        {
            var endurance = Endurance;
            if (endurance.Completed || !endurance.DeckIsValid())
            {
                return;
            }

            var opponent = endurance.StartBattle();
            var player = BattlePlayer.CreateFromDeck(endurance.EnduranceBattleDeck, RootController.Instance.Player.MaxHealth, true);
            RegularLoader.LoadScene("BattleView", new EnduranceBattleSceneData(player, opponent));
        }

        public void OnResetClicked()
        {
            if (RootController.Instance.Player.SpendDiamonds(Endurance.ResetCost))
            {
                Endurance.EndRun();
                UpdateContent();
            }
        }

        public void OnDeckClicked()
        {
            NavigationController.Instance.Show(ViewType.EnduranceCardCollection);
        }

        public void OnBackClicked()
        {
            RegularLoader.LoadScene("Main");
        }

        private void UpdateContent()
        {
            var endurance = Endurance;
            if (!endurance.HasStarted)
            {
                // Until the run's first battle, the run's deck is the player's active deck.
                endurance.EnduranceBattleDeck.Clear();
                endurance.EnduranceBattleDeck.AddRange(RootController.Instance.Player.ActiveBattleDeck);
            }

            int tierCount = endurance.TierCount;
            for (int i = 0; i < tierCount; i++)
            {
                if (i >= _tiers.Count)
                {
                    var instance = Instantiate(tierPrefab.gameObject);
                    instance.transform.SetParent(tierParent, false);
                    _tiers.Add(instance.GetComponent<EnduranceTierPresenter>());
                }

                var rewards = endurance.CardPackRewards != null && i < endurance.CardPackRewards.Count ? endurance.CardPackRewards[i] : null;
                _tiers[i].gameObject.SetActive(true);
                _tiers[i].SetData(i, rewards, i < endurance.CurrentTierIndex, i == endurance.CurrentTierIndex);
            }

            for (int i = tierCount; i < _tiers.Count; i++)
            {
                _tiers[i].gameObject.SetActive(false);
            }

            battleButton.interactable = !endurance.Completed && endurance.DeckIsValid();
            resetButton.interactable = endurance.HasStarted;
            // Until the run starts its deck follows the active deck, so it is changed in the run only.
            deckButton.interactable = endurance.HasStarted;
            TextLocalizer.SetOriginalText(resetCostLabel, Localization.Integer(endurance.ResetCost));
            UpdateTime();
        }

        private IEnumerator UpdateTimeEverySecond()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                UpdateTime();
            }
        }

        private void UpdateTime()
        {
            TextLocalizer.SetOriginalText(timeRemainingLabel, Localization.Duration(Endurance.TimeRemaining));
        }
    }
}
