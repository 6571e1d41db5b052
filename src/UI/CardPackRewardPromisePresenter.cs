/*
 * Shows one card pack reward through the base card pack presenter. It also exposes the tweener and
 * move track that a league presenter uses to fly the pack to a target point and to wait for the
 * tween to finish. SetReward stores the reward and passes its pack type on to the base SetData.
 */
using TCG.CardPacks;
using TCG.Controller;
using TCG.Model;
using UnityEngine;
using UnityEngine.UI;
using IXBERO.AlertSystem.Animation;
using Tweening;
using UnityEngine.EventSystems;

namespace TCG.UI
{
    /// <summary>
    /// A class for representing the card pack rewards as promises. The rewards are not given until
    /// the specific event has happened.
    /// </summary>
    public class CardPackRewardPromisePresenter : CardPackPresenter
    {
        [SerializeField, Header("Animation")]
        private Tweener cardPackTweener;

        [SerializeField]
        private TransformToTargetTweenerTrack cardPackMoveTrack;

        [SerializeField]
        private CanvasGroup canvasGroup;
        
        /// <summary>
        /// The reward of the card pack
        /// </summary>
        public CardPackReward Reward { get; private set; }

        /// <summary>
        /// A tweener for performing the animations.
        /// </summary>
        public Tweener Tweener
        {
            get { return cardPackTweener; }
        }

        /// <summary>
        /// A track for moving the card pack to the correct location with a tween animation.
        /// </summary>
        public TransformToTargetTweenerTrack MoveTrack
        {
            // The league presenter sets this track's target to the card pack end position when it
            // creates the presenter.
            get { return cardPackMoveTrack; }
        }

        /// <summary>
        /// The reward must not be null, because its PackType is read immediately.
        /// </summary>
        public void SetReward(CardPackReward reward)
        {
            Reward = reward;
            SetData(Reward.PackType);
        }
    }
}
