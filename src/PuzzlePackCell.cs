/*
 * A puzzle-pack tile that shows a pack's ownership, download and completion state, and acts on
 * taps: it opens the store, starts a download, unzips a stored zip, or navigates into the pack.
 * UpdateUIStates redraws every visual part from Pack, _ownedPack and isDeleteMode. LoadData
 * attaches the tile as listener to any running download for its pack, and the download callbacks
 * redraw it. PackSelected sets forceUnzipAfterDownload, which OnDownloadSuccesss reads to decide
 * whether to unzip and navigate. Deletion runs in order: DeletePack's dialog, then
 * PreDeleteCheckForInProgressPuzzles, then ConfirmDeletePack, which ends by calling
 * PackDeleteCallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PuzzlePackCell : PackCellBase, IDownloadListener
{
	public Button DeleteButton;

	/// <summary>
	/// Filled from 0 to 1 by download progress; reset to 0 at Start, on success, on failure and
	/// whenever a progress tick arrives while the pack is not Downloading.
	/// </summary>
	public Image DownloadProgressBar;

	public TextMeshProUGUI progressText;

	public Sprite RedRibbon;

	public Sprite YellowRibbon;

	public GameObject ShopIcon;

	public Image CloudImage;

	public Image CompletedImage;

	public Image DownloadedImage;

	public Animator DeletionAnimator;

	/// <summary>
	/// Invoked with this tile at the end of ConfirmDeletePack without a null check, so it must be
	/// assigned before a deletion can be confirmed.
	/// </summary>
	public Action<PuzzlePackCell> PackDeleteCallback;

	public bool Used;

	private ImageCacheInfo cacheImageInfo;

	/// <summary>
	/// The download this tile is registered on as listener; cleared on disable, on a pack-less
	/// load, and when the download succeeds or fails.
	/// </summary>
	private DownloadAbstract download;

	public bool isDeleteMode;

	/// <summary>
	/// True only for packs that are not start-free, so a finished download also unzips the pack and
	/// navigates into it; start-free packs just redraw.
	/// </summary>
	private bool forceUnzipAfterDownload;

	public bool aspectratiofitterremoved;

	protected void Awake()
	{
		// Falls back to the sprite the ribbon image starts with, so UpdateRibbon never assigns a
		// null sprite to free packs.
		if (YellowRibbon == null)
		{
			YellowRibbon = DownloadedImage.sprite;
		}
	}

	protected override void Start()
	{
		DownloadProgressBar.fillAmount = 0f;
		base.Start();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Unregistering stops a disabled tile from receiving progress and result callbacks.
		if (download != null)
		{
			download.UnregisterDownloadListener(this);
			download = null;
		}
	}

	protected override void LoadData()
	{
		if (Pack != null)
		{
			// Streaming-asset and embedded packs have no owned record, so _ownedPack stays null
			// for them and every status check below skips them.
			if (_ownedPack == null && !Pack.IsStreamingAssetPuzzle() && !Pack.IsEmbeddedPuzzlePack())
			{
				_ownedPack = UnitySingleton<PuzzlePackManager>.Instance.GetOwnedPuzzle(Pack.ID);
			}
			// Picks up a download that is already under way, for example one started before this
			// tile was recycled, so progress keeps showing; the one of the pack shown before is let go.
			if (download != null)
			{
				download.UnregisterDownloadListener(this);
			}
			// The download is looked up by the same pack file name that PackSelected uses for the
			// zip path.
			download = UnitySingleton<DownloadManager>.Instance.GetDownload(PuzzlePack.PuzzlePackFilenameGenerator(Pack.ID));
			if (download != null)
			{
				download.RegisterDownloadListener(this);
			}
		}
		else
		{
			if (download != null)
			{
				download.UnregisterDownloadListener(this);
				download = null;
			}
			isLoading = false;
		}
		base.LoadData();
	}

	public override void UpdateUIStates()
	{
		base.UpdateUIStates();
		UpdateDeleteMode();
		UpdateCloudDownloadState();
		UpdateDisabledMode();
		UpdateRibbon();
		UpdateShopIcon();
		UpdateCompletedState();
		UpdateFitters();
	}

	private void UpdateRibbon()
	{
		// Ribbon needs both owned-or-embedded and an owned record in Downloaded_Zipped status; an
		// embedded pack with no owned record gets none. Free packs show yellow, others red.
		bool showRibbon = IsOwnedOrEmbedded;
		if (_ownedPack != null)
		{
			showRibbon &= _ownedPack.DownloadStatus == PackDownloadStatus.Downloaded_Zipped;
		}
		else
		{
			showRibbon = false;
		}
		if (showRibbon)
		{
			if (Pack.IsFree)
			{
				DownloadedImage.sprite = YellowRibbon;
			}
			else
			{
				DownloadedImage.sprite = RedRibbon;
			}
		}
		DownloadedImage.gameObject.SetActive(showRibbon);
	}

	private void UpdateCompletedState()
	{
		// Embedded and streaming packs show their count unless premium-locked while premium is not
		// unlocked; other packs need Downloaded or Downloaded_Zipped status. With no owned record
		// the IsOwnedOrEmbedded value stands.
		bool showProgress = IsOwnedOrEmbedded;
		if (Pack != null)
		{
			if (Pack.IsEmbeddedPuzzlePack() || Pack.IsStreamingAssetPuzzle())
			{
				if (!StoreManager.IsPremiumUnlocked() && Pack.PremiumLocked)
				{
					showProgress = false;
				}
				else
				{
					showProgress = true;
				}
			}
			else if (_ownedPack != null)
			{
				showProgress &= (_ownedPack.DownloadStatus == PackDownloadStatus.Downloaded || _ownedPack.DownloadStatus == PackDownloadStatus.Downloaded_Zipped);
			}
		}
		else
		{
			showProgress = false;
		}
		progressText.transform.parent.gameObject.SetActive(showProgress);
		if (showProgress)
		{
			int numberCompleted = UnitySingleton<PuzzlePackManager>.Instance.GetNumberCompleted(Pack);
			// The completed badge appears only when every puzzle is done, for example 12 of 12
			// gives the badge and the text "12 / 12".
			CompletedImage.gameObject.SetActive(numberCompleted == Pack.Count);
			progressText.text = numberCompleted + " / " + Pack.Count;
		}
		else
		{
			CompletedImage.gameObject.SetActive(false);
		}
	}

	private void UpdateDisabledMode()
	{
		// Disabled in delete mode, or while the owned status is anything but Downloaded,
		// Downloaded_Zipped, FreeDeleted or Deleted, such as during a download.
		bool disabled = false;
		if (isDeleteMode)
		{
			disabled = true;
		}
		else if (_ownedPack != null && _ownedPack.DownloadStatus != PackDownloadStatus.Downloaded && _ownedPack.DownloadStatus != PackDownloadStatus.Downloaded_Zipped && _ownedPack.DownloadStatus != PackDownloadStatus.FreeDeleted && _ownedPack.DownloadStatus != PackDownloadStatus.Deleted)
		{
			disabled = true;
		}
		Color tint = Color.white;
		if (disabled)
		{
			tint.a = 0.5f;
			// In delete mode an owned pack stays fully opaque while still non-interactive; an
			// unowned pack fades to half alpha.
			if (_ownedPack != null && isDeleteMode)
			{
				tint.a = 1f;
			}
		}
		else
		{
			tint.a = 1f;
		}
		if (DownloadImage != null && SelectButton != null && SelectButton.image != null)
		{
			DownloadImage.color = tint;
			SelectButton.image.color = tint;
		}
		SelectButton.interactable = !disabled;
		base.GenericCell.SetInteractiveState(!disabled);
	}

	private void UpdateCloudDownloadState()
	{
		// The cloud shows only for a downloadable owned pack whose status is Deleted.
		bool active = false;
		if (Pack == null)
		{
			active = false;
		}
		else if (Pack.IsStreamingAssetPuzzle() || Pack.IsEmbeddedPuzzlePack())
		{
			active = false;
		}
		else if (_ownedPack == null)
		{
			active = false;
		}
		else
		{
			active = (_ownedPack.DownloadStatus == PackDownloadStatus.Deleted);
		}
		CloudImage.gameObject.SetActive(active);
	}

	private void UpdateShopIcon()
	{
		ShopIcon.SetActive(!IsOwnedOrEmbedded);
	}

	private bool AllowDeletion()
	{
		// Deletion is offered only for owned downloadable packs in Downloaded, Downloaded_Zipped
		// or Deleted status; FreeDeleted is excluded.
		if (Pack == null || Pack.IsStreamingAssetPuzzle() || Pack.IsEmbeddedPuzzlePack())
		{
			return false;
		}
		if (_ownedPack == null)
		{
			return false;
		}
		if (_ownedPack.DownloadStatus != PackDownloadStatus.Downloaded && _ownedPack.DownloadStatus != PackDownloadStatus.Downloaded_Zipped && _ownedPack.DownloadStatus != PackDownloadStatus.Deleted)
		{
			return false;
		}
		return true;
	}

	private void UpdateDeleteMode()
	{
		bool showDelete = isDeleteMode && AllowDeletion();
		DeleteButton.gameObject.SetActive(showDelete);
		// The parameter is set only on an animator active in the hierarchy; leaving delete mode
		// also disables it and resets the rotation, so no tilt left by the animation remains.
		if (DeletionAnimator.gameObject.activeInHierarchy)
		{
			DeletionAnimator.SetBool("DeletionMode", showDelete);
		}
		DeletionAnimator.enabled = showDelete;
		if (!showDelete)
		{
			RectTransform deletionRect = DeletionAnimator.GetComponent<RectTransform>();
			deletionRect.localRotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// Redraws only the delete and disabled parts, which are the ones that read isDeleteMode.
	/// </summary>
	public void ToggleDeleteMode(bool deleteMode)
	{
		isDeleteMode = deleteMode;
		UpdateDeleteMode();
		UpdateDisabledMode();
	}

	public void PackSelected()
	{
		if (SendNavigationEventAndCheckPremiumState())
		{
			return;
		}
		// A pack the player does not have opens its store details page instead of the pack.
		if (!IsOwnedOrEmbedded)
		{
			CurrentPuzzleData.StorePreviewPuzzlePack = Pack;
			NavHelper.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.MainMenuButton;
			NavHelper.Destination = NavigationHelper.NavigationDestination.PuzzlePackDetails;
			NavHelper.NavigateToDestination();
			return;
		}
		NavHelper.StoreLocation.SetData(JigsawAnalytics.LocationNames.None, string.Empty, -1, -1);
		// The three free cell types share the SamplePack destination; any other cell type keeps
		// whatever Destination was set before.
		switch (CellType)
		{
		case PuzzlesCellType.JigsawTour:
			NavHelper.Destination = NavigationHelper.NavigationDestination.JigsawTour;
			break;
		case PuzzlesCellType.SamplePack:
			NavHelper.Destination = NavigationHelper.NavigationDestination.SamplePack;
			break;
		case PuzzlesCellType.FreeAnimal:
			NavHelper.Destination = NavigationHelper.NavigationDestination.SamplePack;
			break;
		case PuzzlesCellType.FreePopular:
			NavHelper.Destination = NavigationHelper.NavigationDestination.SamplePack;
			break;
		case PuzzlesCellType.Tournament:
			NavHelper.Destination = NavigationHelper.NavigationDestination.TournamentPack;
			break;
		}
		// The current pack is set before any navigation, including navigation deferred until after
		// an unzip or download.
		CurrentPuzzleData.SetCurrentPack(null, Pack, CellType == PuzzlesCellType.Tournament);
		if (!Pack.PuzzlePackResourcesLoaded())
		{
			// With no zip in persistent data the pack is downloaded; with one, it is unzipped
			// behind a loading indicator and navigation follows in the callback.
			string path = Application.persistentDataPath + "/PuzzlePackZip/" + PuzzlePack.PuzzlePackFilenameGenerator(Pack.ID);
			if (!File.Exists(path))
			{
				// Start-free packs send a download event and do not open after the download; other
				// packs unzip and open once it completes.
				if (Pack.IsStartFree())
				{
					AnalyticsManager.SendEvent(new DownloadFreePuzzleEvent(Pack));
					forceUnzipAfterDownload = false;
				}
				else
				{
					forceUnzipAfterDownload = true;
				}
				download = Pack.DownloadPack(string.Empty, false);
				download.RegisterDownloadListener(this);
			}
			else
			{
				Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(true);
				UnitySingleton<DownloadManager>.Instance.UnzipPuzzlePack(_ownedPack, delegate
				{
					Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(false);
					NavHelper.NavigateToDestination();
				});
			}
		}
		else
		{
			NavHelper.NavigateToDestination();
		}
	}

	public void DeletePack()
	{
		GameObject go = Jigsaw.UI.JigsawMenuManager.Instance.PushOverlay("Overlay_YES_NO_DIALOG", true, string.Empty);
		YesNoDialogController dialog = go.GetComponent<YesNoDialogController>();
		dialog.SetTitleText("Delete Puzzle Pack?");
		dialog.SetBodyText(string.Format("Are you sure you want to delete the puzzle pack, {0}?", Pack.Name));
		dialog.SetConfirmButtonText("Delete");
		dialog.ConfirmAction = PreDeleteCheckForInProgressPuzzles;
	}

	public void PreDeleteCheckForInProgressPuzzles()
	{
		List<PuzzleData> puzzleDataManifest = UnitySingleton<PuzzleDataManager>.Instance.GetPuzzleDataManifest();
		if (puzzleDataManifest != null)
		{
			for (int i = 0; i < puzzleDataManifest.Count; i++)
			{
				// The first in-progress puzzle from this pack's downloaded files raises a second
				// warning dialog and stops the scan; with no match the pack is deleted at once.
				if (!puzzleDataManifest[i].IsEmbeddedPuzzle && !puzzleDataManifest[i].IsStreamingAssetPuzzle && puzzleDataManifest[i].PuzzlePackID == Pack.ID)
				{
					GameObject go = Jigsaw.UI.JigsawMenuManager.Instance.PushOverlay("Overlay_YES_NO_DIALOG", true, string.Empty);
					YesNoDialogController dialog = go.GetComponent<YesNoDialogController>();
					dialog.SetTitleText("Delete In-Progress Game?");
					dialog.SetBodyText(string.Format("You have one or more games in-progress with this puzzle pack.\nDeleting this pack will also delete your in-progress games."));
					dialog.SetConfirmButtonText("Delete");
					dialog.ConfirmAction = ConfirmDeletePack;
					return;
				}
			}
		}
		ConfirmDeletePack();
	}

	public void ConfirmDeletePack()
	{
		// Matching puzzles are gathered first and deleted in a second loop, so the manifest scan
		// is finished before any deletion call.
		List<PuzzleData> packPuzzles = new List<PuzzleData>();
		List<PuzzleData> puzzleDataManifest = UnitySingleton<PuzzleDataManager>.Instance.GetPuzzleDataManifest();
		if (puzzleDataManifest != null)
		{
			for (int i = 0; i < puzzleDataManifest.Count; i++)
			{
				if (!puzzleDataManifest[i].IsEmbeddedPuzzle && !puzzleDataManifest[i].IsStreamingAssetPuzzle && puzzleDataManifest[i].PuzzlePackID == Pack.ID)
				{
					packPuzzles.Add(puzzleDataManifest[i]);
				}
			}
			for (int j = 0; j < packPuzzles.Count; j++)
			{
				UnitySingleton<PuzzleDataManager>.Instance.DeletePuzzleInProgress(packPuzzles[j]);
			}
		}
		// _ownedPack is not null-checked here; the delete button is only shown when AllowDeletion
		// found an owned record.
		_ownedPack.DeletePack();
		DataVar<string> lastPlayedPuzzle = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME, true);
		// If the last-played value no longer names an existing file, it falls back to the last
		// manifest entry's PuzzleID, or to empty when the manifest is null or empty.
		if (!File.Exists(lastPlayedPuzzle.Value))
		{
			if (puzzleDataManifest != null && puzzleDataManifest.Count > 0)
			{
				lastPlayedPuzzle.Value = puzzleDataManifest[puzzleDataManifest.Count - 1].PuzzleID;
			}
			else
			{
				lastPlayedPuzzle.Value = string.Empty;
			}
		}
		PackDeleteCallback(this);
	}

	private void finishedDeletingPack()
	{
	}

	public void OnDownloadProgress(float argProgress)
	{
		// Each tick while Downloading re-runs UpdateDisabledMode, which keeps the tile faded and
		// non-interactive until the status changes.
		if (_ownedPack.DownloadStatus == PackDownloadStatus.Downloading)
		{
			if (DownloadProgressBar != null)
			{
				UpdateDisabledMode();
				DownloadProgressBar.fillAmount = argProgress;
			}
		}
		else if (DownloadProgressBar != null)
		{
			DownloadProgressBar.fillAmount = 0f;
		}
	}

	public void OnDownloadSuccesss(DownloadAbstract argDownload, DownloadResult argResult, byte[] argData)
	{
		// The UI is redrawn before the download is cleared and the bar reset; the unzip below runs
		// at most once because the flag is cleared first.
		UpdateUIStates();
		download = null;
		if (DownloadProgressBar != null)
		{
			DownloadProgressBar.fillAmount = 0f;
		}
		if (forceUnzipAfterDownload)
		{
			forceUnzipAfterDownload = false;
			Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(true);
			UnitySingleton<DownloadManager>.Instance.UnzipPuzzlePack(_ownedPack, delegate
			{
				Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(false);
				NavHelper.NavigateToDestination();
			});
		}
	}

	public void OnDownloadFailure(DownloadAbstract argDownload, DownloadResult argResult, string argMessage)
	{
		download = null;
		UpdateUIStates();
		DownloadProgressBar.fillAmount = 0f;
	}
}
