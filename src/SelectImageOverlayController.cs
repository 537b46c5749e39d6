/*
 * Overlay showing one puzzle pack's details and scrolling through its puzzles. SetPack fills the
 * texts, picks a GetPuzzleMode from ownership, free status and price, then starts setup, which
 * waits a frame, scrolls to the chosen puzzle and records a location node. indexChanged keeps
 * currentPuzzle in step with the scroller's index. GetPack closes the overlay and acts on the
 * chosen mode. OnDestroy pops the store entry path and, when savedLocationNode is set, puts that
 * node back and clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections;
using System.Collections.Generic;
using Jigsaw.UI;
using TMPro;

public class SelectImageOverlayController : ImageScrollOverlayController
{
	private enum GetPuzzleMode
	{
		PURCHASE,
		PURCHASEFREE,
		REDOWNLOAD,
		RESTORE,
	}

	public TextMeshProUGUI PackTitleText;
	public TextMeshProUGUI PackPuzzleCountText;
	public TextMeshProUGUI PackPriceText;
	public TextMeshProUGUI OriginalPriceText;
	public TextMeshProUGUI ButtonText;
	public SaleBadgeController SaleBadge;
	

	private Puzzle currentPuzzle;
	private GetPuzzleMode getPuzzleMode;
	
	/// <summary>
	/// Static and shared; consumed and set to null in OnDestroy.
	/// </summary>
	public static LocationNode savedLocationNode = null;

	protected override void Start()
	{
		base.Start();
		// Subscribed here and removed in OnDestroy.
		PuzzleIndexChangedDelegate += indexChanged;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		PuzzleIndexChangedDelegate -= indexChanged;
		StoreManager.StoreEntryPath.PopLocation();
		if (savedLocationNode != null)
		{
			StoreManager.StoreEntryPath.SetEndNode(savedLocationNode);
			savedLocationNode = null;
		}
	}
	
	private void indexChanged()
	{
		// An index outside the pack leaves currentPuzzle unchanged.
		if (pack != null && currentIndex >= 0 && currentIndex <  pack.Count)
		{
			currentPuzzle = pack.Puzzles[currentIndex];
		}
	}
	
	public void SetPack (PuzzlePack newPack, Puzzle currentPuzzle, ImageCache  newImageCache)
	{
		pack = newPack;
		imageCache = newImageCache;
		this.currentPuzzle = currentPuzzle;
		
		PackPuzzleCountText.text = string.Format("{0} Puzzles", pack.Count);
		setupSaleBadge(pack.IsOnSale());
		PackTitleText.text = pack.DisplayName;
		
		// Both start hidden; only the paid on-sale branch shows them again.
		OriginalPriceText.gameObject.SetActive(false);
			SaleBadge.gameObject.SetActive(false);
		
		// Ownership is checked first, so an owned pack takes a re-download route even when it is
		// free.
		if (pack.OwnedPack != null)
		{
			OwnedPuzzlePack owned = pack.OwnedPack;
		
			// Deleted, FreeDeleted and Failed give REDOWNLOAD; any other owned status gives
			// RESTORE, with the same button text.
			if (owned.DownloadStatus == PackDownloadStatus.Deleted || 
			    owned.DownloadStatus == PackDownloadStatus.FreeDeleted ||
			    owned.DownloadStatus == PackDownloadStatus.Failed	)
			{
				PackPriceText.text = "Purchased";
				ButtonText.text = "Re-Download";
				getPuzzleMode = GetPuzzleMode.REDOWNLOAD;
			}
			else
			{
				PackPriceText.text = "Downloaded";
				ButtonText.text = "Re-Download";
				getPuzzleMode = GetPuzzleMode.RESTORE;
			}
		}
		else if (pack.IsFree || pack.StoreTag == "Free")
		{
			PackPriceText.text = "Free";
			getPuzzleMode = GetPuzzleMode.PURCHASEFREE;
		}
		else
		{
			if (pack.IsOnSale())
			{
				PackPriceText.color = JigsawConstants.Colors.TEXT_SALE_COLOR;
				SaleBadge.SetCurrentPack(pack);
				SaleBadge.gameObject.SetActive(true);
				OriginalPriceText.gameObject.SetActive(true);
				OriginalPriceText.text = string.Format("{0}{1:0.00}",pack.CurrencySymbol,pack.GetOriginalPrice());
			}
			
			// A price of 0 shows the currency symbol alone; otherwise two decimals follow it, so
			// 4.5 shows as the symbol and 4.50.
			PackPriceText.text = string.Format("{0}{1}", pack.CurrencySymbol, (pack.Price == 0)?string.Empty: string.Format("{0:0.00}", pack.Price));
			getPuzzleMode = GetPuzzleMode.PURCHASE; 
		}


		StartCoroutine(setup());
	}


	IEnumerator setup()
	{
		// Waits one frame before measuring the scroller's RectTransform.
		yield return null;
		
		if (currentPuzzle != null)
		{
			// Stays 0 when the puzzle is not in the pack, so the view opens at the first puzzle.
			int puzzleIndex = 0;
			for (int x = 0; x < pack.Puzzles.Count; x++)
			{
				if (pack.Puzzles[x] == currentPuzzle)
				{
					puzzleIndex = x;
					break;
				}
			}

			ScrollView.cellSize = ScrollView.GetComponent<RectTransform>().rect.height;
			var perfectAspectFitter = ScrollView.gameObject.GetComponent<AspectFitter>();
			if (perfectAspectFitter != null)
			{
				perfectAspectFitter.ForceUpdateApsectRatio();
			}
			ScrollView.ReloadData();

			// Offset is index times cell size: puzzle 3 with 400-unit cells scrolls to 1200.
			ScrollView.ScrollPosition = (puzzleIndex * GetCellViewSize(ScrollView, 0));
			
			
			currentIndex = getCurrentIndex();
			
			StoreManager.StoreEntryPath.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PuzzleDetail, currentPuzzle.Name, currentIndex, currentIndex));
			updateButtonStates();
		}
	}

	protected override void UpdateForRotation()
	{
		// A rotation reruns setup so the cell size is measured again and the view scrolls back to
		// the current puzzle.
		StartCoroutine(setup());
	}

	private void setupSaleBadge(bool sale)
	{
		if(SaleBadge == null)
		{
			return;
		}

		SaleBadge.transform.parent.gameObject.SetActive(sale);
		if(sale)
		{
			SaleBadge.SetCurrentPack(pack);
		}
	}
	
	public void GetPack()
	{
		// The overlay is popped before the action starts; RESTORE and REDOWNLOAD both call
		// RedownloadPuzzlePack.
		JigsawMenuManager.Instance.PopOverlay();



		switch (getPuzzleMode)
		{
		case GetPuzzleMode.PURCHASE:
			pack.PurchaseItem();

			break;
		case GetPuzzleMode.PURCHASEFREE:
			pack.DownloadFreePack();
			
			break;
		case GetPuzzleMode.REDOWNLOAD:
			pack.RedownloadPuzzlePack();
			
			break;
		case GetPuzzleMode.RESTORE:
			pack.RedownloadPuzzlePack();
			
			break;
		}
	}
}
