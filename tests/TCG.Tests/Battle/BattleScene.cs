/*
 * Builds in code the object tree that battle tests drive, in place of the "BattleView" scene. The
 * constructor makes prefab objects, slots, bars, buttons and alerts, then hands each reference to
 * its component through SceneKit.Set under a field name, so the presenter, the controller of type
 * TController, its AiControllerRegular and the end-of-battle presenter are cross-wired before the
 * inactive root is switched on. After that, a test feeds input through PlayAffordableCard or
 * DragHandCardToSlot, runs frames with RunToResult until the result shows, and calls Destroy to
 * remove everything.
 */
using System;
using System.Collections.Generic;
using IXBERO.AlertSystem;
using TCG.Battle;
using TCG.Battle.Card;
using TCG.Controller;
using TCG.Effects;
using TCG.EndOfBattle;
using TCG.Tests.UIFoundation;
using TCG.Track;
using TCG.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Tests.Battle
{
    /// <summary>
    /// What the "BattleView" scene holds for one battle controller: the battle presenter with its
    /// slots, hand, stack, bars and buttons, the controller, its AI and its end-of-battle presenter.
    /// Everything is built under an inactive root and woken at once, as a loaded scene is.
    /// </summary>
    public class BattleScene<TController> where TController : BattleControllerBase
    {
        /// <summary>
        /// Holder for the objects used as prefabs. It is made inactive on its own, so it stays
        /// inactive after the root is switched on and the prefab components never wake with the
        /// scene.
        /// </summary>
        private readonly Transform _prefabs;
        /// <summary>
        /// The scene root; Destroy removes it and everything under it.
        /// </summary>
        private readonly GameObject _root;

        /// <summary>
        /// The optional endOfBattle factory gets a new "EndOfBattle" child and the controller, and
        /// returns the presenter to wire in. When it is null the regular presenter is built, and it
        /// receives the controller through an "as BattleControllerCheckpoint" cast, which yields
        /// null for a controller of another type.
        /// </summary>
        public BattleScene(Func<GameObject, TController, EndOfBattlePresenter> endOfBattle = null)
        {
            var root = new GameObject("BattleView");
            // The root stays inactive until every SceneKit.Set below has run, so no component on
            // it wakes while its fields are still unset. It is switched on at the end of the
            // constructor.
            root.SetActive(false);
            _prefabs = Child(root.transform, "Prefabs").transform;
            // The second SetActive(false) keeps this subtree inactive even once the root turns on.
            _prefabs.gameObject.SetActive(false);

            _root = root;
            // Tracking and the alert controller sit under the root beside the presenter; neither
            // is handed to the presenter here.
            Child(root.transform, "Tracking").AddComponent<Tracking>();
            Alerts(root.transform);

            var presenterObject = Child(root.transform, "BattlePresenter");
            Presenter = presenterObject.AddComponent<BattlePresenter>();
            // The prefabs are built before the slots because each slot gets its card prefab as
            // soon as it is created.
            var battleCardPrefab = BattleCardPrefab();
            var handCardPrefab = HandCardPrefab();
            var stackCardPrefab = StackCardPrefab();

            // Each side has three table slots and the hand has four. Both sides share one battle
            // card prefab.
            PlayerSlots = Slots<BattleCardSlot>(presenterObject.transform, "PlayerSlot", 3, battleCardPrefab);
            OpponentSlots = Slots<BattleCardSlot>(presenterObject.transform, "OpponentSlot", 3, battleCardPrefab);
            HandSlots = Slots<HandCardSlot>(presenterObject.transform, "HandSlot", 4, handCardPrefab);

            var stack = Child(presenterObject.transform, "Stack").AddComponent<StackPresenter>();
            // The stack's two slots are built under the stack object and given to it as its
            // cardPresenters.
            SceneKit.Set(stack, "cardPresenters", Slots<StackCardSlot>(stack.transform, "StackSlot", 2, stackCardPrefab));

            var timesUp = Child(presenterObject.transform, "TimesUp");
            // RunToResult plays "Done" on this Animator whenever the TimesUp object is active.
            timesUp.AddComponent<Animator>();
            var background = Child(presenterObject.transform, "Background").AddComponent<Image>();
            background.material = new Material(Shader.Find("UI/Default"));
            var backgrounds = ScriptableObject.CreateInstance<SpriteArray>();
            // The territory background set holds one sprite, loaded from Resources at
            // "Backgrounds/Territory1".
            backgrounds.sprites = new[] { Resources.Load<Sprite>("Backgrounds/Territory1") };
            var timer = Child(presenterObject.transform, "StartTimer").AddComponent<BattleStartTimerPresenter>();
            // AnimationCurve.Linear(0, 1, 1, 1) runs from (0, 1) to (1, 1), so both timer curves
            // hold the value 1 at every time.
            SceneKit.Set(timer, "moveOut", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            SceneKit.Set(timer, "moveIn", AnimationCurve.Linear(0f, 1f, 1f, 1f));
            SceneKit.Set(timer, "text", Text(timer.transform, "Count"));
            var speedButton = Child(presenterObject.transform, "Speed").AddComponent<SpeedButton>();
            SceneKit.Set(speedButton, "slowImage", Child(speedButton.transform, "Slow"));
            SceneKit.Set(speedButton, "fastImage", Child(speedButton.transform, "Fast"));

            // From here on the presenter's references are set by name, so each string has to match
            // the field the presenter reads.
            SceneKit.Set(Presenter, "battleCamera", Child(presenterObject.transform, "Camera").AddComponent<Camera>());
            SceneKit.Set(Presenter, "physicsRaycaster", Child(presenterObject.transform, "Raycaster").AddComponent<PhysicsRaycaster>());
            SceneKit.Set(Presenter, "playerTableCardSlots", PlayerSlots);
            SceneKit.Set(Presenter, "opponentTableCardSlots", OpponentSlots);
            SceneKit.Set(Presenter, "handCardSlots", HandSlots);
            SceneKit.Set(Presenter, "stackPresenter", stack);
            SceneKit.Set(Presenter, "playerEnergy", EnergyBar(presenterObject.transform, "PlayerEnergy"));
            SceneKit.Set(Presenter, "opponentEnergy", EnergyBar(presenterObject.transform, "OpponentEnergy"));
            SceneKit.Set(Presenter, "timing", Text(presenterObject.transform, "Timing"));
            SceneKit.Set(Presenter, "timesUp", timesUp);
            SceneKit.Set(Presenter, "playerHealth", HealthBar(presenterObject.transform, "PlayerHealth"));
            SceneKit.Set(Presenter, "opponentHealth", HealthBar(presenterObject.transform, "OpponentHealth"));
            // Three damage positions per side, one for each table slot, all left at the zero
            // vector.
            SceneKit.Set(Presenter, "playerDamagePositions", new Vector3[3]);
            SceneKit.Set(Presenter, "opponentDamagePositions", new Vector3[3]);
            SceneKit.Set(Presenter, "playerHealthVignet", Vignet(presenterObject.transform));
            SceneKit.Set(Presenter, "uiRoot", Child(presenterObject.transform, "UI"));
            SceneKit.Set(Presenter, "battleRoot", Child(presenterObject.transform, "Battle"));
            SceneKit.Set(Presenter, "background", background);
            SceneKit.Set(Presenter, "territoryBackgrounds", backgrounds);
            SceneKit.Set(Presenter, "speedButton", speedButton);
            SceneKit.Set(Presenter, "pauseButton", Child(presenterObject.transform, "Pause").AddComponent<PauseButton>());
            SceneKit.Set(Presenter, "startTimer", timer);
            SceneKit.Set(Presenter, "attackEffectPrefab", AttackEffectPrefab());

            var controllerObject = Child(root.transform, "BattleController");
            // The controller and the AI share one GameObject, and the AI is pointed at the
            // controller.
            Controller = controllerObject.AddComponent<TController>();
            Ai = controllerObject.AddComponent<AiControllerRegular>();
            SceneKit.Set(Ai, "battleController", Controller);
            // The end-of-battle presenter is created after the controller because both the factory
            // and the regular builder need the controller. The controller's own references are set
            // afterwards.
            EndOfBattle = endOfBattle != null ? endOfBattle(Child(root.transform, "EndOfBattle"), Controller) : RegularEndOfBattle(root.transform, Controller as BattleControllerCheckpoint);
            SceneKit.Set(Controller, "battlePresenter", Presenter);
            SceneKit.Set(Controller, "endOfBattlePresenter", EndOfBattle);
            SceneKit.Set(Controller, "aiController", Ai);

            // Switching the root on wakes the whole tree at once, as loading a scene does, with
            // every reference already in place.
            root.SetActive(true);
        }

        public TController Controller { get; private set; }
        public BattlePresenter Presenter { get; private set; }
        public AiControllerRegular Ai { get; private set; }
        public EndOfBattlePresenter EndOfBattle { get; private set; }
        public BattleCardSlot[] PlayerSlots { get; private set; }
        public BattleCardSlot[] OpponentSlots { get; private set; }
        public HandCardSlot[] HandSlots { get; private set; }

        /// <summary>
        /// Unloads the scene: its objects are gone after the frame.
        /// </summary>
        public void Destroy()
        {
            // Object.Destroy takes effect at the end of the frame. EngineLoop.Step runs that
            // frame, so the objects are gone when this method returns.
            UnityEngine.Object.Destroy(_root);
            EngineLoop.Step();
        }

        /// <summary>
        /// The player drags the first hand card there is energy for onto the first free slot.
        /// </summary>
        public void PlayAffordableCard()
        {
            var player = Controller.Player;
            // The first empty table slot, or -1 if all are taken. For example, a table of [card,
            // null, null] gives 1.
            int slot = Array.IndexOf(player.Table, null);
            // The first non-empty hand card whose cost fits the current energy. With costs [5, 2,
            // 3] and 3 energy this gives 1. If either index is -1 the player does nothing.
            int hand = Array.FindIndex(player.Hand, card => card != null && card.EnergyCost <= player.CurrentEnergy);
            if (slot >= 0 && hand >= 0)
            {
                DragHandCardToSlot(hand, slot);
            }
        }

        /// <summary>
        /// The player drags the hand card at handIndex onto the table slot, as the event system
        /// reports it: begin drag, a drag, the drop on the slot, end of drag.
        /// </summary>
        public void DragHandCardToSlot(int handIndex, int tableIndex)
        {
            var card = HandSlots[handIndex].Card;
            // One event data object is shared by all four calls. pointerDrag names the dragged
            // card's object, and the delta is 100 upward.
            var data = new PointerEventData(EventSystem.current) { pointerDrag = card.gameObject, delta = new Vector2(0f, 100f) };
            card.OnBeginDrag(data);
            card.OnDrag(data);
            // The drop always lands on one of the player's table slots, never on an opponent slot.
            PlayerSlots[tableIndex].OnDrop(data);
            card.OnEndDrag(data);
        }

        /// <summary>
        /// Runs frames until the battle has ended and the end-of-battle presenter shows its
        /// result. A time-out shows the times-up banner, whose animation ends in its Done state.
        /// </summary>
        public bool RunToResult(float maxSeconds)
        {
            // TimesUp is looked up once, then checked on every frame the loop runs.
            var timesUp = Presenter.transform.Find("TimesUp").gameObject;
            return EngineLoop.RunUntil(() =>
            {
                if (timesUp.activeSelf)
                {
                    // Jumping the banner's Animator to "Done" ends the times-up animation, so a
                    // time-out does not hold up the result.
                    timesUp.GetComponent<Animator>().Play("Done");
                }
                // The condition holds once the controller reports the battle ended and the
                // presenter's "UI" child has been hidden. The method returns what
                // EngineLoop.RunUntil gives for this condition and maxSeconds.
                return Controller.IsEnded && !Presenter.transform.Find("UI").gameObject.activeSelf;
            }, maxSeconds);
        }

        /// <summary>
        /// The scene's alert controller with the battle's alerts (card info, trait explanation).
        /// </summary>
        public static AlertController Alerts(Transform parent)
        {
            // Public and static so that scenes other than the battle can build the same alert
            // controller under their own parent.
            var controller = Child(parent, "Alerts").AddComponent<AlertController>();
            var cardInfo = Alert<CardInfoAlert>(controller.transform);
            SceneKit.Set(cardInfo, "title", Text(cardInfo.transform, "Title"));
            SceneKit.Set(cardInfo, "description", Text(cardInfo.transform, "Description"));
            var traitExplanation = Alert<TraitExplanationAlert>(controller.transform);
            SceneKit.Set(traitExplanation, "title", Text(traitExplanation.transform, "Title"));
            SceneKit.Set(traitExplanation, "explanation", Text(traitExplanation.transform, "Explanation"));
            SceneKit.Set(controller, "alertCamera", Child(controller.transform, "Camera").AddComponent<Camera>());
            // The controller gets its alerts in this order: card info first, then trait
            // explanation.
            SceneKit.Set(controller, "alerts", new List<Alert> { cardInfo, traitExplanation });
            return controller;
        }

        private static T Alert<T>(Transform parent) where T : Alert
        {
            // Created with a RectTransform so that GetComponent below can hand it to the alert as
            // its windowRect.
            var alertObject = new GameObject(typeof(T).Name, typeof(RectTransform));
            alertObject.transform.SetParent(parent, false);
            var alert = alertObject.AddComponent<T>();
            SceneKit.Set(alert, "canvas", alertObject.AddComponent<Canvas>());
            SceneKit.Set(alert, "canvasGroup", alertObject.AddComponent<CanvasGroup>());
            SceneKit.Set(alert, "windowRect", alertObject.GetComponent<RectTransform>());
            SceneKit.Set(alert, "animationsObject", Child(alertObject.transform, "Animations"));
            return alert;
        }

        public static GameObject Child(Transform parent, string name)
        {
            var child = new GameObject(name);
            // Because SetParent is called with worldPositionStays false, the child keeps default
            // local values under its parent.
            child.transform.SetParent(parent, false);
            return child;
        }

        private static TextMeshProUGUI Text(Transform parent, string name)
        {
            return Child(parent, name).AddComponent<TextMeshProUGUI>();
        }

        private static T[] Slots<T>(Transform parent, string name, int count, GameObject cardPrefab) where T : MonoBehaviour
        {
            var slots = new T[count];
            for (int i = 0; i < count; i++)
            {
                // Slots are named with their index, such as "PlayerSlot0" to "PlayerSlot2", and
                // all share the one cardPrefab passed in.
                slots[i] = Child(parent, name + i).AddComponent<T>();
                SceneKit.Set(slots[i], "cardPrefab", cardPrefab);
            }
            return slots;
        }

        private GameObject BattleCardPrefab()
        {
            // Each card prefab is built under the inactive prefab holder, with its visible parts
            // under a "Card" child that is given as cardRoot.
            var prefab = Child(_prefabs, "BattleCard");
            var card = prefab.AddComponent<BattleCardPresenter>();
            var cardRoot = Child(prefab.transform, "Card");
            SceneKit.Set(card, "cardRoot", cardRoot);
            SceneKit.Set(card, "cardImage", Child(cardRoot.transform, "Art").AddComponent<RawImage>());
            SceneKit.Set(card, "attackText", Text(cardRoot.transform, "Attack"));
            SceneKit.Set(card, "healthText", Text(cardRoot.transform, "Health"));
            SceneKit.Set(card, "deploymentFill", Child(cardRoot.transform, "Deployment").AddComponent<Image>());
            SceneKit.Set(card, "cannotAttackIndicator", Child(cardRoot.transform, "CannotAttack"));
            SceneKit.Set(card, "animator", prefab.AddComponent<Animator>());
            return prefab;
        }

        private GameObject HandCardPrefab()
        {
            var prefab = Child(_prefabs, "HandCard");
            var card = prefab.AddComponent<HandCardPresenter>();
            var cardRoot = Child(prefab.transform, "Card");
            SceneKit.Set(card, "cardRoot", cardRoot);
            SceneKit.Set(card, "cardImage", Child(cardRoot.transform, "Art").AddComponent<RawImage>());
            SceneKit.Set(card, "energyCostText", Text(cardRoot.transform, "Energy"));
            SceneKit.Set(card, "animator", prefab.AddComponent<Animator>());
            return prefab;
        }

        private GameObject StackCardPrefab()
        {
            // The stack card has only a front image and an Animator, with no cardRoot child.
            var prefab = Child(_prefabs, "StackCard");
            var card = prefab.AddComponent<StackCardPresenter>();
            SceneKit.Set(card, "frontImage", Child(prefab.transform, "Front").AddComponent<RawImage>());
            SceneKit.Set(card, "animator", prefab.AddComponent<Animator>());
            return prefab;
        }

        private GameObject AttackEffectPrefab()
        {
            var prefab = Child(_prefabs, "AttackEffect");
            var effect = prefab.AddComponent<AttackEffectPresenter>();
            SceneKit.Set(effect, "hitEffect", Child(prefab.transform, "Hit"));
            SceneKit.Set(effect, "swooshEffect", Child(prefab.transform, "Swoosh"));
            SceneKit.Set(effect, "swooshSprite", Child(prefab.transform, "SwooshSprite").AddComponent<SpriteRenderer>());
            // The swoosh's default length is set to 1.
            SceneKit.Set(effect, "swooshDefaultLength", 1f);
            return prefab;
        }

        private static SegmentedEnergyBarPresenter EnergyBar(Transform parent, string name)
        {
            var bar = Child(parent, name).AddComponent<SegmentedEnergyBarPresenter>();
            // Each energy bar gets ten segments, and each segment has a fill Image, a "Full"
            // object and its own Animator.
            var segments = new EnergyBarSegment[10];
            for (int i = 0; i < segments.Length; i++)
            {
                segments[i] = Child(bar.transform, "Segment" + i).AddComponent<EnergyBarSegment>();
                SceneKit.Set(segments[i], "fill", Child(segments[i].transform, "Fill").AddComponent<Image>());
                SceneKit.Set(segments[i], "fullLook", Child(segments[i].transform, "Full"));
                SceneKit.Set(segments[i], "animator", segments[i].gameObject.AddComponent<Animator>());
            }
            SceneKit.Set(bar, "text", Text(bar.transform, "Energy"));
            SceneKit.Set(bar, "segments", segments);
            return bar;
        }

        private static HealthBarPresenter HealthBar(Transform parent, string name)
        {
            var bar = Child(parent, name).AddComponent<HealthBarPresenter>();
            SceneKit.Set(bar, "text", Text(bar.transform, "Health"));
            SceneKit.Set(bar, "barFill", Child(bar.transform, "Fill").transform);
            SceneKit.Set(bar, "barDrain", Child(bar.transform, "Drain").transform);
            SceneKit.Set(bar, "barHeal", Child(bar.transform, "Heal").transform);
            // This damage curve rises linearly from 0 at time 0 to 1 at time 1.
            SceneKit.Set(bar, "takeDamageCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            // Three damage-taken presenters per bar, each with a text and a legacy Animation
            // component.
            var damageTaken = new Assets.Scripts.TCG.Battle.DamageTakenPresenter[3];
            for (int i = 0; i < damageTaken.Length; i++)
            {
                damageTaken[i] = Child(bar.transform, "DamageTaken" + i).AddComponent<Assets.Scripts.TCG.Battle.DamageTakenPresenter>();
                SceneKit.Set(damageTaken[i], "damageText", Text(damageTaken[i].transform, "Text"));
                SceneKit.Set(damageTaken[i], "damageTakenAnimation", damageTaken[i].gameObject.AddComponent<UnityEngine.Animation>());
            }
            SceneKit.Set(bar, "damageTakenPresenters", damageTaken);
            SceneKit.Set(bar, "reviveParticles", Child(bar.transform, "Revive").AddComponent<ParticleSystem>());
            SceneKit.Set(bar, "heartBeatAnimation", Child(bar.transform, "Heart").AddComponent<Animator>());
            return bar;
        }

        private static HealthVignet Vignet(Transform parent)
        {
            var vignet = Child(parent, "Vignet").AddComponent<HealthVignet>();
            var fader = Child(vignet.transform, "Fader");
            // The CanvasGroup goes on the fader object before the CanvasGroupFader and RawImage
            // that share it.
            fader.AddComponent<CanvasGroup>();
            SceneKit.Set(vignet, "fadeAnimation", fader.AddComponent<CanvasGroupFader>());
            SceneKit.Set(vignet, "vignetImage", fader.AddComponent<RawImage>());
            return vignet;
        }

        private static EndOfBattlePresenter RegularEndOfBattle(Transform parent, BattleControllerCheckpoint controller)
        {
            var endOfBattle = Child(parent, "EndOfBattle").AddComponent<RegularEndOfBattlePresenter>();
            var victory = Child(endOfBattle.transform, "Victory");
            // The victory screen starts hidden, and so does the defeat screen below. Both are
            // children of the presenter, and the pack image, free-slot indicator and goody text
            // sit under victory.
            victory.SetActive(false);
            SceneKit.Set(endOfBattle, "victoryScreen", victory);
            SceneKit.Set(endOfBattle, "rewardPackImage", Child(victory.transform, "Pack").AddComponent<Image>());
            SceneKit.Set(endOfBattle, "cardPackImages", ScriptableObject.CreateInstance<CardPackImages>());
            SceneKit.Set(endOfBattle, "noFreeSlotIndicator", Child(victory.transform, "NoFreeSlot"));
            SceneKit.Set(endOfBattle, "goodyCoinsText", Text(victory.transform, "Goody"));
            SceneKit.Set(endOfBattle, "trophiesText", Text(endOfBattle.transform, "Trophies"));
            var defeat = Child(endOfBattle.transform, "Defeat");
            defeat.SetActive(false);
            var defeatScreen = defeat.AddComponent<DefeatScreenPresenter>();
            SceneKit.Set(defeatScreen, "animator", defeat.AddComponent<Animator>());
            // The defeat screen receives the controller as passed in, which is null when the
            // battle controller is not a BattleControllerCheckpoint.
            SceneKit.Set(defeatScreen, "battleControllerCheckpoint", controller);
            SceneKit.Set(endOfBattle, "defeatScreen", defeatScreen);
            return endOfBattle;
        }
    }
}
