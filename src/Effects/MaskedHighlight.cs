/*
 * Sweeps a highlight graphic from startPos to endPos, waits pauseDurationSeconds, then jumps back
 * to startPos and repeats. On enable the material is cloned once per instance, so setting mask
 * properties never touches the shared asset. Every frame the rect of toMask, shifted into its
 * parent's space, is compared with the cached rect. _MaskRect and _Mask are pushed to the material
 * only when that rect changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TCG.Effects
{
    public class MaskedHighlight : UIBehaviour
    {
        [SerializeField] private Texture2D mask;
        [SerializeField] private Material material;
        [SerializeField] private Graphic graphic;
        [SerializeField] private RectTransform toMask;
        [SerializeField, Space(8f)] private float highlightSpeed;
        [SerializeField] private float pauseDurationSeconds;
        [SerializeField] private Vector2 startPos;
        [SerializeField] private Vector2 endPos;

        /// <summary>
        /// _pausing starts false and _animationF at 0, so the first sweep begins right after
        /// enable.
        /// </summary>
        private bool _pausing;
        private float _animationF;
        private float _pauseStartTime;
        private Material _material;
        private Rect _viewSpaceRect = new Rect();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_material == null)
            {
                // The clone is made only when none exists yet, so later re-enables reuse it
                // instead of allocating again.
                graphic.material = _material = new Material(material);
            }
            SetMaterialProperties();
        }

        protected void OnDrawGizmosSelected()
        {
            // The gizmo points are converted through the parent, because startPos and endPos are
            // applied as localPosition.
            Vector3 spos = transform.parent != null ? transform.parent.TransformPoint(startPos) : (Vector3)startPos;
            Vector3 epos = transform.parent != null ? transform.parent.TransformPoint(endPos) : (Vector3)endPos;
            Gizmos.color = Color.green;
            Vector3 scale = transform.lossyScale;
            float minimal = Mathf.Min(scale.x, scale.y, scale.z);
            Gizmos.DrawSphere(spos, 10f * minimal);
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(epos, 10f * minimal);
        }

        protected void Update()
        {
            if (_pausing)
            {
                // The pause is timed from the Time.time stamp taken when the sweep ended.
                // StartAnimating resets progress, so the next frame's Lerp lands on startPos.
                if (Time.time >= _pauseStartTime + pauseDurationSeconds)
                {
                    StartAnimating();
                }
            }
            else
            {
                // With highlightSpeed 0.5 a sweep takes 2 seconds. Vector3.Lerp clamps its factor,
                // so a frame that overshoots 1 still places the graphic exactly on endPos.
                _animationF += Time.deltaTime * highlightSpeed;
                transform.localPosition = Vector3.Lerp(startPos, endPos, _animationF);
                if (_animationF >= 1.0f)
                {
                    StartPausing();
                }
            }
            SetMaterialProperties();
        }

        private void SetMaterialProperties()
        {
            Rect r = new Rect();
            // toMask.rect is local to toMask, and adding its localPosition moves it into the
            // parent's space. For example, rect min (-50,-50) and max (50,50) at localPosition
            // (10,0) gives min (-40,-50) and max (60,50).
            r.min = toMask.rect.min + (Vector2)toMask.localPosition;
            r.max = toMask.rect.max + (Vector2)toMask.localPosition;
            // Writing only on change skips material updates on frames where toMask has not moved
            // or resized.
            if (r != _viewSpaceRect)
            {
                _viewSpaceRect = r;
                _material.SetVector("_MaskRect", new Vector4(r.x, r.y, r.width, r.height));
                _material.SetTexture("_Mask", mask);
            }
        }

        private void StartPausing()
        {
            _pausing = true;
            _pauseStartTime = Time.time;
        }

        private void StartAnimating()
        {
            _pausing = false;
            _animationF = 0f;
        }
    }
}
