/*
 * Lets a scroll strip nested inside another ScrollRect pass cross-axis drags to that outer rect,
 * and in marquee mode steps an EnhancedScroller through its cells. OnBeginDrag decides once per
 * drag whether the outer rect owns it, and scrollOther then routes OnDrag and OnEndDrag. When the
 * strip keeps the drag, releasing it pages one cell. Separately, Update advances one cell after
 * five idle seconds. dataIndex doubles as state: -2 and -1 are start-up steps, and 0 and up is the
 * current cell. isScrolling, cleared by scrollComplete, blocks a second drag-started tween.
 */
using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class SecondScrollRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler 
{
    public ScrollRect OtherScrollRect;
    public bool SkipMarqueeCheck;
    
    private ScrollRect _myScrollRect;
    private EnhancedScroller _myScroller;
    private bool scrollOther = false;

    private bool scrollOtherHorizontally;

    // banner data
    private int dataIndex;

    private float cycleTimer;

    private bool isScrolling;

    private void Start()
    {
        dataIndex = -1;
        cycleTimer = 0;
        _myScrollRect = GetComponent<ScrollRect>();
        _myScroller = GetComponent<EnhancedScroller>();
        // A vertical strip hands horizontal drags to OtherScrollRect; a horizontal strip hands
        // vertical drags instead.
        scrollOtherHorizontally = _myScrollRect.vertical;

        // This overrides the -1 set above, so Update begins at its first start-up step.
        dataIndex = -2;
    }

    private void OnEnable()
    {
        if (isScrolling)
        {
            // If the strip is re-enabled while a drag-started tween was pending, the jump is
            // issued again with scrollComplete so isScrolling can be cleared.
            _myScroller.JumpToDataIndex(dataIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.5f,
            scrollComplete);
        }
    }

    void Update () 
    {
        if (isMarquee())
        {
            // Start-up issues an immediate jump to cell 0 on two successive frames (-2, then -1)
            // before the timed cycle begins at index 0.
            if (dataIndex == -2)
            {
                _myScroller.JumpToDataIndex(0, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate);
                cycleTimer = 0;
                dataIndex = -1;
            }
            else if (dataIndex == -1)
            {
                _myScroller.JumpToDataIndex(0, 0.5f, 0.5f, true, EnhancedScroller.TweenType.immediate);
                cycleTimer = 0;
                dataIndex = 0;
            }
            else
            {
                if (_myScroller.IsTweening)
                {
                    // Holding the timer at zero during a tween makes the five-second wait count
                    // only from when movement stops.
                    cycleTimer = 0;
                } 
                else
                {
                    cycleTimer += Time.deltaTime;
                    if (cycleTimer >= 5f && !isScrolling)
                    {
                        // Max with 1 avoids a modulo by zero when there are no cells. Example:
                        // with 3 cells at index 2, (2+1)%3 = 0 wraps back to the first cell.
                        int dataLength = Math.Max(1, _myScroller.NumberOfCells);

                        dataIndex = (dataIndex+1) % dataLength;
                        _myScroller.JumpToDataIndex(dataIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.5f,
                            scrollComplete);

                        cycleTimer = 0;
                    }
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        float deltaX = Mathf.Abs(eventData.position.x - eventData.pressPosition.x);
        float deltaY = Mathf.Abs(eventData.position.y - eventData.pressPosition.y);

        if (scrollOtherHorizontally == true)
        {
            // Only movement mostly along the other axis is handed off, so an exact diagonal tie
            // stays with this strip. Disabling this rect keeps it from also scrolling during the
            // handed-off drag.
            if (deltaX > deltaY)
            {
                scrollOther = true;
                _myScrollRect.enabled = false;

                OtherScrollRect.OnBeginDrag(eventData);
            }
            
        }
        else if (deltaY > deltaX)
        {
            scrollOther = true;
            _myScrollRect.enabled = false;

            OtherScrollRect.OnBeginDrag(eventData);
        }
    }

    private void scrollComplete()
    {
        cycleTimer = 0f;
        isScrolling = false;
    }
    
    public void OnEndDrag(PointerEventData eventData)
    {
        if (scrollOther)
        {
            scrollOther = false;
            _myScrollRect.enabled = true;
            OtherScrollRect.OnEndDrag(eventData);
        }
        else if (isMarquee())
        {
            // Only a drag the strip kept pages the marquee; a handed-off drag is the parent's.
            // Kept disabled while the page index is worked out, then re-enabled at the end of the
            // method on every path.
            _myScrollRect.enabled = false;
            //scroll to page

            float xDeltaDrag = eventData.position.x - eventData.pressPosition.x;
            bool scrollLeft = xDeltaDrag < 0;
            int dataLength = Math.Max(1, _myScroller.NumberOfCells);
            
            if (scrollLeft)
            {
                // A finger that moved left goes to the next cell, wrapping past the end. A move
                // right goes back, so with 4 cells index 0 becomes 3.
                dataIndex = (dataIndex + 1) % dataLength;
            }
            else
            {
                dataIndex--;
                if (dataIndex < 0)
                {
                    dataIndex = dataLength - 1;
                }
            }
        
            // While a paging tween is running, the index still changes but no new jump is issued;
            // the next jump uses the updated index.
            if (!isScrolling)
            {
                isScrolling = true;
                _myScroller.JumpToDataIndex(dataIndex, 0.5f, 0.5f, true, EnhancedScroller.TweenType.linear, 0.5f,
                    scrollComplete);
            }
        }
        
        _myScrollRect.enabled = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (scrollOther)
        {
            OtherScrollRect.OnDrag(eventData);
        }

    }

    private bool isMarquee()
    {
        if (SkipMarqueeCheck)
        {
            return true;
        }

        StoreUIElement storeUIElement = GetComponentInParent<StoreUIElement>();

        // The comparison is on the exact type, so only a StoreUICategoryElement itself turns the
        // marquee off, not a subclass. Having no StoreUIElement parent at all also turns it off.
        if (storeUIElement == null || storeUIElement.GetType().Equals(typeof(StoreUICategoryElement)))
        {
            return false;
        }

        return true;
    }
}
