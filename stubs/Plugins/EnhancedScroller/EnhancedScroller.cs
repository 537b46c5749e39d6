// Stand-in for the EnhancedUI EnhancedScroller plug-in (the game uses a locally edited copy: cellSize,
// UpdateVisibleCellViews). A recycling list on a ScrollRect: it asks its delegate for the number of cells, their
// sizes and their views, keeps the views that overlap its own rect as children of a "Container" (the ScrollRect's
// content, a child of the scroller), places them along the scroll axis, and pools the others by cellIdentifier.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);

    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);

    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;
        [NonSerialized] public int dataIndex;
        [NonSerialized] public int cellIndex;

        public virtual void RefreshCellView() { }
    }

    [RequireComponent(typeof(ScrollRect))]
    public class EnhancedScroller : MonoBehaviour
    {
        public enum ScrollDirectionEnum { Vertical, Horizontal }

        /// <summary>
        /// Only immediate and linear exist here. The plug-in also offers eased tweens such as
        /// spring and the ease-in and ease-out curves.
        /// </summary>
        public enum TweenType { immediate, linear }

        [SerializeField] ScrollDirectionEnum direction;
        public RectOffset padding = new RectOffset();
        public float cellSize;
        /// <summary>
        /// Never read here, as this scroller has no snapping. In the plug-in, snapping starts once
        /// the scroll speed drops below this threshold.
        /// </summary>
        public float snapVelocityThreshold = 200f;

        public CellViewWillRecycleDelegate cellViewWillRecycle;
        public ScrollerScrollingChangedDelegate scrollerScrollingChanged;

        IEnhancedScrollerDelegate scrollerDelegate;
        bool reloadPending;
        RectTransform container;
        readonly List<float> offsets = new List<float>();
        readonly List<float> sizes = new List<float>();
        float contentSize;
        float scrollPosition;
        readonly List<EnhancedScrollerCellView> active = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();
        bool tweening;
        float tweenFrom, tweenTo, tweenTime, tweenElapsed;
        Action tweenDone;
        float lastPosition;
        bool scrolling;

        public IEnhancedScrollerDelegate Delegate
        {
            get { return scrollerDelegate; }
            set { scrollerDelegate = value; reloadPending = true; }
        }

        /// <summary>Set after Awake too (as for a scroller wired in by the engine stand-in): the container follows.</summary>
        public ScrollDirectionEnum scrollDirection
        {
            get { return direction; }
            set { direction = value; if (container != null) ApplyDirection(); }
        }

        public int NumberOfCells { get { return sizes.Count; } }

        public bool IsTweening { get { return tweening; } }

        public Vector2 Velocity { get; private set; }

        bool Horizontal { get { return direction == ScrollDirectionEnum.Horizontal; } }

        float ViewSize
        {
            get
            {
                Rect rect = GetComponent<RectTransform>().rect;
                return Horizontal ? rect.width : rect.height;
            }
        }

        float ScrollSize { get { return Mathf.Max(0f, contentSize - ViewSize); } }

        public float ScrollPosition
        {
            get { return scrollPosition; }
            set
            {
                scrollPosition = Mathf.Clamp(value, 0f, ScrollSize);
                Container.anchoredPosition = Horizontal ? new Vector2(-scrollPosition, 0f) : new Vector2(0f, scrollPosition);
                ShowVisibleCells();
            }
        }

        RectTransform Container
        {
            get
            {
                if (container == null)
                    CreateContainer();
                return container;
            }
        }

        void Awake()
        {
            if (container == null)
                CreateContainer();
        }

        void CreateContainer()
        {
            GameObject go = new GameObject("Container", typeof(RectTransform));
            container = go.GetComponent<RectTransform>();
            container.SetParent(transform, false);
            ApplyDirection();
            GetComponent<ScrollRect>().content = container;
        }

        void ApplyDirection()
        {
            if (Horizontal)
            {
                if (container.GetComponent<HorizontalLayoutGroup>() == null)
                    container.gameObject.AddComponent<HorizontalLayoutGroup>();
                container.anchorMin = new Vector2(0f, 0f);
                container.anchorMax = new Vector2(0f, 1f);
                container.pivot = new Vector2(0f, 0.5f);
            }
            else
            {
                container.anchorMin = new Vector2(0f, 1f);
                container.anchorMax = new Vector2(1f, 1f);
                container.pivot = new Vector2(0.5f, 1f);
            }
        }

        void Update()
        {
            UpdateVisibleCellViews();
            if (tweening)
            {
                tweenElapsed += Time.deltaTime;
                float t = tweenTime > 0f ? Mathf.Clamp01(tweenElapsed / tweenTime) : 1f;
                ScrollPosition = Mathf.Lerp(tweenFrom, tweenTo, t);
                if (t >= 1f)
                {
                    tweening = false;
                    tweenDone?.Invoke();
                }
            }
            float moved = scrollPosition - lastPosition;
            lastPosition = scrollPosition;
            float speed = Time.deltaTime > 0f ? moved / Time.deltaTime : 0f;
            // Velocity here is the change of ScrollPosition per frame, whereas the plug-in reports
            // the ScrollRect's own velocity.
            Velocity = Horizontal ? new Vector2(-speed, 0f) : new Vector2(0f, speed);
            if ((moved != 0f) != scrolling)
            {
                scrolling = moved != 0f;
                scrollerScrollingChanged?.Invoke(this, scrolling);
            }
        }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            reloadPending = false;
            // First view first, as the plug-in does: the views come back to the same cells.
            foreach (EnhancedScrollerCellView view in active.ToArray())
                Recycle(view);
            offsets.Clear();
            sizes.Clear();
            float start = Horizontal ? padding.left : padding.top;
            contentSize = start;
            int count = scrollerDelegate != null ? scrollerDelegate.GetNumberOfCells(this) : 0;
            for (int i = 0; i < count; i++)
            {
                offsets.Add(contentSize);
                sizes.Add(scrollerDelegate.GetCellViewSize(this, i));
                contentSize += sizes[i];
            }
            contentSize += Horizontal ? padding.right : padding.bottom;
            Container.sizeDelta = Horizontal ? new Vector2(contentSize, 0f) : new Vector2(0f, contentSize);
            ScrollPosition = scrollPositionFactor * ScrollSize;
            lastPosition = scrollPosition;
        }

        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView view in active)
                view.RefreshCellView();
        }

        /// <summary>Does this frame's work even while the scroller's own Update does not run.</summary>
        public void UpdateVisibleCellViews()
        {
            if (reloadPending)
            {
                ReloadData();
                return;
            }
            Vector2 at = Container.anchoredPosition;
            float dragged = Horizontal ? -at.x : at.y;
            if (!tweening && Mathf.Abs(dragged - scrollPosition) > 0.01f)
                ScrollPosition = dragged;
            else
                ShowVisibleCells();
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView view = recycled.Find(v => v != null && v.cellIdentifier == cellPrefab.cellIdentifier);
            if (view != null)
                recycled.Remove(view);
            else
                view = Instantiate(cellPrefab, Container);
            view.gameObject.SetActive(true);
            return view;
        }

        /// <summary>
        /// useSpacing is ignored here because these cells have no spacing between them. In the
        /// plug-in it decides whether the jump target includes the scroller's spacing.
        /// </summary>
        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f, Action jumpComplete = null)
        {
            float target = dataIndex < sizes.Count ? offsets[dataIndex] + cellOffset * sizes[dataIndex] : contentSize;
            target = Mathf.Clamp(target - scrollerOffset * ViewSize, 0f, ScrollSize);
            tweening = false;
            if (tweenType == TweenType.immediate || tweenTime <= 0f)
            {
                ScrollPosition = target;
                jumpComplete?.Invoke();
                return;
            }
            tweenFrom = scrollPosition;
            tweenTo = target;
            this.tweenTime = tweenTime;
            tweenElapsed = 0f;
            tweenDone = jumpComplete;
            tweening = true;
        }

        public void CancelJumpToAnimation()
        {
            tweening = false;
        }

        void ShowVisibleCells()
        {
            float from = scrollPosition, to = scrollPosition + ViewSize;
            for (int i = active.Count - 1; i >= 0; i--)
            {
                EnhancedScrollerCellView view = active[i];
                if (view == null)
                    active.RemoveAt(i);
                else if (view.dataIndex >= sizes.Count || offsets[view.dataIndex] >= to || offsets[view.dataIndex] + sizes[view.dataIndex] <= from)
                    Recycle(view);
            }
            for (int i = 0; i < sizes.Count; i++)
            {
                if (offsets[i] >= to || offsets[i] + sizes[i] <= from || active.Exists(v => v.dataIndex == i))
                    continue;
                // cellIndex always equals dataIndex here because looping is not implemented. In
                // the plug-in's looping mode the data repeats, so the two can differ.
                EnhancedScrollerCellView view = scrollerDelegate.GetCellView(this, i, i);
                if (view == null)
                    continue;
                view.dataIndex = i;
                view.cellIndex = i;
                RectTransform rt = view.GetComponent<RectTransform>();
                rt.SetParent(Container, false);
                if (Horizontal)
                {
                    rt.anchorMin = new Vector2(0f, 0f);
                    rt.anchorMax = new Vector2(0f, 1f);
                    rt.pivot = new Vector2(0f, 0.5f);
                    rt.sizeDelta = new Vector2(sizes[i], 0f);
                    rt.anchoredPosition = new Vector2(offsets[i], 0f);
                }
                else
                {
                    rt.anchorMin = new Vector2(0f, 1f);
                    rt.anchorMax = new Vector2(1f, 1f);
                    rt.pivot = new Vector2(0.5f, 1f);
                    rt.sizeDelta = new Vector2(0f, sizes[i]);
                    rt.anchoredPosition = new Vector2(0f, -offsets[i]);
                }
                active.Add(view);
            }
        }

        void Recycle(EnhancedScrollerCellView view)
        {
            active.Remove(view);
            if (view == null)
                return;
            cellViewWillRecycle?.Invoke(view);
            view.gameObject.SetActive(false);
            recycled.Add(view);
        }
    }
}
