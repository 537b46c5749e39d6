// Stand-in for the Unity UI package's interactive controls (Button, Toggle, Slider, ScrollRect) with their
// events; a click or drag reaches them through StandIn.Click/Drag.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }
        Image imageValue;
        public Image image { get { return imageValue ? imageValue : GetComponent<Image>(); } set { imageValue = value; } }

        protected bool IsInteractable()
        {
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
                if (!g.interactable) return false;
            return interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here; Unity's Button reacts to the left button only.
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !on;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        Rect View { get { return ((RectTransform)transform).rect; } }

        // 0..1 along each axis: 0 is the left/bottom end of the content, 1 the right/top end.
        public Vector2 normalizedPosition
        {
            get
            {
                Vector2 hidden = content.rect.size - View.size;
                Vector2 p = content.anchoredPosition;
                // Works from anchoredPosition alone, where Unity measures the content bounds
                // against the viewport; with content pinned top-left and 600 units hidden
                // vertically, y = 600 gives 0 (bottom) and y = 0 gives 1.
                return new Vector2(hidden.x > 0f ? Mathf.Clamp01(-p.x / hidden.x) : 0f, hidden.y > 0f ? Mathf.Clamp01(1f - p.y / hidden.y) : 0f);
            }
            set
            {
                Vector2 hidden = content.rect.size - View.size;
                content.anchoredPosition = new Vector2(-value.x * Math.Max(0f, hidden.x), (1f - value.y) * Math.Max(0f, hidden.y));
                onValueChanged.Invoke(normalizedPosition);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return normalizedPosition.y; }
            set { normalizedPosition = new Vector2(normalizedPosition.x, value); }
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || content == null) return;
            Vector2 d = eventData.delta;
            // Adds the raw pointer delta with no clamping, elasticity or inertia, which Unity's
            // ScrollRect applies, so content can be dragged past either end.
            content.anchoredPosition += new Vector2(horizontal ? d.x : 0f, vertical ? d.y : 0f);
            onValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
