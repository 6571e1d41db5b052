/*
 * An alert window that an AlertController initializes and hides, with child UI animations sorted
 * by key into a show set and a hide set. Showing and hiding move the status through Showing then
 * Shown, or Hiding then Hidden, play a sound on each moving state, and switch interactivity and
 * the GameObject's active state. Each then waits only for the longest animation before running the
 * callback and firing the Shown or Hidden event. A call made while already in, or moving to, the
 * requested state returns at once.
 */
namespace IXBERO.AlertSystem
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;
	using UnityEngine.EventSystems;

	using IXBERO.AlertSystem.Animation;

	/// <summary>
	/// The base class for all Alert classes. this class contains
	/// the basic requirements for all Alert classes.
	/// </summary>
	[DisallowMultipleComponent]
    public class Alert : UIBehaviour
	{
		#region Public events

		/// <summary>
		/// A Delegate for the Hidden Event.
		/// </summary>
		/// <param name="alert">The alert that has just been hidden.</param>
		public delegate void HiddenEventHandler(Alert alert);

		/// <summary>
		/// A Delegate for the Shown Event.
		/// </summary>
		/// <param name="alert">The alert that has just been shown.</param>
		public delegate void ShownEventHandler(Alert alert);

		/// <summary>
		/// An event that gets fired after the Hide animations is done playing.
		/// </summary>
		public event HiddenEventHandler HiddenEvent;

		/// <summary>
		/// Method to call the event
		/// </summary>
		public void FireHiddenEvent()
		{
			if (this.HiddenEvent != null)
			{
				this.HiddenEvent(this);
			}
		}

		/// <summary>
		/// An Event gets fired after the Show animations is done playing.
		/// </summary>
		public event ShownEventHandler ShownEvent;

		/// <summary>
		/// Function to call when the Show animations are done playing.
		/// </summary>
		public void FireShownEvent()
		{
			if (this.ShownEvent != null)
			{
				this.ShownEvent(this);
			}
		}

		#endregion

		#region Private fields

		[SerializeField]
		[Header("Alert")]
		private Canvas canvas;

		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private RectTransform windowRect;

		[SerializeField]
		private GameObject animationsObject;

		/// <summary>
		/// Set to Hidden in Initialize and gates repeated show and hide calls.
		/// </summary>
		private AlertStatus _status;

		private AlertController _alertController;

		private IList<UIAnimation> _showAnimations;
		
		private IList<UIAnimation> _hideAnimations;

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes this alert.
		/// <para>
		/// Should only be called by <see cref="AlertController"/>.
		/// </para>
		/// </summary>
		public void Initialize(AlertController alertController)
		{
			// Must run before showing or hiding: the controller, the camera and the animation
			// lists stay unset until then.
			this._alertController = alertController;

			this.canvas.worldCamera = this._alertController.AlertCamera;

			this._status = AlertStatus.Hidden;

			List<UIAnimation> showAnimations = new List<UIAnimation>();
			List<UIAnimation> hideAnimations = new List<UIAnimation>();

			UIAnimation[] animations = UIAnimation.GetAllAnimations(this.animationsObject, "Alert.*");
			foreach (UIAnimation animation in animations) {
				// Drops the six-character 'Alert.' prefix and cuts at the next dot, so
				// 'Alert.Show.Fade' yields 'Show' and 'Alert.Hide' yields 'Hide'; any other key is
				// logged and ignored.
				string subKey = animation.Key.Substring(6);
				int startOfSuffix = subKey.IndexOf('.');
				if (startOfSuffix >= 0) {
					subKey = subKey.Substring(0, startOfSuffix);
				}

				if (subKey.Equals("Show")) {
					showAnimations.Add(animation);
				} else if (subKey.Equals("Hide")) {
					hideAnimations.Add(animation);
				} else {
					Debug.LogWarning("Unknown alert animation key: " + animation.Key + " (expected either Alert.Show, Alert.Hide or Alert.ShowHide)");
				}
			}
			// Read-only wrappers keep callers of ShowAnimations and HideAnimations from changing
			// the lists.
			this._showAnimations = showAnimations.AsReadOnly();
			this._hideAnimations = hideAnimations.AsReadOnly();
		}

		public Canvas Canvas
		{
			get
			{
				return this.canvas;
			}
		}

		public CanvasGroup CanvasGroup
		{
			get
			{
				return this.canvasGroup;
			}
		}

		public AlertStatus Status
		{
			get
			{
				return this._status;
			}
		}

		public IList<UIAnimation> ShowAnimations
		{
			get
			{
				return this._showAnimations;
			}
		}

		public IList<UIAnimation> HideAnimations
		{
			get
			{
				return this._hideAnimations;
			}
		}

		/// <summary>
		/// Always true here and the setter ignores its value; subclasses may override both.
		/// </summary>
		public virtual bool Cancellable {
			get {
				return true;
			}
			set
			{
			}
		}

		public void UpdateStatus(AlertStatus status)
		{
			this._status = status;

			// Sounds play only on the moving states, Showing and Hiding, not on Shown or Hidden.
			if (this._status == AlertStatus.Showing)
			{
				TCG.Audio.AudioPlayer.PlayIfAvailable(TCG.Audio.AudioPlayer.Clip.ScreenOpens, 0f);
			}
			else if (this._status == AlertStatus.Hiding)
			{
				TCG.Audio.AudioPlayer.PlayIfAvailable(TCG.Audio.AudioPlayer.Clip.ScreenCloses, 0f);
			}

		}

		public void Hide()
		{
			this._alertController.Hide(this);
		}

		public void AddOnHiddenEvent(HiddenEventHandler handler)
		{
			// The wrapper removes itself before calling the handler, so each handler runs for the
			// next hide only.
			HiddenEventHandler onHidden = null;
			onHidden = delegate(Alert alert)
			{
				this.HiddenEvent -= onHidden;
				handler(alert);
			};
			this.HiddenEvent += onHidden;
		}

		public void PerformShowAnimations(Action<Alert> onShowingCallback = null, Action<Alert> onShownCallback = null)
		{
			// Already showing or shown: the method returns without callbacks, so onShownCallback
			// does not run for a repeated call.
			if (this.Status == AlertStatus.Showing || this.Status == AlertStatus.Shown)
			{
				return;
			}
			this.UpdateStatus(AlertStatus.Showing);

			// The object is activated first so that its animation can run.
			this.gameObject.SetActive(true);

			if (this.canvasGroup != null)
			{
				this.canvasGroup.interactable = true;
			}

			if (onShowingCallback != null)
			{
				onShowingCallback(this);
			}

			// Only the animation with the greatest Duration is enabled, reset and awaited; on a
			// tie the earlier one wins because the comparison is strict.
			UIAnimation longestShowAnimation = null;
			foreach (UIAnimation animation in this.ShowAnimations) {
				if (longestShowAnimation == null || animation.Duration > longestShowAnimation.Duration) {
					longestShowAnimation = animation;
				}
			}

			if (longestShowAnimation != null) {
				longestShowAnimation.enabled = true;
				longestShowAnimation.ResetToBegin();

				UIAnimation.AnimationEventHandler onCompletionHandler = null;
				onCompletionHandler = delegate(UIAnimation x)
				{
					// The handler unsubscribes itself so a later replay of the same animation does
					// not report Shown again.
					x.AnimationCompletedEvent -= onCompletionHandler;
					this.UpdateStatus(AlertStatus.Shown);

					if (onShownCallback != null)
					{
						onShownCallback(this);
					}
					this.FireShownEvent();
				};
				longestShowAnimation.AnimationCompletedEvent += onCompletionHandler;
			} else {
				// With no show animations the alert becomes Shown at once, before this method
				// returns.
				this.UpdateStatus(AlertStatus.Shown);

				if (onShownCallback != null)
				{
					onShownCallback(this);
				}
				this.FireShownEvent();
			}
		}
		
		public void PerformHideAnimations(Action<Alert> onHiddenCallback = null)
		{
			if (this.Status == AlertStatus.Hiding || this.Status == AlertStatus.Hidden)
			{
				return;
			}
			this.UpdateStatus(AlertStatus.Hiding);

			// Input is blocked from the start of hiding, while the object stays active until the
			// animation completes.
			if (this.canvasGroup != null)
			{
				this.canvasGroup.interactable = false;
			}

			UIAnimation longestHideAnimation = null;
			foreach (UIAnimation animation in this.HideAnimations) {
				if (longestHideAnimation == null || animation.Duration > longestHideAnimation.Duration) {
					longestHideAnimation = animation;
				}
			}

			if (longestHideAnimation != null) {
				longestHideAnimation.enabled = true;
				longestHideAnimation.ResetToBegin();

				UIAnimation.AnimationEventHandler onCompletionHandler = null;
				onCompletionHandler = delegate(UIAnimation x)
				{
					x.AnimationCompletedEvent -= onCompletionHandler;
					this.UpdateStatus(AlertStatus.Hidden);
					// Status changes to Hidden before the object is deactivated, and both happen
					// before the callback and the Hidden event run.
					this.gameObject.SetActive(false);

					if (onHiddenCallback != null)
					{
						onHiddenCallback(this);
					}
					this.FireHiddenEvent();
				};
				longestHideAnimation.AnimationCompletedEvent += onCompletionHandler;
			} else {
				this.UpdateStatus(AlertStatus.Hidden);
				this.gameObject.SetActive(false);
				
				if (onHiddenCallback != null)
				{
					onHiddenCallback(this);
				}
				this.FireHiddenEvent();
			}
		}

		public Rect GetAlertWorldRect()
		{
			// Maps the window's local corner points to world space; converting to Vector2 drops
			// their z.
			return new Rect()
			{
				min = windowRect.TransformPoint(windowRect.rect.min),
				max = windowRect.TransformPoint(windowRect.rect.max)
			};
		}

		#endregion
	}
}
