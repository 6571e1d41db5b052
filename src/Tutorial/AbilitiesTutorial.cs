/*
 * Explains each card trait the first time a card with it is played. OnCardPlayed queues every
 * trait not yet shown, queued or being explained, and reports whether anything is waiting. When
 * the tutorial starts, ShowNextTrait drains the queue one TraitExplanationState at a time. Each
 * state pauses the battle, points at the trait icon and shows texts, firing WaitForTrigger at each
 * text step and ExplanationFinished at the end; the next trait follows, or the tutorial ends when
 * the queue is empty. Shown traits and whether the long introduction was seen are kept through
 * Serialize and Deserialize, so later sessions skip them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TCG.Battle.Card;
using TCG.Model;
using TCG.Properties;
using TCG.Track;
using TCG.Utilities;
using IXBERO.Localization;
using TCG.Battle;
using TCG.Controller;
using TCG.Audio;
using static TCG.Utilities.EventTools;
using static TCG.Audio.AudioPlayer;
using StorageHelpers;
using TCG.ExtensionMethods;
using static StorageHelpers.SubList<int>;

namespace TCG.Tutorial
{
    public class AbilitiesTutorial : TutorialBase
    {
        // How far from the card's traits should the pointer be
        static readonly Vector2 TraitPointerOffset = new Vector2(-0.45f, -0.4f);
        // Which rotation should the pointer have for tutorial for traits(in degrees)
        const float TraitPointerRotation = 40f;

        /// <summary>
        /// Storage keys; Serialize and Deserialize must use the same ones.
        /// </summary>
        const string ShownTraitsKey = "ShownTraits";
        const string ShownExtensiveExplanationKey = "ShownExtensiveExplanation";

        /// <summary>
        /// Traits already explained, stored as their integer enum values.
        /// </summary>
        List<CardProperties.Trait> _shownTraits;
        TraitExplanationState _state;
        bool _shownExtensiveExplanation;

        Queue<TraitData> _traitsToShow = new Queue<TraitData>();

        public AbilitiesTutorial(TutorialController controller, Dictionary<string, object> storage) : base(controller)
        {
            Deserialize(storage);
        }

        public int NumberOfShownTraits
        {
            get { return _shownTraits.Count; }
        }

        private void Deserialize(Dictionary<string, object> storage)
        {
            // Traits are read back as ints and cast to the enum, mirroring Serialize.
            _shownTraits = SubList<int>.DeserializeOrCreateList(storage, ShownTraitsKey)
                .ConvertAll<CardProperties.Trait>(x => (CardProperties.Trait) x);
            _shownExtensiveExplanation = DictionaryField.Get<bool>(storage, false, ShownExtensiveExplanationKey);
        }

        public Dictionary<string, object> Serialize()
        {
            var result = new Dictionary<string, object>();

            DictionaryField.Set(result, ShownTraitsKey, ToStorage(_shownTraits.ConvertAll<int>(x => (int) x)));
            DictionaryField.Set(result, ShownExtensiveExplanationKey, _shownExtensiveExplanation);

            return result;
        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();
            ShowNextTrait();
        }

        public override void OnTutorialEnded()
        {
            base.OnTutorialEnded();
            // Clears the current state and pending traits so the next run starts empty.
            _state = null;
            _traitsToShow.Clear();
            // The AI and the battle resume only when the battle has not already ended.
            if (!Controller.BattleController.IsEnded)
            {
                EnableAi();
                PlayBattle();
            }
        }

        public bool HasShownAllTraitTexts()
        {
            // None is not a real trait and is skipped.
            foreach (CardProperties.Trait trait in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                if (trait != CardProperties.Trait.None && !_shownTraits.Contains(trait))
                {
                    return false;
                }
            }
            return true;
        }

        public bool HasShownTrait(CardProperties.Trait trait)
        {
            return _shownTraits.Contains(trait);
        }

        public bool HasShownExtensiveExplanation()
        {
            return _shownExtensiveExplanation;
        }

        public bool OnCardPlayed(PlayerCard card, int cardIndex)
        {
            foreach (var trait in card.Traits)
            {
                ProcessTrait(trait, card, cardIndex);
            }
            // True only when at least one trait is waiting, including ones queued by earlier
            // calls.
            return HasTraitToShow();
        }

        public TraitExplanationState InitTraitExplanation(CardProperties.Trait trait, PlayerCard card, int cardIndex, bool showExtensiveExplanation)
        {
            TraitExplanationState result = new TraitExplanationState(this, new TraitData(trait, card, cardIndex),
                showExtensiveExplanation);
            return result;
        }

        private void ProcessTrait(CardProperties.Trait trait, PlayerCard card, int cardIndex)
        {
            // A trait is skipped when it is shown, already queued, or being explained now.
            // Example: two cards sharing a trait queue it once.
            if (_shownTraits.Contains(trait) || _traitsToShow.Contains(x => x.trait == trait) ||
                (_state != null && _state.ExplainedTrait == trait))
            {
                return;
            }
            EnqueueTraitExplanation(trait, card, cardIndex);
        }

        private void EnqueueTraitExplanation(CardProperties.Trait trait, PlayerCard card, int index)
        {
            _traitsToShow.Enqueue(new TraitData(trait, card, index));
        }

        private void ShowNextTrait()
        {
            if (_traitsToShow.Count == 0)
            {
                // An empty queue ends the tutorial instead of starting a state.
                EndTutorial(false, true);
            }
            else
            {
                TraitData currTrait = _traitsToShow.Dequeue();
                // The long introduction is used until one explanation that includes it finishes.
                _state = new TraitExplanationState(this, currTrait, !HasShownExtensiveExplanation());
                _state.WaitForTrigger += OnClickNeeded;
                _state.ExplanationFinished += OnExplanationFinished;
                _state.StartExplanation();
            }
        }

        private void OnClickNeeded(TraitExplanationState state)
        {
            // GoToNextStep is handed to RunOnClick, so text steps advance only from outside the
            // state.
            RunOnClick(state.GoToNextStep);
        }

        private void OnExplanationFinished(TraitExplanationState state)
        {
            ShowNextTrait();
        }

        private bool HasTraitToShow()
        {
            return _traitsToShow.Count > 0;
        }

        private void MarkTraitShown(CardProperties.Trait trait)
        {
            _shownTraits.Add(trait);
        }

        private void MarkExtensiveExplanationShown()
        {
            _shownExtensiveExplanation = true;
        }

        private static List<CardProperties.Trait> GetAllTraits()
        {
            var result = new List<CardProperties.Trait>();
            foreach (CardProperties.Trait t in Enum.GetValues(typeof(CardProperties.Trait)))
            {
                if (t != CardProperties.Trait.None)
                {
                    result.Add(t);
                }
            }
            return result;
        }

        public class TraitData
        {
            public CardProperties.Trait trait;
            public PlayerCard card;
            public int index;

            public TraitData(CardProperties.Trait trait, PlayerCard card, int index)
            {
                this.trait = trait;
                this.card = card;
                this.index = index;
            }
        }

        /// <summary>
        /// Step machine for one trait's explanation. Steps run in enum order unless the short path
        /// applies.
        /// </summary>
        public class TraitExplanationState
        {
            Step _currStep;
            AbilitiesTutorial _master;
            TutorialPresenter _presenter;
            TraitData _currTraitData;
            BattleControllerBase _battleController;
            bool _onlyExplainTrait;

            public event Action<TraitExplanationState> WaitForTrigger;
            public event Action<TraitExplanationState> ExplanationFinished;

            public TraitExplanationState(AbilitiesTutorial master, TraitData trait, bool showExtensiveExplanation)
            {
                _master = master;
                _currTraitData = trait;
                _battleController = _master.Controller.BattleController;
                _onlyExplainTrait = !showExtensiveExplanation;
                // The second callback throws, so creating a state without a TutorialPresenter
                // fails at once.
                MonoBehaviourSingleton<TutorialPresenter>.DoWith((presenter) =>
                {
                    _presenter = presenter;
                },
                () =>
                {
                    throw new InvalidOperationException("Cannot show trait explanation without a TutorialPresenter");
                });
            }

            public CardProperties.Trait ExplainedTrait
            {
                get { return _currTraitData.trait; }
            }

            public void StartExplanation()
            {
                // Initialize is only a starting value; the following call moves to
                // StartExplanation.
                _currStep = Step.Initialize;
                GoToNextStep();
            }

            public void GoToNextStep()
            {
                // Short path: StartExplanation, ExplainTraitSpecific, EndExplanation. The full
                // path also visits ExplainTraits, ExplainTraitAdvantages and
                // ExplainTraitBeCarefull.
                if (_currStep == Step.StartExplanation && _onlyExplainTrait)
                {
                    GoToNextStep(Step.ExplainTraitSpecific);
                    return;
                }
                if (_currStep == Step.ExplainTraitSpecific && _onlyExplainTrait)
                {
                    GoToNextStep(Step.EndExplanation);
                    return;
                }
                // Relies on Step being declared in order, because the next step is the current one
                // plus one.
                GoToNextStep(_currStep + 1);
            }

            private void GoToNextStep(Step step)
            {
                _currStep = step;

                switch (_currStep)
                {
                    case Step.StartExplanation:
                        PauseBattle();
                        DisableAi();
                        _battleController.BattlePresenter.SetInteractionEnabled(false);
                        AudioPlayer.PlayIfAvailable(Clip.TutorialStart);
                        PointAtCurrentTrait();
                        EnableScreenClick();
                        // StartExplanation shows no text, so it moves straight on without waiting.
                        GoToNextStep();
                        break;
                    case Step.ExplainTraits:
                        MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialAbilityExtensive);
                        ShowTextOnPlayer(Localization.Key("tutorial_ability_trait"));
                        Fire(WaitForTrigger, this);
                        break;
                    case Step.ExplainTraitAdvantages:
                        ShowTextOnPlayer(Localization.Key("tutorial_ability_traits_advantage"));
                        Fire(WaitForTrigger, this);
                        break;
                    case Step.ExplainTraitSpecific:
                        // Example: when no trait has been shown yet, the first trait is tracked as
                        // 2.
                        int traitNumber = _master.NumberOfShownTraits + 2;
                        MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialAbilityN, traitNumber);
                        ShowTextOnPlayer(CalrofenLocalizations.GetTraitExplanation(_currTraitData.trait));
                        Fire(WaitForTrigger, this);
                        break;
                    case Step.ExplainTraitBeCarefull:
                        ShowTextOnPlayer(Localization.Key("tutorial_ability_careful"));
                        Fire(WaitForTrigger, this);
                        break;
                    case Step.EndExplanation:
                        // Recording happens only here, so an explanation cut off before this step
                        // is not saved and can be queued again.
                        _master.MarkTraitShown(_currTraitData.trait);
                        if (!_onlyExplainTrait)
                        {
                            _master.MarkExtensiveExplanationShown();
                        }
                        HidePointers();
                        DisableScreenClick();
                        // Interaction returns here, but the battle stays paused and the AI stays
                        // off until OnTutorialEnded.
                        _battleController.BattlePresenter.SetInteractionEnabled(true);
                        Fire(ExplanationFinished, this);
                        break;
                }
            }

            private enum Step
            {
                Initialize,
                StartExplanation,
                ExplainTraits,
                ExplainTraitAdvantages,
                ExplainTraitSpecific,
                ExplainTraitBeCarefull,
                EndExplanation
            }

            private void DisableAi()
            {
                _battleController.AiController.SetEnabled(false);
            }

            private void EnableAi()
            {
                _battleController.AiController.SetEnabled(true);
            }

            private void PlayBattle()
            {
                _battleController.Play();
            }

            private void PauseBattle()
            {
                _battleController.Pause();
            }

            private void PointAtCurrentTrait()
            {
                BattleCardPresenter tablePresenter;
                HandCardPresenter handPresenter;
                TraitIconController iconCtrl;
                // The card is looked for on the table first, then in the hand; if it is in
                // neither, an error is logged and no pointer is shown.
                if ((tablePresenter = _battleController.BattlePresenter.GetTableCardPresenter(_currTraitData.card)) != null)
                {
                    iconCtrl = tablePresenter.TraitIcons;
                }
                else if ((handPresenter = _battleController.BattlePresenter.GetHandCardPresenter(_currTraitData.card)) != null)
                {
                    iconCtrl = handPresenter.TraitIcons;
                }
                else
                {
                    Debug.LogErrorFormat("Can't find card {0} in the table cards or the hand cards.", _currTraitData.card.Name);
                    return;
                }
                var iconPresenter = iconCtrl.GetActiveIcon(_currTraitData.trait);
                var obj = iconPresenter == null ? null : iconPresenter.gameObject;
                // A missing icon or RectTransform skips the pointer silently; the texts still
                // appear.
                if (obj == null)
                {
                    return;
                }
                RectTransform rt = obj.GetComponent<RectTransform>();
                if (rt == null)
                {
                    return;
                }
                Vector2 offset = TraitPointerOffset;
                float rotation = TraitPointerRotation;
                // Index 0 mirrors the pointer horizontally. Example: offset (-0.45, -0.4) becomes
                // (0.45, -0.4), and 40 degrees becomes 140.
                if (_currTraitData.index == 0)
                {
                    offset.Scale(new Vector2(-1f, 1f));
                    rotation = 180f - rotation;
                }
                _presenter.PointAt(rt, _battleController.BattlePresenter.BattleCamera, offset, rotation);
            }

            private void ShowTextOnPlayer(Localization.RawString text)
            {
                // Every text uses the same named position, "onPlayerTableCards".
                _presenter.ShowText(text, _presenter.GetTextPosition("onPlayerTableCards"), false, true);
            }

            private void EnableScreenClick()
            {

                _presenter.SetClickOverlayActive(true);
            }

            private void DisableScreenClick()
            {
                _presenter.SetClickOverlayActive(false);
            }

            private void HidePointers()
            {
                _presenter.HidePointer();
            }
        }
    }
}
