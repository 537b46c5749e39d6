using EnhancedUI.EnhancedScroller;
using UnityEngine;

/// <summary>
/// Base of the menu rows: the cell prefab the row's scroller recycles and the image cache its
/// cells load from (set by the screen that builds the row).
/// </summary>
public class CellContainer : MonoBehaviour
{
	public EnhancedScrollerCellView CellPrefab;

	public ImageCache imageCache;

	protected virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDestroy()
	{
	}
}
