/*
 * Drives the tutorial overlay: one text box, a pointer, a masked highlight, drag hints, a click
 * overlay and per-key badges, all placed from serialized key-to-position tables. It listens to the
 * scene loader. Once "Main" is involved, it hooks navigation and tab bar events, fades in when a
 * view shows and fades out when that same view hides. Badges are shown or cleared from the
 * tutorial controller's flags. Pointer targets seen by any camera are mapped through viewport
 * space onto this canvas and then into uiRoot local space. Overlay clicks reach tutorials through
 * ScreenClickedEvent.
 */
using Facebook.Unity;
using TCG.Controller;
using TCG.ExtensionMethods;
using TCG.SceneLoading;
using TCG.Track;
using TCG.UI;
using IXBERO.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.Tutorial
{
    public sealed class TutorialPresenter : MonoBehaviourSingleton<TutorialPresenter>
    {
        public event Action ScreenClickedEvent;

        private void FireScreenClickedEvent()
        {
            // The delegate is copied first so a handler that unsubscribes during the call cannot
            // leave a null invoke.
            var eventCopy = ScreenClickedEvent;
            if (eventCopy != null)
            {
                eventCopy();
            }
        }

        /// <summary>
        /// A camera with higher depth draws later and so on top. SortBeforeAlerts switches the
        /// canvas camera between these two depths.
        /// </summary>
        private const int NormalCanvasCameraDepth = 92;
        private const int BehindAlertsCanvasCameraDepth = 89;

        [Serializable]
        public class TextPosition
        {
            [SerializeField] public string key;
            [SerializeField] public Vector2 localPosition;
            [SerializeField] public Vector2 pivot;
        }

        [Serializable]
        public class HighlighRect
        {
            [SerializeField] public string key;
            [SerializeField] public Rect rect;
        }

        [Serializable]
        public class Position
        {
            [SerializeField] public string key;
            [SerializeField] public Vector3 localPosition;
            [SerializeField] public float worldRotation;
        }

        public const string StoreButtonBadgeKey = "storeButtonBadge";
        public const string StoreButtonPointerKey = "storeButtonPointer";
        public const string CardCollectionButtonBadgeKey = "cardCollectionButtonBadge";
        public const string CardCollectionButtonPointerKey = "cardCollectionButtonPointer";
        public const string CampaignButtonBadgeKey = "campaignButtonBadge";
        public const string CampaignButtonPointerKey = "campaignButtonPointer";

        [SerializeField] private Transform uiRoot;
        [SerializeField] private Transform badgesRoot;

        [SerializeField] private Canvas canvas;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TutorialTextPresenter text;

        [Space(8), SerializeField] private GameObject pointer;

        [SerializeField] private GameObject badge;

        [SerializeField] private GameObject dragAnimationToSlot1;
        [SerializeField] private GameObject dragAnimationToSlot2;

        [SerializeField] private MaskedOverlayPresenter mask;

        [SerializeField] private GameObject clickOverlay;

        [SerializeField] private Position[] positions;
        /// <summary>
        /// Live badge instances keyed by position key, with at most one per key.
        /// </summary>
        private Dictionary<string, GameObject> _shownBadges = new Dictionary<string, GameObject>();

        [SerializeField] private HighlighRect[] highlightRects;

        [SerializeField] private TextPosition[] textPositions;

        private TutorialController _controller;

        /// <summary>
        /// Name of the view that last faded the overlay in. Only that view hiding fades it out
        /// again.
        /// </summary>
        private string _shownView;
        /// <summary>
        /// The running fade coroutine, kept so that a new fade can stop it.
        /// </summary>
        private IEnumerator _fadeRoutine;
        /// <summary>
        /// A text show waiting for the current text's exit animation. It is subscribed to
        /// text.OnTextExitedEvent while pending.
        /// </summary>
        private Action<bool> _pendingShow;

        protected override void Awake()
        {
            base.Awake();
            _controller = RootController.Instance.TutorialController;
        }

        private void OnEnable()
        {
            Loader.InitializingEntryPointsEvent += OnSceneLoading;
            Loader.SceneLoadedEvent += OnSceneLoaded;
            Loader.UnloadingSceneEvent += OnSceneUnloading;
        }

        private void OnDisable()
        {
            Loader.InitializingEntryPointsEvent -= OnSceneLoading;
            Loader.SceneLoadedEvent -= OnSceneLoaded;
            Loader.UnloadingSceneEvent -= OnSceneUnloading;
        }

        void OnSceneLoading(string sceneName)
        {
            // Navigation hooks attach while Main is still initializing its entry points, and tab
            // bar hooks wait for SceneLoaded. OnSceneUnloading removes both.
            if (sceneName == "Main")
            {
                NavigationController.Instance.ViewShownEvent += OnViewShown;
                NavigationController.Instance.ViewHidingEvent += OnViewHiding;
            }
        }

        void OnSceneLoaded(string sceneName)
        {
            var campaignBadgeShown = false;
            var storeBadgeShown = false;
            var cardCollectionBadgeShown = false;

            // For any scene other than Main all three flags stay false, so leftover badges are
            // destroyed.
            if (sceneName == "Main")
            {
                TabBarController.Instance.OnWillHideEvent += OnTabBarWillHide;
                TabBarController.Instance.OnDidShowEvent += OnTabBarDidShow;

                // Badges appear only if the tab bar is already fully shown. Otherwise
                // OnTabBarDidShow adds them when it appears.
                campaignBadgeShown = TabBarController.Instance.IsFullyShown && _controller.ShouldShowCampaignViewBadge;
                storeBadgeShown = TabBarController.Instance.IsFullyShown && _controller.ShouldShowStoreBadge;
                cardCollectionBadgeShown = TabBarController.Instance.IsFullyShown && _controller.ShouldShowCardCollectionBadge;
            }

            ShowBadge(CampaignButtonBadgeKey, campaignBadgeShown);
            ShowBadge(StoreButtonBadgeKey, storeBadgeShown);
            ShowBadge(CardCollectionButtonBadgeKey, cardCollectionBadgeShown);
        }

        void OnSceneUnloading(string sceneName)
        {
            if (sceneName == "Main")
            {
                TabBarController.Instance.OnWillHideEvent -= OnTabBarWillHide;
                TabBarController.Instance.OnDidShowEvent -= OnTabBarDidShow;

                NavigationController.Instance.ViewShownEvent -= OnViewShown;
                NavigationController.Instance.ViewHidingEvent -= OnViewHiding;

                ShowBadge(CampaignButtonBadgeKey, false);
                ShowBadge(StoreButtonBadgeKey, false);
                ShowBadge(CardCollectionButtonBadgeKey, false);
            }
        }

        void OnTabBarDidShow()
        {
            ShowBadge(CampaignButtonBadgeKey, _controller.ShouldShowCampaignViewBadge);
            ShowBadge(StoreButtonBadgeKey, _controller.ShouldShowStoreBadge);
            ShowBadge(CardCollectionButtonBadgeKey, _controller.ShouldShowCardCollectionBadge);
        }

        void OnTabBarWillHide()
        {
            ShowBadge(CampaignButtonBadgeKey, false);
            ShowBadge(StoreButtonBadgeKey, false);
            ShowBadge(CardCollectionButtonBadgeKey, false);
        }

        void OnViewShown(ViewController view)
        {
            FadeInIfNeeded(view.name);

            switch (view.Type)
            {
                case ViewController.ViewType.Shop:
                    // Opening a view always clears the badge on its own tab button.
                    ShowBadge(StoreButtonBadgeKey, false);
                    // Return if we have already scrolled on the shop
                    if (_controller.HasScrolledToCardPacksInShop)
                        return;
                    // Track and scroll to the card packs if there is a sale
                    if (RootController.Instance.CardPackDiscountController.DiscountsAreAvailable)
                    {
                        // The scroll happens at most once, and only when discounts exist. Without
                        // a sale the flag stays false and later shop visits check again.
                        MonoBehaviourSingleton<Tracking>.Instance.TrackEvent(EventIDs.TutorialLevelupStoreSale);
                        _controller.HasScrolledToCardPacksInShop = true;
                        var shopView = view as ShopViewController;
                        shopView.ScrollToCardPacks();
                    }
                    break;
                case ViewController.ViewType.Campaign:
                    ShowBadge(CampaignButtonBadgeKey, false);
                    break;
                case ViewController.ViewType.CardCollection:
                    ShowBadge(CardCollectionButtonBadgeKey, false);
                    break;
            }
        }

        void OnViewHiding(ViewController view)
        {
            FadeOutIfNeeded(view.name);
        }

        private void FadeInIfNeeded(string shownView)
        {
            // The name is recorded before fading so a later FadeOutIfNeeded can match it.
            _shownView = shownView;

            CancelCrossFade();

            // Raycasts are blocked at once on fade-in and released at once on fade-out, so a
            // fading-out overlay never catches clicks.
            canvasGroup.blocksRaycasts = true;
            // The curve starts from the current alpha, so an interrupted fade continues without a
            // jump. For example, alpha 0.4 rises to 1 over 0.3 seconds.
            var curve = AnimationCurve.EaseInOut(0f, canvasGroup.alpha, 0.3f, 1f);
            StartCoroutine(_fadeRoutine = CrossFadeCanvasGroup(curve));
        }

        private void FadeOutIfNeeded(string hidingView)
        {
            // A view hiding after a newer view has shown is ignored, so the newer view keeps the
            // overlay visible.
            if (!hidingView.Equals(_shownView))
            {
                return;
            }

            CancelCrossFade();

            canvasGroup.blocksRaycasts = false;
            var curve = AnimationCurve.EaseInOut(0f, canvasGroup.alpha, 0.3f, 0f);
            StartCoroutine(_fadeRoutine = CrossFadeCanvasGroup(curve));
        }

        private IEnumerator CrossFadeCanvasGroup(AnimationCurve curve)
        {
            var now = Time.time;
            var startTime = now;
            // Duration is the last key's time, which is 0.3 for the curves built above.
            var duration = curve.keys[curve.length - 1].time;
            var endTime = startTime + duration;
            while (now < endTime)
            {
                canvasGroup.alpha = curve.Evaluate(now - startTime);
                yield return null;
                now = Time.time;
            }

            // The loop can exit with its last sample short of the end, so the final value is set
            // exactly here.
            canvasGroup.alpha = curve.Evaluate(duration);
            _fadeRoutine = null;
        }

        private void CancelCrossFade()
        {
            if (_fadeRoutine != null)
            {
                StopCoroutine(_fadeRoutine);
                _fadeRoutine = null;
            }
        }

        void ShowTextInternal(IXBERO.Localization.Localization.RawString rawString, TextPosition position, bool showOverlay, bool animateIn)
        {
            // Position and pivot are set before Show so the box appears directly at its anchor.
            text.transform.localPosition = position.localPosition;
            text.GetComponent<RectTransform>().pivot = position.pivot;
            text.Show(rawString, showOverlay, animateIn);
        }

        void CancelPendingShow()
        {
            if (_pendingShow != null)
            {
                text.OnTextExitedEvent -= _pendingShow;
                _pendingShow = null;
            }
        }

        public void OnScreenClicked()
        {
            FireScreenClickedEvent();
        }

        public void ShowText(IXBERO.Localization.Localization.RawString rawString, TextPosition position, bool showOverlay, bool animateIn = true)
        {
            // When animating and a text is visible or queued, any earlier queued show is dropped
            // and only this newest one waits for the exit animation. When it runs, it unsubscribes
            // itself before showing. Without animation, or with nothing shown, the text is
            // replaced at once.
            if ((text.IsShowing || _pendingShow != null) && animateIn)
            {
                CancelPendingShow();
                _pendingShow = immediate =>
                {
                    CancelPendingShow();
                    ShowTextInternal(rawString, position, showOverlay, animateIn);
                };

                text.OnTextExitedEvent += _pendingShow;

                text.Hide(true);
            }
            else
            {
                CancelPendingShow();
                ShowTextInternal(rawString, position, showOverlay, animateIn);
            }
        }

        public void HideAllText(bool animateOut = true)
        {
            // Dropping the queued show stops a hidden text from reappearing when its exit
            // animation finishes.
            CancelPendingShow();
            text.Hide(animateOut);
        }

        public void PointAt(Position position)
        {
            // A null position, such as one from an unknown key, hides the pointer instead.
            if (position == null)
            {
                HidePointer();
                return;
            }

            pointer.SetActive(true);
            pointer.transform.localPosition = position.localPosition;
            // Rotation is set in world space about z, so it does not depend on how the parent is
            // rotated.
            pointer.transform.rotation = Quaternion.Euler(0f, 0f, position.worldRotation);
        }

        public void HidePointer()
        {
            pointer.SetActive(false);
        }

        public void ShowBadge(string positionKey, bool show)
        {
            // Show and hide are idempotent per key: showing a badge already shown, or hiding one
            // that is absent, does nothing.
            var isShowing = _shownBadges.ContainsKey(positionKey);
            if (show)
            {
                if (!isShowing)
                {
                    var newBadge = Instantiate(badge);
                    var pos = GetPosition(positionKey);
                    // The parent is set keeping world position, then local position and scale are
                    // overwritten. SetAsFirstSibling draws the badge behind the other badgesRoot
                    // children.
                    newBadge.transform.SetParent(badgesRoot, true);
                    newBadge.transform.SetAsFirstSibling();
                    newBadge.transform.localPosition = pos.localPosition;
                    newBadge.transform.localScale = Vector3.one;
                    newBadge.SetActive(true);
                    _shownBadges.Add(positionKey, newBadge);
                }
            }
            else
            {
                if (isShowing)
                {
                    Destroy(_shownBadges[positionKey]);
                    _shownBadges.Remove(positionKey);
                }
            }
        }

        public Position GetPosition(string key)
        {
            // The first entry with the key is used. A missing key logs an error and returns null,
            // which PointAt treats as hide.
            var position = positions.Find(x => x.key == key);
            if (position == null)
            {
                Debug.LogErrorFormat("Couldn't find the position with key '{0}'.", key);
            }

            return position;
        }

        public TextPosition GetTextPosition(string key)
        {
            var position = textPositions.Find(x => x.key == key);
            if (position == null)
            {
                Debug.LogErrorFormat("Couldn't find the text position with key '{0}'.", key);
            }

            return position;
        }

        public Position GetPosition(Vector3 worldPosition, float rotation)
        {
            // z is replaced by uiRoot's z so the point lies on the UI plane before it is converted
            // into uiRoot local space.
            var localPosition = new Vector3(worldPosition.x, worldPosition.y, uiRoot.position.z);
            return new Position
            {
                localPosition = uiRoot.InverseTransformPoint(localPosition),
                worldRotation = rotation
            };
        }

        public void PointAt(RectTransform target, Camera cam, Vector2 relativeOffset, float rotation)
        {
            PointAt(target, cam, relativeOffset, rotation, PointerLocationFromRectTransform);
        }

        public void PointAt(Rect target, Camera cam, Vector2 relativeOffset, float rotation)
        {
            PointAt(target, cam, relativeOffset, rotation, PointerLocationFromWorldRect);
        }

        public void PointAt<T>(T target, Camera cam, Vector2 relativeOffset, float rotation, Func<T, Vector2, Vector3> PointerWorldLocation)
        {
            // The target's world point as seen by cam becomes a viewport point, then a point on
            // this canvas, then a uiRoot-local Position. This lets the pointer track objects drawn
            // by another camera.
            var worldPos = PointerWorldLocation(target, relativeOffset);
            var viewportPosition = cam.WorldToViewportPoint(worldPos);
            var newPointerWorldPos = ViewportToWorldPoint(viewportPosition);
            PointAt(GetPosition(newPointerWorldPos, rotation));
        }

        public void PointAt(RectTransform target, Vector2 relativeOffset, float rotation)
        {
            // Without a camera, the rect's world point is converted directly, with no viewport
            // step.
            var newPointerWorldPos = PointerLocationFromRectTransform(target, relativeOffset);
            PointAt(GetPosition(newPointerWorldPos, rotation));
        }

        private static Vector3 PointerLocationFromRectTransform(RectTransform target, Vector2 relativeOffset)
        {
            // The offset is a fraction of the rect size, added to the pivot point. Example: a rect
            // at (100, 200) with size (50, 40), pivot (0.5, 0.5) and offset (0, 1) gives (25, 20)
            // plus (0, 40), so the result is (125, 260).
            var rect = target.GetWorldRect();
            var relativePos = target.pivot;
            relativePos.Scale(rect.size);
            relativeOffset.Scale(rect.size);
            var newPointerPos = rect.position + relativePos + relativeOffset;
            return newPointerPos;
        }

        private static Vector3 PointerLocationFromWorldRect(Rect worldRect, Vector2 relativeOffset)
        {
            // Works the same way but always starts from the rect's centre rather than a pivot.
            var relativePos = new Vector2(0.5f, 0.5f);
            relativePos.Scale(worldRect.size);
            relativeOffset.Scale(worldRect.size);
            var newPointerPos = worldRect.position + relativePos + relativeOffset;
            return newPointerPos;
        }

        public Vector3 ViewportToWorldPoint(Vector2 viewportPoint)
        {
            var rectTransform = canvas.transform as RectTransform;
            // Viewport 0–1 values become canvas-local coordinates centred on zero. With sizeDelta
            // (1080, 1920), (0.5, 0.5) maps to (0, 0) and (1, 1) maps to (540, 960).
            var pointerInUISpace = new Vector2(
                viewportPoint.x * rectTransform.sizeDelta.x - rectTransform.sizeDelta.x * 0.5f,
                viewportPoint.y * rectTransform.sizeDelta.y - rectTransform.sizeDelta.y * 0.5f);
            var newPointerWorldPos = rectTransform.TransformPoint(pointerInUISpace);
            return newPointerWorldPos;
        }

        public Position ViewportPositionToPosition(Vector2 viewportPosition, float rotation)
        {
            var worldPosition = ViewportToWorldPoint(viewportPosition);
            return GetPosition(worldPosition, rotation);
        }

        public HighlighRect GetHighlightRect(string key)
        {
            // A missing key returns null without logging, and HighlightRect then hides the mask.
            return highlightRects.Find(x => x.key == key);
        }

        public void HighlightRect(HighlighRect rect, bool clickOverlayEnabled = false)
        {
            if (rect == null)
            {
                HideHighlight();
                return;
            }

            mask.gameObject.SetActive(true);
            mask.MaskRect(rect.rect, clickOverlayEnabled);
        }

        public void HideHighlight()
        {
            mask.gameObject.SetActive(false);
        }

        public Rect GetLocalRect(Rect worldRect)
        {
            return new Rect
            {
                position = (Vector2) uiRoot.InverseTransformPoint(worldRect.center),
                size = (Vector2) uiRoot.InverseTransformVector(worldRect.size),
            };
        }

        public void SetDragAnimationToSlot1Visible(bool visible)
        {
            dragAnimationToSlot1.SetActive(visible);
        }
        public void SetDragAnimationToSlot2Visible(bool visible)
        {
            dragAnimationToSlot2.SetActive(visible);
        }

        public void SetClickOverlayActive(bool active)
        {
            clickOverlay.SetActive(active);
        }

        public void SortBeforeAlerts(bool beforeAlerts)
        {
            // True selects depth 92 and false selects depth 89 for the canvas camera.
            canvas.worldCamera.depth = beforeAlerts ? NormalCanvasCameraDepth : BehindAlertsCanvasCameraDepth;
        }
    }
}
