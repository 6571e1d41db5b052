// Plain stand-in for Unity's UnityEngine.UI (Graphic, Image, RawImage, Selectable, Button, Toggle, ScrollRect,
// layout components, CanvasScaler), written for this port. Nothing is drawn; state is kept and events fire
// (Button.onClick on a click, Toggle.onValueChanged when isOn changes, ScrollRect.onValueChanged when the content moves).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private Material m_Material;

        [SerializeField]
        private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        [SerializeField]
        private Sprite m_Sprite;

        [SerializeField]
        private Type m_Type;

        [SerializeField]
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    /// <summary>
    /// Only normalColor is kept. Unity's ColorBlock also holds highlighted, pressed, selected and
    /// disabled colors, a color multiplier and a fade duration.
    /// </summary>
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>Interactable, and not under a CanvasGroup that forbids interaction.</summary>
        protected bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            // Every ancestor's CanvasGroup is checked on each call. Unity stops the walk at a
            // group with ignoreParentGroups set, and its IsInteractable is public and virtual.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>Fires onClick when the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button gets through here, whereas Unity's Button ignores clicks that are
            // not the left button.
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting a new value fires onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>Flips isOn when the toggle is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, any pointer button flips the toggle, while Unity's Toggle reacts
            // only to the left one.
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }
    }

    /// <summary>Normalized positions come from where the content's rectangle lies in the viewport's; setting one
    /// moves the content. Dragging moves the content by the pointer delta along the allowed axes. Each move fires
    /// onValueChanged.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField]
        private RectTransform m_Content;

        [SerializeField]
        private RectTransform m_Viewport;

        [SerializeField]
        private bool m_Horizontal = true;

        [SerializeField]
        private bool m_Vertical = true;

        [SerializeField]
        private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private RectTransform ViewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        /// <summary>Content and view extent along an axis, in the view's local space.</summary>
        private void Bounds(int axis, out float contentMin, out float contentSize, out float viewMin, out float viewSize)
        {
            RectTransform view = ViewRect;
            Rect vr = view.rect;
            viewMin = axis == 0 ? vr.xMin : vr.yMin;
            viewSize = axis == 0 ? vr.width : vr.height;
            Rect cr = m_Content.rect;
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (Vector2 corner in new[] { cr.min, cr.max, new Vector2(cr.xMin, cr.yMax), new Vector2(cr.xMax, cr.yMin) })
            {
                Vector3 local = view.InverseTransformPoint(m_Content.TransformPoint(corner));
                min = Math.Min(min, local[axis]);
                max = Math.Max(max, local[axis]);
            }
            contentMin = min;
            contentSize = max - min;
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null)
            {
                return 0f;
            }
            float cMin, cSize, vMin, vSize;
            Bounds(axis, out cMin, out cSize, out vMin, out vSize);
            if (cSize <= vSize + 1e-4f)
            {
                return vMin > cMin + 1e-4f ? 1f : 0f;
            }
            return (vMin - cMin) / (cSize - vSize);
        }

        private void SetNormalized(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            float cMin, cSize, vMin, vSize;
            Bounds(axis, out cMin, out cSize, out vMin, out vSize);
            float shift = vMin - value * (cSize - vSize) - cMin;
            if (Math.Abs(shift) < 1e-4f)
            {
                return;
            }
            MoveContent(axis == 0 ? new Vector2(shift, 0f) : new Vector2(0f, shift));
        }

        private void MoveContent(Vector2 viewDelta)
        {
            // Listeners run at once on each move, so setting normalizedPosition can fire twice.
            // Unity's ScrollRect invokes onValueChanged from LateUpdate, once per frame in which
            // the content moved.
            m_Content.position = m_Content.position + ViewRect.TransformVector(viewDelta);
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(value, 1); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || m_Content == null)
            {
                return;
            }
            // The raw pointer delta is treated as a distance in the view's space, and nothing
            // bounds the content or adds inertia. Unity maps the pointer into the view rectangle
            // and by default uses elastic bounds and inertia.
            Vector2 move = new Vector2(m_Horizontal ? eventData.delta.x : 0f, m_Vertical ? eventData.delta.y : 0f);
            if (move.magnitude > 0f)
            {
                MoveContent(move);
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField]
        private float m_MinWidth = -1f;

        [SerializeField]
        private float m_PreferredWidth = -1f;

        [SerializeField]
        private float m_PreferredHeight = -1f;

        public float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>With WidthControlsHeight, keeps the height at width / aspectRatio (applied on enable and on change).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None = 0,
            WidthControlsHeight = 1,
            HeightControlsWidth = 2,
            FitInParent = 3,
            EnvelopeParent = 4
        }

        [SerializeField]
        private AspectMode m_AspectMode;

        [SerializeField]
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set
            {
                m_AspectMode = value;
                Apply();
            }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                m_AspectRatio = value;
                Apply();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        private void Apply()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_AspectRatio <= 0f)
            {
                return;
            }
            // FitInParent and EnvelopeParent change nothing here, and later size changes are not
            // followed. Unity fits or envelopes the parent for those modes and reapplies when the
            // rectangle's size changes.
            if (m_AspectMode == AspectMode.WidthControlsHeight)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
            }
            else if (m_AspectMode == AspectMode.HeightControlsWidth)
            {
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
            }
        }
    }

    /// <summary>
    /// This is empty, so the canvas is never scaled, unlike Unity's CanvasScaler, which sets the
    /// canvas scale factor from its scale mode.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
    }
}
