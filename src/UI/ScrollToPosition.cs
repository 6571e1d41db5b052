/*
 * Animates a ScrollRect's normalized position toward a target computed from a child's world rect,
 * either just bringing the child inside the viewport or centering it. A target is the current
 * normalized position plus the child's offset divided by how much larger the content is than the
 * viewport. The target is then clamped to 0–1, and axes that cannot scroll keep their current
 * value. ScrollTo cancels any running animation, then starts a coroutine that follows the easing
 * curve, snaps to the target and raises the finished event. If something else moves the list
 * during the animation, it stops and raises the cancelled event instead.
 */
using System;
using System.Collections;
using TCG.ExtensionMethods;
using UnityEngine;
using UnityEngine.UI;

namespace TCG.UI {
  [RequireComponent(typeof(ScrollRect))]
  public class ScrollToPosition : MonoBehaviour {
    /// <summary>
    /// Maps time progress (0–1) to scroll progress; the default linear curve gives a constant
    /// speed.
    /// </summary>
    [SerializeField]
    private AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField]
    private float scrollDuration = 1f;

    [SerializeField]
    private bool cancelOnUserScroll = true;

    private IEnumerator _scrollRoutine;
    private ScrollRect _scrollRect;

    /// <summary>
    /// Raised only when an animation reaches its end, not when it is cancelled.
    /// </summary>
    public event Action ScrollAnimationFinishedEvent;

    private void FireScrollAnimationFinishedEvent() {
      if(ScrollAnimationFinishedEvent != null) {
        ScrollAnimationFinishedEvent();
      }
    }

    public event Action ScrollAnimationCancelledEvent;

    private void FireScrollAnimationCancelledEvent() {
      if(ScrollAnimationCancelledEvent != null) {
        ScrollAnimationCancelledEvent();
      }
    }

    public float Duration {
      get { return scrollDuration; }
      set { scrollDuration = value; }
    }

    public bool CancelOnUserScroll {
      get { return cancelOnUserScroll; }
      set { cancelOnUserScroll = value; }
    }

    protected void Awake() {
      _scrollRect = GetComponent<ScrollRect>();
    }

    public void ScrollTo(RectTransform childTransform) {
      ScrollToRect(childTransform.GetWorldRect());
    }

    public void ScrollToRect(Rect childWorldRect) {
      ScrollTo(GetTarget(childWorldRect));
    }

    public void ScrollToCenter(RectTransform childTransform) {
      ScrollToCenterRect(childTransform.GetWorldRect());
    }

    public void ScrollToCenterRect(Rect childWorldRect) {
      ScrollTo(GetCenterTarget(childWorldRect));
    }

    public Vector2 GetTarget(RectTransform childTransform) {
      return GetTarget(childTransform.GetWorldRect());
    }

    /// <summary>
    /// Moves only as far as needed. If the child reaches past the viewport's right or top edge,
    /// that overshoot is added; past the left or bottom edge, the negative overshoot is added;
    /// otherwise nothing is added. Example: content 2000 high, viewport 500, child top 100 above
    /// the viewport top gives 100 / 1500 ≈ 0.067 added to the vertical position. A component on an
    /// axis that cannot scroll stays 0 here and is replaced in Clamp.
    /// </summary>
    public Vector2 GetTarget(Rect childWorldRect) {
      Rect contentRect = _scrollRect.content.GetWorldRect();
      Rect viewportRect = _scrollRect.viewport.GetWorldRect();

      var heightDelta = contentRect.height - viewportRect.height;
      var widthDelta = contentRect.width - viewportRect.width;

      var outValue = new Vector2();
      if(_scrollRect.horizontal) {
        float xDelta;
        if(childWorldRect.xMax > viewportRect.xMax) {
          xDelta = childWorldRect.xMax - viewportRect.xMax;
        }
        else if(childWorldRect.xMin < viewportRect.xMin) {
          xDelta = childWorldRect.xMin - viewportRect.xMin;
        }
        else {
          xDelta = 0f;
        }
        outValue.x = _scrollRect.horizontalNormalizedPosition + xDelta / widthDelta;
      }

      if(_scrollRect.vertical) {
        float yDelta;
        if(childWorldRect.yMax > viewportRect.yMax) {
          yDelta = childWorldRect.yMax - viewportRect.yMax;
        }
        else if(childWorldRect.yMin < viewportRect.yMin) {
          yDelta = childWorldRect.yMin - viewportRect.yMin;
        }
        else {
          yDelta = 0f;
        }
        outValue.y = _scrollRect.verticalNormalizedPosition + yDelta / heightDelta;
      }
      return outValue;
    }

    public Vector2 GetCenterTarget(RectTransform childTransform) {
      return GetCenterTarget(childTransform.GetWorldRect());
    }

    public Vector2 GetCenterTarget(Rect childWorldRect) {
      Rect contentRect = _scrollRect.content.GetWorldRect();
      Rect viewportRect = _scrollRect.viewport.GetWorldRect();

      var heightDelta = contentRect.height - viewportRect.height;
      var widthDelta = contentRect.width - viewportRect.width;
      // Offset of the child's center from the viewport's pivot in world space; removing this
      // offset puts the child's center on that pivot.
      var delta = ((Vector3)childWorldRect.center) - _scrollRect.viewport.position;

      var target = new Vector2();
      if(_scrollRect.horizontal) {
        target.x = _scrollRect.horizontalNormalizedPosition + delta.x / widthDelta;
      }
      if(_scrollRect.vertical) {
        target.y = _scrollRect.verticalNormalizedPosition + delta.y / heightDelta;
      }

      return target;
    }

    /// <summary>
    /// Components are clamped only when one of them is outside 0–1. Axes the ScrollRect cannot
    /// scroll then take the current position, so they do not move.
    /// </summary>
    public Vector2 Clamp(Vector2 target) {
      if (target.x < 0f || target.x > 1f || target.y < 0f || target.y > 1f) {
        target = new Vector2(Mathf.Clamp01(target.x), Mathf.Clamp01(target.y));
      }

      target = RemoveNonScrollableDimensions(target, _scrollRect.normalizedPosition);
      return target;
    }

    public void ScrollTo(Vector2 target, float durationSeconds = -1f) {
      target = Clamp(target);
      CancelScrollRoutine();

      // A negative duration, which is the default, selects the serialized scrollDuration.
      if(durationSeconds < 0) {
        durationSeconds = scrollDuration;
      }
      StartCoroutine(_scrollRoutine = ScrollAnimation(target, durationSeconds));
    }

    public void ResetScroll() {
      _scrollRect.normalizedPosition = Vector2.zero;
    }

    /// <summary>
    /// The scrollDuration parameter hides the field of the same name; a zero value skips the loop
    /// and snaps to the target at once.
    /// </summary>
    IEnumerator ScrollAnimation(Vector2 target, float scrollDuration) {
      var start = _scrollRect.normalizedPosition;
      var end = target;
      var startTime = Time.time;
      var endTime = startTime + scrollDuration;
      var scrollDistance = end - start;

      Func<float> calculateTimeProgress = () => {
        return (Time.time - startTime) / scrollDuration;
      };

      var lastPosition = start;
      var disposition = Vector2.zero;
      while (Time.time < endTime) {
        var timeProgress = calculateTimeProgress();
        var scrollProgress = curve.Evaluate(timeProgress);

        if(cancelOnUserScroll) {
          // lastPosition is where this animation last put the list. A difference above 0.0001 on a
          // scrollable axis means something else moved the list, so the animation cancels.
          disposition = RemoveNonScrollableDimensions(lastPosition - _scrollRect.normalizedPosition, Vector2.zero);
          if(disposition.magnitude > 0.0001f) {
            CancelScrollRoutine();
            yield break;
          }
        }

        var newPos = start + scrollProgress * scrollDistance;
        _scrollRect.normalizedPosition = newPos;
        lastPosition = newPos;

        yield return null;
      }
      // Snaps to the exact target after time runs out, because the last frame's curve value can
      // fall short of 1.
      _scrollRect.normalizedPosition = end;
      _scrollRoutine = null;
      FireScrollAnimationFinishedEvent();
    }

    /// <summary>
    /// The cancelled event is raised only if an animation was running, so calling this when idle
    /// does nothing.
    /// </summary>
    public void CancelScrollRoutine() {
      if(_scrollRoutine != null) {
        StopCoroutine(_scrollRoutine);
        _scrollRoutine = null;
        FireScrollAnimationCancelledEvent();
      }
    }

    /// <summary>
    /// Replaces the components of axes the ScrollRect cannot scroll with defaultValue.
    /// </summary>
    private Vector2 RemoveNonScrollableDimensions(Vector2 position, Vector2 defaultValue) {
      if(!_scrollRect.horizontal) {
        position.x = defaultValue.x;
      }
      if(!_scrollRect.vertical) {
        position.y = defaultValue.y;
      }
      return position;
    }
  }
}
