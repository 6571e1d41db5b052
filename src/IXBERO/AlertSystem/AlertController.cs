/*
 * Shows and hides the scene's alerts. It holds one alert object per alert type (the objects listed
 * in alerts, initialized in Awake and kept hidden) and reuses it for every show. Show runs the
 * setup callback while the alert is Showing and the shown callback once it is Shown;
 * ShowAfterOthers waits in a queue until no alert is up. The overlay behind the alerts is on while
 * any alert is up. A click on the overlay hides the top alert when that alert is cancellable (a
 * GenericAlert runs its cancel action too).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.AlertSystem
{
    public class AlertController : MonoBehaviour
    {
        [SerializeField]
        private Camera alertCamera;

        [SerializeField]
        private GameObject overlay;

        [SerializeField]
        private List<Alert> alerts = new List<Alert>();

        private readonly List<Alert> _visibleAlerts = new List<Alert>();

        private readonly Queue<Action> _queuedShows = new Queue<Action>();

        /// <summary>
        /// The controller of the loaded scene, or null when there is none.
        /// </summary>
        public static AlertController Instance { get; private set; }

        public Camera AlertCamera
        {
            get { return alertCamera; }
        }

        public GameObject Overlay
        {
            get { return overlay; }
        }

        protected void Awake()
        {
            Instance = this;

            foreach (Alert alert in alerts)
            {
                alert.Initialize(this);
                alert.gameObject.SetActive(false);
            }

            if (overlay != null)
            {
                overlay.SetActive(false);
            }
        }

        protected void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public T GetAlert<T>() where T : Alert
        {
            foreach (Alert alert in alerts)
            {
                T typed = alert as T;
                if (typed != null)
                {
                    return typed;
                }
            }

            Debug.LogError("[AlertController] No alert of type " + typeof(T).Name + " is registered.");
            return null;
        }

        /// <summary>
        /// True while any alert is showing, shown or hiding.
        /// </summary>
        public bool IsAlertShowing()
        {
            return _visibleAlerts.Count > 0;
        }

        public T Show<T>(Action<T> onShowing = null, Action<T> onShown = null) where T : Alert
        {
            T alert = GetAlert<T>();
            if (alert == null)
            {
                return null;
            }

            if (!_visibleAlerts.Contains(alert))
            {
                _visibleAlerts.Add(alert);
            }
            if (overlay != null)
            {
                overlay.SetActive(true);
            }
            // The newest alert is drawn on top.
            alert.transform.SetAsLastSibling();

            alert.PerformShowAnimations(
                onShowing == null ? (Action<Alert>)null : shownAlert => onShowing((T)shownAlert),
                onShown == null ? (Action<Alert>)null : shownAlert => onShown((T)shownAlert));
            return alert;
        }

        /// <summary>
        /// Shows the alert now when no other alert is up, else once all of them are hidden, in the
        /// order of the calls.
        /// </summary>
        public void ShowAfterOthers<T>(Action<T> onShowing, Action<T> onShown = null) where T : Alert
        {
            if (IsAlertShowing() || _queuedShows.Count > 0)
            {
                _queuedShows.Enqueue(() => Show(onShowing, onShown));
            }
            else
            {
                Show(onShowing, onShown);
            }
        }

        public void Hide(Alert alert)
        {
            if (alert == null)
            {
                return;
            }

            alert.PerformHideAnimations(OnAlertHidden);
        }

        /// <summary>
        /// UI: hides the top alert if it may be dismissed.
        /// </summary>
        public void OnOverlayClicked()
        {
            if (_visibleAlerts.Count == 0)
            {
                return;
            }

            Alert top = _visibleAlerts[_visibleAlerts.Count - 1];
            if (top is GenericAlert)
            {
                // Cancelling runs the alert's cancel action, as its close button does.
                ((GenericAlert)top).OnCloseButtonClicked();
            }
            else if (top.Cancellable)
            {
                Hide(top);
            }
        }

        private void OnAlertHidden(Alert alert)
        {
            _visibleAlerts.Remove(alert);
            if (_visibleAlerts.Count > 0)
            {
                return;
            }

            if (_queuedShows.Count > 0)
            {
                _queuedShows.Dequeue()();
            }
            else if (overlay != null)
            {
                overlay.SetActive(false);
            }
        }
    }
}
