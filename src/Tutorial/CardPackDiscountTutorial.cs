/*
 * Runs the card pack discount split test on tutorial start. It reads the player's group from
 * ABTestProperties, records it in the split-test stats and turns the group into a Step. Groups A
 * and B turn on timed or one-time discounts, show an explanatory text, badge the store and end on
 * the next click. Group C ends at once.
 */
using IXBERO.Localization;
using IXBERO.UI;
using TCG.Controller;
using TCG.Properties;
using TCG.Tutorial;
using TCG.UI;
using UnityEngine;

namespace TCG.Tutorial
{
    /// <summary>
    /// It is a variation from the regular card packs discount, run as an AB test.
    /// </summary>
    public class CardPackDiscountTutorial : TutorialBase
    {
        /// <summary>
        /// Defines the steps of the tutorial.
        /// </summary>
        private enum Step
        {
            A,
            B,
            C

        }

        public CardPackDiscountTutorial(TutorialController controller)
            : base(controller)
        {
        }

        public override void OnTutorialStarted()
        {
            base.OnTutorialStarted();

            var props = new ABTestProperties();

            // The choice is recorded before branching, so group C and any unrecognised value are
            // also written to the split-test stats.
            RootController.Instance.GameStats.SplitTestStats.SetChoice("cardPackDiscountGroup", props.CardPackDiscountGroup);

            switch (props.CardPackDiscountGroup)
            {
                case "A":
                    GoToStep(Step.A);
                    break;
                case "B":
                    GoToStep(Step.B);
                    break;
                case "C":
                    GoToStep(Step.C);
                    break;
                // An unrecognised group only logs an error. No step runs, and EndTutorial is not
                // called from this method.
                default:
                    Debug.LogErrorFormat("Encountered an unknown card pack discount AB test group: {0}", props.CardPackDiscountGroup);
                    break;
            }
        }

        private void GoToStep(Step step)
        {
            switch (step)
            {
                case Step.A:
                    {
                        var props = new ABTestProperties();

                        // One TimedCardPackDiscountDuration value feeds both the localized text
                        // and EnableTimedDiscounts, so the shown duration and the enabled duration
                        // are the same number.
                        ShowCenterText(Localization.Format(Localization.Key("tutorial_cardpack_discount_timed"), Localization.Integer(props.TimedCardPackDiscountDuration)));
                        RootController.Instance.CardPackDiscountController.EnableTimedDiscounts(props.TimedCardPackDiscountDuration);
                        ShowStoreBadge();
                        RunOnClick(() =>
                        {
                            // Any screen click ends the tutorial and marks it as finished, after
                            // the discount has already been enabled.
                            EndTutorial(markAsFinished: true, animateOut: true);
                        });
                    }
                    break;

                case Step.B:
                    {
                        ShowCenterText(Localization.Key("tutorial_cardpack_discount_one_time"));
                        RootController.Instance.CardPackDiscountController.EnableOneTimeDiscounts();
                        ShowStoreBadge();
                        RunOnClick(() =>
                        {
                            EndTutorial(markAsFinished: true, animateOut: true);
                        });
                    }
                    break;
                case Step.C:
                    {
                        // This tutorial should only be run on login, so if we're in group C then on logout
                        // the player is guaranteed to be in the same group, so make sure that base game experience
                        // in this AB test group is flawless, just as if this tutorial did not appear at all
                        EndTutorial(markAsFinished: true, animateOut: true);
                    }
                    break;
            }
        }

        /// <summary>
        /// The badge-shown state is always recorded on Controller. The badge and pointer are drawn
        /// only while the tab bar exists and IsFullyShown is true, which stays false while the bar
        /// is hidden or still sliding in.
        /// </summary>
        private void ShowStoreBadge()
        {
            Controller.SetStoreBadgeShown();

            if (UIBehaviourSingleton<TabBarController>.IsAvailable && UIBehaviourSingleton<TabBarController>.Instance.IsFullyShown)
            {
                Presenter.ShowBadge("storeButtonBadge", true);
                PointAt("storeButtonPointer");
            }
        }
    }
}
