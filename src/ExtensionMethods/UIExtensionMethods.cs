/*
 * Small helpers the screens share: asking an animator whether it is in (or has finished) a state,
 * emptying a transform, a RectTransform's rectangle in world space, and folding a sequence into an
 * accumulator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TCG.ExtensionMethods
{
    public static class UIExtensionMethods
    {
        /// <summary>
        /// True while the animator's current state on the layer has the given hash and has played
        /// at least minNormalizedTime of its length; 1 therefore means "finished", -1 "entered".
        /// </summary>
        public static bool IsInState(this Animator animator, int stateHash, int layer = 0, bool useShortName = true, float minNormalizedTime = -1f)
        {
            var state = animator.GetCurrentAnimatorStateInfo(layer);
            var hash = useShortName ? state.shortNameHash : state.fullPathHash;
            return hash == stateHash && state.normalizedTime >= minNormalizedTime;
        }

        /// <summary>
        /// Destroys every child; as with any Destroy, they go at the end of the frame.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// The rectangle in world space; its position is the minimum corner.
        /// </summary>
        public static Rect GetWorldRect(this RectTransform rectTransform)
        {
            var rect = rectTransform.rect;
            Vector3 min = rectTransform.TransformPoint(new Vector3(rect.xMin, rect.yMin, 0f));
            Vector3 max = rectTransform.TransformPoint(new Vector3(rect.xMax, rect.yMax, 0f));
            return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
        }

        /// <summary>
        /// Folds from the first element on; the folder gets the element first and the
        /// accumulator second.
        /// </summary>
        public static TAcc Fold<T, TAcc>(this IEnumerable<T> items, TAcc seed, Func<T, TAcc, TAcc> folder)
        {
            return items.FoldIf(seed, folder, item => true);
        }
    }
}
