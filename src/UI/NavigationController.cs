/*
 * Keeps every registered view in one of the statuses None, Showing, Shown, Hiding or Hidden, and
 * turns their game objects on or off as the player moves between them. Views flagged as pager tabs
 * sit side by side, one screen width apart. A fractional pager position (a tab index, or -1 when
 * no tab is shown) sets their placement and status each time it changes, through the eased
 * ScrollToTarget coroutine or through AddToPagerPosition. Moving to or from a non-pager view skips
 * the pager and runs that view's open transition instead. Start must run before Show, because it
 * builds the tab list and initializes every view.
 */
using IXBERO.AlertSystem.Animation;
using IXBERO.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI
{
	public sealed class NavigationController : UIBehaviourSingleton<NavigationController>
	{
		public delegate void ViewHiddenEventHandler (ViewController view);
		public delegate void ViewHidingEventHandler (ViewController view);
		public delegate void ViewShowingEventHandler (ViewController view);
		public delegate void ViewShownEventHandler (ViewController view);
		public delegate void PagerPositionChangedEventHandler (float oldPosition, float newPosition);

		public event ViewShowingEventHandler ViewShowingEvent;
		void FireViewShowingEvent (ViewController view)
		{
			if (this.ViewShowingEvent != null)
				this.ViewShowingEvent (view);
		}

		public event ViewShownEventHandler ViewShownEvent;
		void FireViewShownEvent (ViewController view)
		{
			if (this.ViewShownEvent != null)
				this.ViewShownEvent (view);
		}

		public event ViewHidingEventHandler ViewHidingEvent;
		void FireViewHidingEvent (ViewController view)
		{
			if (this.ViewHidingEvent != null)
				this.ViewHidingEvent (view);
		}

		public event ViewHiddenEventHandler ViewHiddenEvent;
		void FireViewHiddenEvent (ViewController view)
		{
			if (this.ViewHiddenEvent != null)
				this.ViewHiddenEvent (view);
		}

		public event PagerPositionChangedEventHandler PagerPositionChangedEvent;
		void FirePagerPositionChangedEvent (float oldPosition)
		{
			if (this.PagerPositionChangedEvent != null)
				this.PagerPositionChangedEvent (oldPosition, this._pagerPosition);
		}

		[SerializeField]
		Image background;

		[SerializeField]
		CanvasGroup canvasGroup;

		[SerializeField]
		List<ViewController> viewControllers;

		/// <summary>
		/// How many tabs on each side of the pager position stay active. With 1 and a position of
		/// 2.5, tabs 1 through 4 stay active: floor 2 minus 1, up to ceiling 3 plus 1.
		/// </summary>
		[SerializeField]
		int offscreenPageLimit = 1;

		[SerializeField]
		AnimationCurve pagerAnimationCurve = UIAnimation.EaseInOutCurve ();

		/// <summary>
		/// Maps the share of the whole pager that a scroll covers (0 to 1) to a speed in tabs per
		/// second. The default is a flat 4, so a scroll across 2 tabs lasts 0.5 s.
		/// </summary>
		[SerializeField]
		AnimationCurve pagerAnimationSpeedCurve = AnimationCurve.Linear (0.0f, 4.0f, 1.0f, 4.0f);
		List<ViewController> _pagerTabViews;
		ViewController _targetView;
		int _targetIndex;
		/// <summary>
		/// Fractional tab index the pager is showing. A value of -1 means no pager tab is on
		/// screen, and MostVisibleView then reports null.
		/// </summary>
		float _pagerPosition = -1.0f;
		IEnumerator _scrollRoutine;
		/// <summary>
		/// For each view, whether the completion handler of its running open transition must skip
		/// marking it Shown. The entry is added when the transition starts and removed by that
		/// handler.
		/// </summary>
		readonly Dictionary<ViewController, bool> _cancelledOpenTransitions = new Dictionary<ViewController, bool> ();

		/// <summary>
		/// The last pager tab requested through Show. It is static, so it outlives any one instance
		/// of this controller.
		/// </summary>
		public static ViewController.ViewType LastPagerTab { get; private set; }

		/// <summary>
		/// Rounds the pager position to the nearest tab, so at 1.6 it returns tab 2.
		/// </summary>
		public ViewController MostVisibleView {
			get {
				return this._pagerPosition >= 0.0f
					? this._pagerTabViews [Mathf.Clamp (Mathf.RoundToInt (this._pagerPosition), 0, this._pagerTabViews.Count - 1)]
					: null;
			}
		}

		public ViewController TargetView { get { return this._targetView; } }
		public ViewController CurrentView { get; private set; }

		public List<ViewController> PagerTabViews { get { return this._pagerTabViews; } }

		protected override void Start ()
		{
			base.Start ();

			// Tabs keep the order they have in viewControllers, and that order is their
			// left-to-right layout.
			this._pagerTabViews = new List<ViewController> ();
			foreach (var viewController in this.viewControllers) {
				if (viewController.IsPagerTab)
					this._pagerTabViews.Add (viewController);
			}

			this._cancelledOpenTransitions.Clear ();
			for (int i = 0; i < this.viewControllers.Count; ++i)
				this.viewControllers [i].Initialize ();
		}

		/// <summary>
		/// A move between two tabs scrolls the pager. Any other move cancels a running scroll and
		/// plays the view's open transition. Then either the pager jumps to the tab, or the pager
		/// state is reset to show no tab.
		/// </summary>
		public ViewController Show (ViewController.ViewType viewType)
		{
			var toView = this.GetView (viewType);

			var wasPagerTab = this.IsPagerTab (this.CurrentView);
			var isPagerTab = this.IsPagerTab (toView);
			if (isPagerTab)
				LastPagerTab = viewType;
			
			if (wasPagerTab && isPagerTab) {
				// No good way to animate from pager tabs to/from non-pager tabs.
				this.AnimateToPagerTab (toView);
			} else {
				this.CancelScrollRoutine ();

				this.CloseOthersAndShow (toView, isPagerTab);

				if (isPagerTab)
					this.ActivatePagerTab (toView);
				else {
					this._targetView = null;
					this._targetIndex = -1;
					this._pagerPosition = -1.0f;
				}
			}

			return toView;
		}

		public void Close (ViewController.ViewType viewType)
		{
			this.CloseView (this.GetView (viewType));
		}
		
		/// <summary>
		/// Returns the first registered view that can be cast to T, so a subclass instance also
		/// matches its base type. Returns null when no view matches.
		/// </summary>
		public T GetViewOfType<T> () where T : ViewController
		{
			for (int i = 0; i < this.viewControllers.Count; i++) {
				var viewController = this.viewControllers [i] as T;
				if (viewController != null) {
					return viewController;
				}
			}
			return null;
		}

		public void AddToPagerPosition(float amount)
		{
			this.MovePagerPosition(amount);
		}

		public bool HasStatus<T>(ViewStatus status) where T : ViewController
		{
			var viewController = this.GetViewOfType<T>();
			return ((viewController != null) && (viewController.ViewStatus == status));
		}

		/// <summary>
		/// Only toggles raycast blocking on the canvas group. When false, the views stay visible
		/// but ignore touches.
		/// </summary>
		public void SetInteractable(bool active)
		{
			this.canvasGroup.blocksRaycasts = active;
		}

		/// <summary>
		/// Closes all views except the one specified. The specified view is opened
		/// and set to Shown status.
		/// </summary>
		/// <param name="view">The view that will be open and stable on screen.</param>
		/// <param name="toPagerTab">True if the given view is a pager, false otherwise.</param>
		void CloseOthersAndShow (ViewController view, bool toPagerTab)
		{
			// Each other view is set to Hiding. Its running open transition is flagged as
			// cancelled and fast-forwarded before the new view starts.
			this.StartHidingOtherViews (view);

			// It's already shown, this must be an activation during AnimateToPage
			if (view.ViewStatus == ViewStatus.Shown) {
				this.FinishHidingOtherViews (view);
				return;
			}
			
			if (toPagerTab)
			{
				this.background.gameObject.SetActive(true);
			}
			
			this.OpenView (view);
			view.SetViewStatus (ViewStatus.Showing);
			this.FireViewShowingEvent (view);

			// The flag is reset before the transition starts. If a later Show calls
			// StartHidingOtherViews, the flag becomes true, and this handler then leaves statuses
			// alone because another view has taken over.
			this._cancelledOpenTransitions [view] = false;
			view.ShowOpenTransition (anim => {
				var transitionCancelled = false;
				if (this._cancelledOpenTransitions.ContainsKey (view)) {
					transitionCancelled = this._cancelledOpenTransitions [view];
					this._cancelledOpenTransitions.Remove (view);
				}

				if (!transitionCancelled) {
					this.FinishHidingOtherViews (view);
					view.SetViewStatus (ViewStatus.Shown);
					this.FireViewShownEvent (view);
				}
				
				// The background turns off after the transition ends for non-tab targets, even
				// when the transition was cancelled.
				if (!toPagerTab) {
					this.background.gameObject.SetActive (false);
				}

			});
		}

		/// <summary>
		/// Jumps the pager to the tab without animation. The position becomes the tab's index, and
		/// the tabs within offscreenPageLimit are activated and laid out one width apart. For
		/// example, with target 2 and width 1080, tab 1 sits at -1080 and tab 3 at 1080.
		/// </summary>
		void ActivatePagerTab (ViewController view)
		{
			this._targetView = view;
			this._targetIndex = this._pagerTabViews.IndexOf (view);
			this._pagerPosition = this._targetIndex;

			var screenWidth = GetComponent<RectTransform> ().rect.width;
			var minValidIndex = Mathf.Max (0, this._targetIndex - this.offscreenPageLimit);
			var maxValidIndex = Mathf.Min (this._pagerTabViews.Count - 1, this._targetIndex + this.offscreenPageLimit);

			// Ensure visible.
			for (var i = minValidIndex; i <= maxValidIndex; i++) {
				var tab = this._pagerTabViews [i];
				this.SetViewActive (tab, true);
				tab.GetComponent<RectTransform> ().localPosition = new Vector3 ((i - this._targetIndex) * screenWidth, 0.0f, 0.0f);
			}
			
			// Reports -1 as the old position, meaning the pager showed no tab before.
			this.FirePagerPositionChangedEvent (-1.0f);
		}
		
		void StartHidingOtherViews (ViewController view)
		{
			foreach (var otherView in this.viewControllers) {
				if (otherView == view)
					continue;
				if (otherView.ViewStatus != ViewStatus.Hiding && otherView.ViewStatus != ViewStatus.None) {
					otherView.SetViewStatus (ViewStatus.Hiding);
					this.FireViewHidingEvent (otherView);
				}

				this.StopOpenTransition (otherView);
			}
		}

		/// <summary>
		/// Only views still in Hiding move to Hidden, so views that are already Hidden or None fire
		/// no event. When the shown view is a tab, other tabs near the pager position stay active.
		/// </summary>
		void FinishHidingOtherViews (ViewController view)
		{
			var isPagerTab = this.IsPagerTab (view);

			// Change hiding to hidden status.
			for (int i = 0, l = this.viewControllers.Count; i < l; i++) {
				var otherView = this.viewControllers [i];

				if (otherView == view)
					continue;
				if (otherView.ViewStatus == ViewStatus.Hiding) {
					otherView.SetViewStatus (ViewStatus.Hidden);
					this.FireViewHiddenEvent (otherView);
				}
			}

			// Deactivate hidden views.
			for (int i = 0, l = this.viewControllers.Count; i < l; i++) {
				var otherView = this.viewControllers [i];
				if (otherView == view)
					continue;

				// Don't deactivate hidden since we need to animate if the user goes back.
				if (!isPagerTab || !this.KeepActive (otherView))
					this.SetViewActive (otherView, false);
			}
		}

		bool IsPagerTab (ViewController view)
		{
			return this._pagerTabViews.Contains (view);
		}

		void AnimateToPagerTab (ViewController toView)
		{
			// A repeated request for the tab already targeted returns here. The running scroll is
			// not restarted, and a tab placed by ActivatePagerTab is not scrolled to again.
			if (this._targetView == toView)
				return;

			this.CancelScrollRoutine ();
			this._targetView = toView;
			this._targetIndex = this._pagerTabViews.IndexOf (this._targetView);
			StartCoroutine (this._scrollRoutine = this.ScrollToTarget ());
		}

		/// <summary>
		/// Eases the pager from its position to the target index, with a duration taken from the
		/// speed curve. From 0 to 3 in a pager of 4 tabs, the curve is sampled at 3/3 = 1, which
		/// gives the default speed of 4 and a duration of 0.75 s. Each frame recomputes the
		/// position from elapsed time, so the frame rate changes the number of steps but not the
		/// length. The last step sets the exact target, which lets the target resolve to Shown.
		/// </summary>
		IEnumerator ScrollToTarget ()
		{
			// Open transitions still running on tabs must not mark them Shown once the scroll
			// takes over their statuses.
			this.CancelTabViewOpenTransitionCompletionHandlers();

			var startPosition = this._pagerPosition;
			var endPosition = (float) this._targetIndex;
			var deltaPosition = endPosition - startPosition;
			var speed = this.pagerAnimationSpeedCurve.Evaluate (Mathf.Abs (deltaPosition) / (this._pagerTabViews.Count - 1));
			var duration = Mathf.Abs (deltaPosition) / speed;
			var now = Time.time;
			var startTime = now;
			var endTime = startTime + duration;
			var oldPosition = startPosition;

			while (now < endTime) {
				var progress = (now - startTime) / duration;
				this._pagerPosition = startPosition + this.pagerAnimationCurve.Evaluate (progress) * deltaPosition;
				// The clamp keeps an easing curve that overshoots its ends from pushing the
				// position past the first or last tab.
				this._pagerPosition = Mathf.Clamp (this._pagerPosition, 0f, this._pagerTabViews.Count - 1);
				this.OnPagerPositionChanged (oldPosition);
				
				yield return null;
				now = Time.time;
				
				// oldPosition trails by one frame, so each OnPagerPositionChanged call sees the
				// span crossed since the previous call.
				oldPosition = this._pagerPosition;
			}

			this._pagerPosition = endPosition;
			this.OnPagerPositionChanged (oldPosition);

			this._scrollRoutine = null;
		}

		/// <summary>
		/// A manual move stops any scroll and clears the target. Until Show sets a target again, no
		/// tab can resolve to Shown and CurrentView does not change here.
		/// </summary>
		void MovePagerPosition (float amount)
		{
			this.CancelScrollRoutine ();
			
			var oldPosition = this._pagerPosition;
			this._pagerPosition += amount;
			this._pagerPosition = Mathf.Clamp(this._pagerPosition, 0, this._pagerTabViews.Count-1);
			this.OnPagerPositionChanged(oldPosition);
		}

		/// <summary>
		/// Works in two passes. First, every new status is resolved while each tab still holds its
		/// old one, since ResolveViewStatus reads it. Then each tab is activated and placed, given
		/// the intermediate status it needs, set to its new status with events, and deactivated if
		/// it is out of range.
		/// </summary>
		void OnPagerPositionChanged (float oldPosition)
		{
			var position = this._pagerPosition;
			var screenWidth = GetComponent<RectTransform> ().rect.width;
			var statuses = new ViewStatus[this._pagerTabViews.Count];

			// Set statuses from oldPosition to position... don't trigger any events or activate.
			for (int i = 0, l = this._pagerTabViews.Count; i < l; i++) {
				statuses [i] = this.ResolveViewStatus (this._pagerTabViews [i], i, oldPosition, position);
			}

			// Activate tabs. Shuffle active tabs around the screen.
			for (int i = 0, l = this._pagerTabViews.Count; i < l; i++) {
				var tab = this._pagerTabViews [i];
				var oldStatus = tab.ViewStatus;
				var newStatus = statuses [i];
				var keepActive = this.KeepActive (i);

				if (keepActive)
					this.SetViewActive (tab, true);

				// Scroll stuff around.
				if (keepActive)
					tab.GetComponent<RectTransform> ().localPosition = new Vector3 ((i - position) * screenWidth, 0.0f, 0.0f);

				// Fire events for hiding/showing beforehand.
				if (oldStatus != newStatus) {
					// A tab that jumps straight to Hidden or Shown first passes through Hiding or
					// Showing, so listeners always get the paired event.
					switch (newStatus) {
						case ViewStatus.Hidden:
							this.EnsureStatus (tab, ViewStatus.Hiding, this.FireViewHidingEvent);
							break;
						case ViewStatus.Shown:
							this.EnsureStatus (tab, ViewStatus.Showing, this.FireViewShowingEvent);
							break;
					}
				}

				// Set new status.
				tab.SetViewStatus (newStatus);

				// Fire new event&stuff according to new status.
				if (oldStatus != newStatus) {
					switch (newStatus) {
						case ViewStatus.Hidden:
							// Fast-forwarding keeps a hidden tab from being left in the middle of
							// a transition.
							tab.FastForwardTransitionsToEnd ();
							this.FireViewHiddenEvent (tab);
							break;
						case ViewStatus.Hiding:
							this.FireViewHidingEvent (tab);
							break;
						case ViewStatus.Showing:
							this.FireViewShowingEvent (tab);
							break;
						case ViewStatus.Shown:
							// Only a tab resolved as Shown becomes CurrentView, and that requires
							// the target to be reached exactly.
							this.CurrentView = tab;
							this.FireViewShownEvent (tab);
							break;
					}
				}

				// Deactivate tabs.
				if (!keepActive)
					this.SetViewActive (tab, false);
			}

			this.FirePagerPositionChangedEvent (oldPosition);
		}

		/// <summary>
		/// Sets the status and fires the event only when the view is not already in that status. A
		/// tab already Hiding or Showing therefore does not get the event twice.
		/// </summary>
		void EnsureStatus (ViewController view, ViewStatus requiredStatus, System.Action<ViewController> viewStatusEvent)
		{
			if (view.ViewStatus != requiredStatus) {
				view.SetViewStatus (requiredStatus);
				TCG.Utilities.EventTools.Fire (viewStatusEvent, view);
			}
		}

		/// <summary>
		/// Decides a tab's status from its distance to the new position. Shown applies only to the
		/// target tab at distance 0, and Hidden to any tab a full tab or more away. Otherwise a
		/// transitional status follows from the current one. For example, scrolling from 0 to 2,
		/// tab 1 at position 0.6 is 0.4 away, so if it was None it becomes Showing.
		/// </summary>
		ViewStatus ResolveViewStatus (ViewController view, int index, float oldPosition, float newPosition)
		{
			var offset = Mathf.Abs (newPosition - index);

			// Active tab.
			if (index == this._targetIndex && Mathf.Approximately (offset, 0.0f))
				return ViewStatus.Shown;

			// Hidden tabs.
			if (offset >= 1.0f - Mathf.Epsilon)
				return ViewStatus.Hidden;

			// It's this hasn't been opened yet.
			if (view.ViewStatus == ViewStatus.None)
				return ViewStatus.Showing;

			// It's already shown and we move on.
			if (view.ViewStatus == ViewStatus.Shown || (view.ViewStatus == ViewStatus.Showing && view.IsShowingOpenAnimation))
				return ViewStatus.Hiding;

			// A tab still Showing turns Hiding once a step crosses the rounded midpoint of the old
			// and new positions. From 1.4 to 1.8, the midpoint 1.6 rounds to 2, and 2 <= 1.8
			// fails, so the status stays. From 1.4 to 2.6, the midpoint is 2 and the tab turns
			// Hiding.
			var midPos = Mathf.RoundToInt ((oldPosition + newPosition) / 2);
			var min = Mathf.Min (oldPosition, newPosition);
			var max = Mathf.Max (oldPosition, newPosition);

			if (view.ViewStatus == ViewStatus.Showing && min < midPos && midPos <= max) {
				return ViewStatus.Hiding;
			}

			return view.ViewStatus;
		}

		void OpenView (ViewController view)
		{
			this.SetViewActive (view, true);
			this.CurrentView = view;
		}

		void CloseView (ViewController view)
		{
			this.SetViewActive (view, false);
		}

		void SetViewActive (ViewController view, bool active)
		{
			view.gameObject.SetActive (active);
		}

		/// <summary>
		/// Looks the view up by Type. When none is registered, it logs an error and returns null.
		/// </summary>
		ViewController GetView (ViewController.ViewType viewType)
		{
			var controller = this.viewControllers.Find (v => v.Type == viewType);
			if (controller == null)
				Debug.LogErrorFormat ("No view with name '{0}' was registered with the navigation controller.", viewType);

			return controller;
		}

		/// <summary>
		/// The target is cleared even when no scroll is running, so the next AnimateToPagerTab
		/// always starts a fresh scroll.
		/// </summary>
		void CancelScrollRoutine ()
		{
			if (this._scrollRoutine != null) {
				StopCoroutine (this._scrollRoutine);
				this._scrollRoutine = null;
			}

			this._targetView = null;
			this._targetIndex = -1;
		}

		bool KeepActive (ViewController view)
		{
			if (!this.IsPagerTab (view))
				return false;

			var tabIndex = this._pagerTabViews.IndexOf (view);

			return this.KeepActive (tabIndex);
		}

		/// <summary>
		/// Floor and ceiling both count, so the two tabs on either side of a fractional position
		/// are both treated as on screen.
		/// </summary>
		bool KeepActive (int tabIndex)
		{
			var minValidTab = Mathf.FloorToInt (this._pagerPosition) - this.offscreenPageLimit;
			var maxValidTab = Mathf.CeilToInt (this._pagerPosition) + this.offscreenPageLimit;

			return minValidTab <= tabIndex && tabIndex <= maxValidTab;
		}

		/// <summary>
		/// Marks a pending open transition as cancelled before fast-forwarding it. When its
		/// completion handler runs, it then skips marking the view Shown.
		/// </summary>
		void StopOpenTransition (ViewController view)
		{
			if (this._cancelledOpenTransitions.ContainsKey (view)) {
				this._cancelledOpenTransitions [view] = true;
			}

			view.FastForwardTransitionsToEnd ();
		}

		/// <summary>
		/// Unlike StopOpenTransition, this does not fast-forward. The tabs' transitions keep
		/// playing, but their handlers no longer change statuses.
		/// </summary>
		void CancelTabViewOpenTransitionCompletionHandlers ()
		{
			foreach (var tabView in _pagerTabViews) {
				if (this._cancelledOpenTransitions.ContainsKey (tabView))
					this._cancelledOpenTransitions [tabView] = true;
			}
		}
	}
}
