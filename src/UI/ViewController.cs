/*
 * Base of every screen the NavigationController switches between. A view has a type, may be a
 * pager tab (laid out side by side with the other tabs), and a status that the navigation sets;
 * each change of status calls the matching OnShowing/OnShown/OnHiding/OnHidden hook and event.
 * ShowOpenTransition plays the optional open transition and calls back when it ends, also when it
 * is fast-forwarded; without a transition it calls back at once.
 */
using System;
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;
using TCG.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TCG.UI
{
    public abstract class ViewController : UIBehaviour
    {
        public enum ViewType
        {
            Campaign,
            CardCollection,
            CardCompare,
            CardInfo,
            CardUpgrade,
            CardPack,
            Shop,
            Tournament,
            EnduranceTiers,
            EnduranceCardCollection
        }

        public event Action<ViewController> OnShowingEvent;
        public event Action<ViewController> OnShownEvent;
        public event Action<ViewController> OnHidingEvent;
        public event Action<ViewController> OnHiddenEvent;

        [SerializeField]
        private bool isPagerTab;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private UIAnimation openTransition;

        private ViewStatus _viewStatus = ViewStatus.None;

        private Action<UIAnimation> _onOpenTransitionDone;

        public abstract ViewType Type { get; }

        public bool IsPagerTab
        {
            get { return isPagerTab; }
        }

        public CanvasGroup CanvasGroup
        {
            get { return canvasGroup; }
        }

        public ViewStatus ViewStatus
        {
            get { return _viewStatus; }
        }

        public bool IsShowingOpenAnimation
        {
            get { return _onOpenTransitionDone != null; }
        }

        /// <summary>
        /// Called once by the NavigationController before any view is shown.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public void SetViewStatus(ViewStatus status)
        {
            if (status == _viewStatus)
            {
                return;
            }

            _viewStatus = status;
            switch (status)
            {
                case ViewStatus.Showing:
                    OnShowing();
                    OnShowingEvent.Fire(this);
                    break;
                case ViewStatus.Shown:
                    OnShown();
                    OnShownEvent.Fire(this);
                    break;
                case ViewStatus.Hiding:
                    OnHiding();
                    OnHidingEvent.Fire(this);
                    break;
                case ViewStatus.Hidden:
                    OnHidden();
                    OnHiddenEvent.Fire(this);
                    break;
            }
        }

        public void ShowOpenTransition(Action<UIAnimation> onDone)
        {
            if (openTransition == null)
            {
                onDone.Fire(null);
                return;
            }

            FastForwardTransitionsToEnd();

            _onOpenTransitionDone = onDone;
            openTransition.AnimationCompletedEvent += OnOpenTransitionCompleted;
            openTransition.enabled = true;
            openTransition.ResetToBegin();
        }

        public void FastForwardTransitionsToEnd()
        {
            if (openTransition != null && IsShowingOpenAnimation)
            {
                openTransition.FastForwardToEnd();
            }
        }

        protected virtual void OnShowing()
        {
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHiding()
        {
        }

        protected virtual void OnHidden()
        {
        }

        private void OnOpenTransitionCompleted(UIAnimation animation)
        {
            openTransition.AnimationCompletedEvent -= OnOpenTransitionCompleted;
            Action<UIAnimation> onDone = _onOpenTransitionDone;
            _onOpenTransitionDone = null;
            onDone.Fire(animation);
        }
    }
}
