using Jigsaw.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the pack tiles: the pack shown (or a generic Store / Upgrade / Create-your-own face in
/// its place), its owned record, and the tap rules shared by the tiles.
/// </summary>
public class PackCellBase : CellBase
{
	public PuzzlePack Pack;

	public bool IsOwnedOrEmbedded;

	public PuzzlesCellType CellType;

	public Button SelectButton;

	public NavigationHelper NavHelper;

	public GenericCell GenericCell;

	public PurchasableItemTagController TagController;

	protected OwnedPuzzlePack _ownedPack;

	private bool prefabDestinationKept;

	private NavigationHelper.NavigationDestination prefabDestination;

	public OwnedPuzzlePack GetOwnedPack()
	{
		return _ownedPack;
	}

	public void InitDataWithCache(PuzzlePack pack, ImageCache cache)
	{
		// The image shown so far goes back to the cache it came from.
		ReleaseImage();
		Pack = pack;
		imageCache = cache;
		_ownedPack = pack.OwnedPack;
		CellType = CellTypeOf(pack);
		RestoreDestination();
		GenericCell.gameObject.SetActive(false);
		DownloadImage.gameObject.SetActive(true);
		LoadData();
	}

	public virtual void InitGeneric(PuzzlesCellType celltype)
	{
		Pack = null;
		_ownedPack = null;
		CellType = celltype;
		RestoreDestination();
		GenericCell.Show(celltype);
		DownloadImage.gameObject.SetActive(false);
		LoadData();
	}

	protected override void LoadData()
	{
		base.LoadData();
		if (Pack != null && imageCache != null)
		{
			imageCacheInfo = imageCache.GetPuzzlePackPreviewImage(Pack, SetImage);
		}
		else
		{
			isLoading = false;
			UpdateLoadingUI();
		}
		UpdateUIStates();
	}

	/// <summary>
	/// The tile's store tag: the pack's (New, Hot, Sale, Free) or, on the Upgrade face, the
	/// upgrade's sale.
	/// </summary>
	public override void UpdateUIStates()
	{
		base.UpdateUIStates();
		TagController.SetData(Pack, CellType, IsOwnedOrEmbedded);
	}

	// Refits the tile's fitters to its size of now.
	protected void UpdateFitters()
	{
		foreach (AspectFitter fitter in GetComponentsInChildren<AspectFitter>())
		{
			fitter.ForceUpdateApsectRatio();
		}
	}

	/// <summary>
	/// True when the tap is handled here: the Store face opens the store, the Upgrade and
	/// Create-your-own faces and a premium-locked pack (for a player without premium) open the
	/// upgrade offer.
	/// </summary>
	protected bool SendNavigationEventAndCheckPremiumState()
	{
		if (CellType == PuzzlesCellType.Store)
		{
			NavHelper.StoreLocation = StoreLocation;
			NavHelper.ResetStoreEntryPath = ResetStoreEntryPath;
			NavHelper.Destination = NavigationHelper.NavigationDestination.Store;
			NavHelper.NavigateToDestination();
			return true;
		}
		if (CellType == PuzzlesCellType.Upgrade || CellType == PuzzlesCellType.CreateYourOwn
			|| (Pack != null && Pack.PremiumLocked && !StoreManager.IsPremiumUnlocked()))
		{
			JigsawMenuManager.Instance.PushOverlay("Overlay_UPGRADE");
			return true;
		}
		return false;
	}

	// Tapping a tile changes its helper's destination; a recycled tile starts again from the
	// prefab's.
	private void RestoreDestination()
	{
		if (NavHelper == null)
		{
			return;
		}
		if (!prefabDestinationKept)
		{
			prefabDestination = NavHelper.Destination;
			prefabDestinationKept = true;
		}
		NavHelper.Destination = prefabDestination;
	}

	private static PuzzlesCellType CellTypeOf(PuzzlePack pack)
	{
		switch (pack.Name)
		{
		case JigsawConstants.SpecialPackNames.SAMPLE_PACK:
			return PuzzlesCellType.SamplePack;
		case JigsawConstants.SpecialPackNames.FREE_ANIMAL:
			return PuzzlesCellType.FreeAnimal;
		case JigsawConstants.SpecialPackNames.FREE_POPULAR:
			return PuzzlesCellType.FreePopular;
		default:
			return pack.GetCellType();
		}
	}
}

/// <summary>
/// The face a pack tile shows in place of a pack: one child object per generic cell type, named
/// after it (Store, Upgrade, CreateYourOwn).
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class GenericCell : MonoBehaviour
{
	public void Show(PuzzlesCellType celltype)
	{
		gameObject.SetActive(true);
		foreach (Transform face in transform)
		{
			face.gameObject.SetActive(face.name == celltype.ToString());
		}
	}

	public void SetInteractiveState(bool interactive)
	{
		GetComponent<CanvasGroup>().alpha = interactive ? 1f : 0.5f;
	}
}
