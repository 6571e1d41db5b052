/*
 * Runs the campaign screen: taps become scene loads, pack claims, the settings alert or a rewarded
 * video, and the endurance button is kept in step with the endurance controller. Card pack,
 * endurance and video state all come from RootController.Instance through the private properties,
 * which read it again on every access. Awake and OnShown choose which endurance root is visible
 * and set its texts, and a culture change rewrites those texts. While the view is enabled, a
 * repeating routine checks video availability, and OnDisable stops it.
 */
using IXBERO.AlertSystem;
using Invoker;
using IXBERO.Localization;
using IXBERO.UI;
using System.Collections;
using TCG.Ads;
using TCG.SceneLoading;
using TMPro;
using UnityEngine;

namespace TCG.UI
{
    public class CampaignViewController : ViewController
    {
        [SerializeField]
        private CardPackController cardPackController = null;

        [SerializeField]
        private TextMeshProUGUI campaignGameModeText = null;

        [SerializeField]
        private GameObject enduranceUnlockedRoot = null;

        [SerializeField]
        private TextMeshProUGUI enduranceUnlockedGameModeText = null;


        [SerializeField]
        private GameObject enduranceLockedRoot = null;

        [SerializeField]
        private TextMeshProUGUI enduranceLockedGameModeText = null;

        [SerializeField]
        private TextMeshProUGUI enduranceLockedText = null;

        [SerializeField]
        private VideoButtonPresenter videoButton = null;

        /// <summary>
        /// Holds the running repeat routine so OnDisable can stop exactly that one. Null means no
        /// routine is running, and OnEnable checks this so it never starts a second one.
        /// </summary>
        private IEnumerator _updatePerSecondRoutine = null;

        public override ViewType Type
        {
            get
            {
                return ViewType.Campaign;
            }
        }

        public CardPackController CardPackController { get { return cardPackController; } }

        private TCG.CardPacks.CardPackRootController CardPackRootController
        {
            get
            {
                return Controller.RootController.Instance.CardPackController;
            }
        }

        private Controller.EnduranceController EnduranceController
        {
            get
            {
                return Controller.RootController.Instance.EnduranceController;
            }
        }

        private VideoAdController VideoAdController
        {
            get
            {
                return Controller.RootController.Instance.VideoAdController;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            SetEnduranceButtons();
            // The event is reached through the type, so it outlives this view, and OnDestroy
            // removes the handler to keep culture changes from reaching a destroyed view. The
            // optional culture parameter lets SetEnduranceText act both as this handler and as a
            // direct call.
            Localization.CurrentCultureChangedEvent += SetEnduranceText;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Localization.CurrentCultureChangedEvent -= SetEnduranceText;
        }

        protected override void OnShown()
        {
            base.OnShown();

            // Shows the unlock alert only once: the flag is set before the alert, so later
            // showings skip this branch.
            if (EnduranceController.IsUnlocked && !EnduranceController.UnlockedSeenByPlayer)
            {
                EnduranceController.UnlockedSeenByPlayer = true;
                AlertController.Instance.Show<EnduranceUnlockedAlert>();
            }

            // Reads the unlock state again on every showing, because it can change after Awake.
            SetEnduranceButtons();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (_updatePerSecondRoutine == null)
            {
                StartCoroutine(_updatePerSecondRoutine = ActionRoutine.InvokeActionRepeating(UpdatePerSecond, 0, 1f));
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (_updatePerSecondRoutine != null)
            {
                StopCoroutine(_updatePerSecondRoutine);
                _updatePerSecondRoutine = null;
            }
        }

        public void OnBattleClicked()
        {
            // When every pack slot is full, the player first gets a yes/no warning. The WorldMap
            // load is passed to that warning as its callback instead of running directly.
            if (CardPackRootController.AllSlotsFull)
            {
                AlertController.Instance.Show<GenericAlert>(delegate (GenericAlert x)
                {
                    x.LookLikeYesNoAlert(Localization.Key("cardpack_slots_full"), delegate
                    {
                        RegularLoader.LoadScene("WorldMap");
                    });
                });
            }
            else
            {
                RegularLoader.LoadScene("WorldMap");
            }

        }

        public void OnEnduranceClicked()
        {
            RegularLoader.LoadScene("EnduranceMode");
        }

        public void OnClaimFreeVictoryPack()
        {
            CardPackRootController.ClaimFreeVictoryPack();
        }

        public void OnClaimFreeTimedPack()
        {
            CardPackRootController.ClaimFreeTimedPack();
        }

        public void OnSettingsButtonClicked()
        {
            AlertController.Instance.Show<SettingsAlert>();
        }

        public void OnVideoButtonClick()
        {
            VideoAdController.PlayVideo(OnVideoWatched);
        }

        private void UpdatePerSecond()
        {
            CheckVideoAvailable();
        }

        private void CheckVideoAvailable()
        {
            // UpdatePerSecond calls this repeatedly, so the button follows changes to the ad
            // controller's CanPlayVideo.
            videoButton.SetActive(VideoAdController.CanPlayVideo);
        }

        private void OnVideoWatched(bool complete)
        {
            // Only a fully watched video grants the reward, a Bronze pack opened at once and
            // tagged VideoCardPack as its source.
            if (complete)
            {
                CardPackRootController.OpenPackImmediately(TCG.CardPacks.CardPackType.Bronze, Model.CardFoundSource.VideoCardPack);
            }
        }

        private void SetEnduranceButtons()
        {
            bool unlocked = EnduranceController.IsUnlocked;

            enduranceUnlockedRoot.SetActive(unlocked);
            enduranceLockedRoot.SetActive(!unlocked);

            // The texts are refreshed here too, because the locked text depends on controller
            // state and not only on the culture.
            SetEnduranceText();
        }

        private void SetEnduranceText(Localization.Culture culture = null)
        {
            TextLocalizer.SetOriginalText(campaignGameModeText, Localization.ToUpper(Localization.Key("single_player_campaign_noun")));
            TextLocalizer.SetOriginalText(enduranceLockedGameModeText, Localization.ToUpper(Localization.Key("endurance_mode")));
            TextLocalizer.SetOriginalText(enduranceUnlockedGameModeText, Localization.ToUpper(Localization.Key("endurance_mode")));
            // If the feature is enabled, the locked root shows the unlock level, for example
            // UnlockLevel 5 filled into unlocked_at_level. Otherwise it shows the text of the
            // QUANOTRO_COMING key.
            Localization.RawString endranceLockedText = EnduranceController.IsFeatureEnabled ? Localization.Format(Localization.Key("unlocked_at_level"), Localization.Integer(EnduranceController.UnlockLevel)) : Localization.Key("QUANOTRO_COMING");
            TextLocalizer.SetOriginalText(enduranceLockedText, endranceLockedText);
        }
    }
}
