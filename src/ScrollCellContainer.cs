/*
 * A base scroll container that acts as its EnhancedScroller's delegate, with defaults of no cells
 * and null views for subclasses to override. It fixes its layout height at Start and releases the
 * image of each CellBase cell the scroller recycles.
 */
using EnhancedUI.EnhancedScroller;
using Pridedex.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollCellContainer : CellContainer, IEnhancedScrollerDelegate
{
	public TextMeshProUGUI TitleLabel;

	public EnhancedScroller ScrollerView;

	protected override void Start()
	{
		base.Start();
		LayoutElement layoutElement = base.gameObject.GetComponent<LayoutElement>();
		if (layoutElement != null)
		{
			RectTransform rectTransform = base.gameObject.GetComponent<RectTransform>();
			// Both the minimum and preferred heights are pinned to the authored height, so a
			// parent layout keeps that size.
			layoutElement.minHeight = rectTransform.sizeDelta.y;
			layoutElement.preferredHeight = rectTransform.sizeDelta.y;
		}
		if (ScrollerView != null)
		{
			// Subscribed at Start and removed in OnDestroy, so each recycled cell drops its image.
			ScrollerView.cellViewWillRecycle += RecycleCell;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The delegate is claimed only if none is set yet, so one set by another component is
		// kept.
		if (ScrollerView != null && ScrollerView.Delegate == null)
		{
			ScrollerView.Delegate = this;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (ScrollerView != null)
		{
			ScrollerView.cellViewWillRecycle -= RecycleCell;
		}
	}

	private void RecycleCell(EnhancedScrollerCellView cellView)
	{
		if (cellView is CellBase)
		{
			CellBase cellBase = cellView as CellBase;
			cellBase.ReleaseImage();
		}
	}

	public virtual int GetNumberOfCells(EnhancedScroller scroller)
	{
		return 0;
	}

	public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		// A positive cellSize must be set on the scroller; otherwise an error is logged and 0 is
		// returned.
		if (scroller.cellSize > 0f)
		{
			return scroller.cellSize;
		}
		Journal.LogError("Missing  scroller.cellSize for " + scroller.name);
		return 0f;
	}

	public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		return null;
	}
}
