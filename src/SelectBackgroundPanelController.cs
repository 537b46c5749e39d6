/*
 * Builds one BackgroundCell object for each non-null thumbnail background and one for each solid
 * colour, keeps them in backgroundImages, and lends them out in rows to the EnhancedScroller, for
 * which this panel is the delegate. Indices count thumbnail slots first, then colours, and
 * BGSelected uses that index to tell images from colours. Picking a cell writes its index to the
 * BACKGROUND_INDEX game global and moves the green highlight and checkmark from lastBgContainer to
 * the new cell. Colours are locked and open the upgrade overlay unless premium is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections.Generic;
using Jigsaw.UI;
using IXTADOR.Core.Data;
using PrideDex.LazyLayout;

public class SelectBackgroundPanelController : PanelController, ILazyLayoutControllerProtocol, IEnhancedScrollerDelegate
{
    public EnhancedScroller ScrollView;

	public BackgroundDataManager puzzleBackgroundManager;

    public Sprite borderDefault;
    public Sprite borderHighlighted;

	/// <summary>
	/// Owned by this panel, not by the scroller; rows borrow these objects. Stays null until the
	/// first loadData.
	/// </summary>
	private List<GameObject> backgroundImages;
	private EnhancedScrollerCellView backgroundCell;
 
	/// <summary>
	/// Replaced by OrientationChangedFromRotation at the end of each loadData.
	/// </summary>
	private int backgroundsPerContainerCell = 2;
	private bool loaded = false;
	/// <summary>
	/// The highlighted cell, kept so its highlight can be cleared when another is picked.
	/// </summary>
	private GameObject lastBgContainer = null;

	protected override void Start()
	{
		base.Start();
		// The prefab and delegate are set before loadData, because loadData reloads the scroller,
		// which calls back into the delegate methods.
		backgroundCell = LazyLayoutController.Instance.loadPrefab<EnhancedScrollerCellView>("BackgroundCellContainer");
		ScrollView.Delegate = this;
		loadData();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if(IsReady)
		{
			loadData();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Clears the click listeners added in loadData, each of which holds a reference to its
		// cell.
		for(int x = 0;x<backgroundImages.Count;x++)
		{
			Button button = backgroundImages[x].GetComponentInChildren<Button>(true);
			button.onClick.RemoveAllListeners();
		}
	}

	protected override void OnDestroy()
	{
		LazyLayoutController.Instance.RemoveListener(this);
		base.OnDestroy ();
	}

	public override void loadData()
	{
		base.loadData();

		DataVar<int> backgroundIndex = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.BACKGROUND_INDEX);

		// The first load creates the list; later loads destroy the previous objects first, so
		// cells are not doubled.
		if (backgroundImages == null)
		{
			backgroundImages = new List<GameObject>();
		}
		else
		{
			foreach(GameObject image in backgroundImages)
			{
				Destroy(image.gameObject);
			}
			backgroundImages.Clear();
		}




		GameObject backgroundCellPrefab = Resources.Load<GameObject>("BackgroundCell");

		// Advanced for every thumbnail slot, null ones included, so indices follow positions in
		// the source arrays: with thumbnails a, null, b, b gets 2 and the first colour gets 3.
		int cellIndex = 0;
		
		foreach(var thumbnail in puzzleBackgroundManager.ThumbnailImageBackgrounds)
		{
			if (thumbnail != null)
			{
				GameObject bgContainer = (GameObject)Instantiate(backgroundCellPrefab);
				var bgPreview = bgContainer.GetComponent<BackgroundCell>();
				bgPreview.SetBackgroundIndex(cellIndex);

				Button bgButton = bgContainer.GetComponentInChildren<Button>();
				// bgContainer is declared inside the loop, so each listener captures its own cell.
				bgButton.onClick.AddListener(() => { this.BGSelected(bgContainer); });

				bgPreview.bgPreview.sprite = thumbnail;

				// Marks the stored selection.
				if(backgroundIndex.Value == cellIndex)
				{
					
					Image border = bgPreview.border;
					border.sprite = borderHighlighted;
					border.color = Color.green;
					
					bgPreview.checkmark.gameObject.SetActive(true);
					
					lastBgContainer = bgContainer;
				}



				backgroundImages.Add(bgContainer);
			}
			
			
			cellIndex++;
		}

		foreach(var color in puzzleBackgroundManager.SolidColorBackgrounds)
		{
			GameObject bgContainer = (GameObject)Instantiate(backgroundCellPrefab);
			var bgPreview = bgContainer.GetComponent<BackgroundCell>();
			bgPreview.SetBackgroundIndex(cellIndex);

			Button bgButton = bgContainer.GetComponentInChildren<Button>();
			bgButton.onClick.AddListener(() => { this.BGSelected(bgContainer); });

			bgPreview.bgPreview.color = color;

			// Without premium a colour shows the lock and is never highlighted, even if the stored
			// index points at it.
			if(!StoreManager.IsPremiumUnlocked())
			{
				bgPreview.imageLock.gameObject.SetActive(true);
			}
			else if(backgroundIndex.Value == cellIndex)
			{
				Image border = bgPreview.border;
				border.sprite = borderHighlighted;
				border.color = Color.green;
				
				bgPreview.checkmark.gameObject.SetActive(true);
				
				lastBgContainer = bgContainer;
			}

			backgroundImages.Add(bgContainer);
			cellIndex++;
		}

		// Recomputes the row width before reload, because GetNumberOfCells and GetCellViewSize
		// depend on backgroundsPerContainerCell.
		loaded = true;
		OrientationChangedFromRotation();
	}


	public override void OrientationChangedFromRotation ()
	{
		
		base.OrientationChangedFromRotation ();
		
		// Cells per row: 5 on tablet portrait, 6 on tablet landscape, 2 on a phone either way. The
		// size and count math divides by this value.
		if (LazyLayoutController.IsTablet())
		{
			if(LazyLayoutController.IsPortrait())
			{
				backgroundsPerContainerCell = 5;
			}
			else
			{
				backgroundsPerContainerCell = 6;
			}	
		}
		else
		{
			if(LazyLayoutController.IsPortrait())
			{
				backgroundsPerContainerCell = 2;
			}
			else
			{
				backgroundsPerContainerCell = 2;
			}	
		}
		
		
		ScrollView.ReloadData();
	}

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		// For example, 11 cells at 5 per row give 2.2, rounded up to 3 rows.
		return (int) Mathf.Ceil((float)backgroundImages.Count / backgroundsPerContainerCell);
	}
	
	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		// Square cells: the reference width in portrait or height in landscape, split by the row
		// size, e.g. 1080 / 2 = 540. The same value sets each cell's minimum width and height and
		// the row's minimum height.
		if (LazyLayoutController.IsPortrait())
			return LazyLayoutController.Instance.referenceResolutionX/backgroundsPerContainerCell;
		else
			return LazyLayoutController.Instance.referenceResolutionY/backgroundsPerContainerCell;

	}
	
	// Returns a cell item. Called by the scroller when a cell can be recycled and a new one shown
	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		EnhancedScrollerCellView container = scroller.GetCellView(backgroundCell);
		
		if (container == null)
			return null;
		
		HorizontalLayoutGroup layoutGroup = container.GetComponent<HorizontalLayoutGroup>();
		
		if(layoutGroup == null)
			return container;

		// A recycled row still holds the cells of the row it showed before; they are taken out,
		// last first, and moved into whichever row shows them next.
		for (int i=layoutGroup.transform.childCount-1; i>=0; i--)
		{
			var child = layoutGroup.transform.GetChild(i).gameObject;
			child.transform.parent = null;
		}
				
		float cellSize = GetCellViewSize(scroller, dataIndex);

		for (int i=0; i<backgroundsPerContainerCell; i++)
		{
			
			// The last row can be short: with 11 cells and 5 per row, row 2 takes only index 10.
			if (cellIndex*backgroundsPerContainerCell+i >= backgroundImages.Count)
				break;
			
			var cellBG = backgroundImages[cellIndex*backgroundsPerContainerCell+i];
	
			cellBG.transform.parent = layoutGroup.transform;
			// Scale is reset after reparenting so the cell keeps its normal size inside the row.
			cellBG.transform.localScale = Vector3.one;

			LayoutElement layoutElement = cellBG.GetComponent<LayoutElement>();
			layoutElement.minWidth = cellSize;
			layoutElement.minHeight = cellSize;
		}

		LayoutElement containerLayoutElement = container.GetComponent<LayoutElement>();
		if (containerLayoutElement != null)
		{
			containerLayoutElement.minHeight = cellSize;
		}

		return container;
	}

	public void BGSelected(GameObject bgContainer)
	{
		// Any index beyond the image backgrounds is a colour; with 10 images, index 10 is the
		// first colour. Without premium, picking one opens the upgrade overlay and leaves the
		// selection and stored index unchanged.
		int index = bgContainer.GetComponent<BackgroundCell>().GetBackgroundIndex();


		if(index > puzzleBackgroundManager.ImageBackgrounds.Length -1 && !StoreManager.IsPremiumUnlocked()) 
		{
			JigsawMenuManager.Instance.PushOverlay("Overlay_UPGRADE", true, string.Empty);
			return;
		}

		if(lastBgContainer != null)
		{
			BackgroundCell lastBgCell = lastBgContainer.GetComponent<BackgroundCell>();
			lastBgCell.checkmark.gameObject.SetActive(false);
			
			Image lastBorder = lastBgCell.border;
			// The sprite, checkmark and the green colour set on selection are all reset.
			lastBorder.sprite = borderDefault;
			lastBorder.color = Color.white;
		}

		var newBackgroundIndex = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.BACKGROUND_INDEX);
		// Stores the pick in the same game global that loadData reads to choose the highlighted
		// cell.
		newBackgroundIndex.Value = index;

		BackgroundCell bgCell = bgContainer.GetComponent<BackgroundCell>();
		
		bgCell.checkmark.gameObject.SetActive(true);
		
		Image border = bgCell.border;
		border.sprite = borderHighlighted;
		border.color = Color.green;

		lastBgContainer = bgContainer;
	}
}
