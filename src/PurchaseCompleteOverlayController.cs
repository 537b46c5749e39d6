/*
 * Presents a single congratulations overlay after a pack purchase. SetPack stores the pack, fills
 * in the image, title and location text, rearranges the buttons and then calls presentView.
 * presentView plays a sound, creates the recommended-packs upsell once, and starts a coroutine
 * that, after a delay, shows the upsell and slides the overlay up by a height worked out from the
 * canvas. Button handlers send an analytics event naming the button before navigating, and the
 * view button first pops back to the main menu when the store is in the panel history. Orientation
 * changes either re-aim the pending slide or move the overlay directly once it has slid.
 */
using System;
using System.Collections;
using Jigsaw.UI;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseCompleteOverlayController : OverlayController
{
  /// <summary>
  /// Number of recommended packs requested for the upsell.
  /// </summary>
  private const int PACKS_TO_RECOMMEND = 6;
  [Header("Puzzle Image")]
  public RawImage PuzzlePackImage;
  [Space(5f)]
  [Header("Text Boxes")]
  public TextMeshProUGUI PuzzleTitleText;
  public TextMeshProUGUI PackLocationText;
  [Space(5f)]
  [Header("Navigation Buttons")]
  public Button GetMorePacksButton;
  public NavigationHelper GetMorePacksNavigationHelper;
  public Button ViewPackButton;
  public NavigationHelper ViewPackNavigationHelper;
  public Button CloseButton;
  public NavigationHelper CloseButtonNavigationHelper;
  [Space(5f)]
  [Header("Upsell Prefab")]
  public UpsellContainer UpsellPrefab;
  private ImageCache imageCache = new ImageCache();
  private PuzzlePack purchasedPack;
  private UpsellContainer upsellOverlay;
  /// <summary>
  /// How far the upsell overlaps the overlay; used as the upsell's tween end offset and subtracted
  /// from the stacked height in calculateNewPosition.
  /// </summary>
  private float upsellOverlap = 30f;
  private UIPosTransitionController PosTransitionController;
  /// <summary>
  /// Set when the slide starts; from then on orientation changes move the overlay directly.
  /// </summary>
  private bool hasAnimated;
  private Vector2 newPosition;
  /// <summary>
  /// Non-null only while presentUpsell is still waiting to start the slide.
  /// </summary>
  private Coroutine animatingToPositionCoroutine;
  public static PurchaseCompleteOverlayController Instance;

  protected override void Awake()
  {
    // Only the first instance registers itself; any later one logs a warning and destroys its own
    // object, and OnDestroy clears Instance only for the registered one.
    if (PurchaseCompleteOverlayController.Instance == null)
    {
      base.Awake();
      PurchaseCompleteOverlayController.Instance = this;
      this.PosTransitionController = this.GetComponent<UIPosTransitionController>();
    }
    else
    {
      Pridedex.Logging.Journal.LogWarning("Attempting to instantiate PurchaseCompleteOverlayController while an instance already exists.");
      UnityEngine.Object.Destroy(this.gameObject);
    }
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    if (PurchaseCompleteOverlayController.Instance != this)
      return;
    PurchaseCompleteOverlayController.Instance = null;
  }

  public void SetPack(PuzzlePack pack)
  {
    // The pack is stored first because each of the following steps reads purchasedPack.
    this.purchasedPack = pack;
    this.setPuzzleImage();
    this.setTitleText();
    this.setLocationText();
    this.setButtonConfiguration();
    this.presentView();
  }

  private void setPuzzleImage()
  {
    // The image arrives through a callback, possibly after the view is shown; a null texture
    // leaves the current image in place.
    this.imageCache.GetPuzzlePackPreviewImage(this.purchasedPack, tex =>
   {
     if (tex == null)
       return;
     this.PuzzlePackImage.texture = tex;
   });
  }

  private void setTitleText() => this.PuzzleTitleText.text = this.purchasedPack.DisplayName;

  private void setLocationText()
  {
    this.PackLocationText.text = string.Format("You can find it under '{0}'.", this.purchasedPack.IsFree ? "Free Puzzles" : "My Puzzles");
  }

  private void setButtonConfiguration()
  {
    this.GetMorePacksButton.gameObject.SetActive(false);
    RectTransform viewPackRect = this.ViewPackButton.GetComponent<RectTransform>();
    // The hidden Get More button leaves the view button to be shifted left by half its anchor
    // width, e.g. anchors 0.5 to 0.9 (width 0.4) become 0.3 to 0.7.
    float anchorWidth = viewPackRect.anchorMax.x - viewPackRect.anchorMin.x;
    viewPackRect.anchorMin = new Vector2(viewPackRect.anchorMin.x - anchorWidth / 2f, viewPackRect.anchorMin.y);
    viewPackRect.anchorMax = new Vector2(viewPackRect.anchorMax.x - anchorWidth / 2f, viewPackRect.anchorMax.y);
    this.ViewPackButton.transform.localPosition = Vector3.zero;
    // The hidden button's navigation helper is still given the pack's ID and name.
    this.GetMorePacksNavigationHelper.StoreLocation.ID = this.purchasedPack.ID;
    this.GetMorePacksNavigationHelper.StoreLocation.Name = this.purchasedPack.DisplayName;
  }

  private void presentView()
  {
    AudioManager.Instance.PlaySoundEffect("PuzzleStorePurchaseComplete");
    RectTransform overlayRect = this.GetComponent<RectTransform>();
    // The overlay is reset to the origin so the slide always starts from the same place.
    overlayRect.anchoredPosition = Vector2.zero;
    // The upsell is created only once, kept hidden until the coroutine shows it, and filled with
    // PACKS_TO_RECOMMEND paid-download recommendations requested for this pack's ID.
    if (this.upsellOverlay == null)
    {
      this.upsellOverlay = UnityEngine.Object.Instantiate<UpsellContainer>(this.UpsellPrefab, this.transform);
      this.upsellOverlay.gameObject.SetActive(false);
      this.upsellOverlay.Initialize(UnitySingleton<PuzzlePackManager>.Instance.GetRecommendedPacks(PuzzleType.PaidDownload, this.purchasedPack.ID, PACKS_TO_RECOMMEND), -1, "You may also like:", string.Empty, 45f, this.OnMarqueeClicked, this.OnPackClicked, null);
    }
    // calculateNewPosition reads the upsell's size, so the upsell has to exist before this point;
    // the slide ends riseY above the start.
    float riseY = this.calculateNewPosition().y;
    this.newPosition = new Vector2(overlayRect.anchoredPosition.x, overlayRect.anchoredPosition.y + riseY);
    this.PosTransitionController.StartVector = overlayRect.anchoredPosition;
    this.PosTransitionController.EndVector = new Vector2(this.PosTransitionController.StartVector.x, this.PosTransitionController.StartVector.y + riseY);
    this.animatingToPositionCoroutine = this.StartCoroutine(this.presentUpsell());
  }

  private IEnumerator presentUpsell(float waitDuration = 1f)
  {
    // Waits one second by default before showing the upsell.
    yield return new WaitForSeconds(waitDuration);
    this.upsellOverlay.StoreLocation.location = JigsawAnalytics.LocationNames.EndPurchaseRecommendedPack;
    this.upsellOverlay.MarqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndPurchaseRecommendedMarquee;
    this.upsellOverlay.SetTweenEndPosition(new Vector2(0.0f, this.upsellOverlap));
    this.upsellOverlay.gameObject.SetActive(true);
    this.upsellOverlay.PlayShowAnim();
    this.PosTransitionController.PlayTransition(true);
    this.hasAnimated = true;
    // Clearing the handle marks the wait as over, so orientation changes now reposition directly.
    this.animatingToPositionCoroutine = null;
  }

  private void OnMarqueeClicked(CellBase cellBase)
  {
    StoreMarqueeCell storeMarqueeCell = cellBase as StoreMarqueeCell;
    // The overlay is popped before the cell acts, and the cell is taken to be a StoreMarqueeCell.
    JigsawMenuManager.Instance.PopOverlay();
    storeMarqueeCell.DefaultMarqueeClicked();
  }

  private void OnPackClicked(CellBase cellBase)
  {
    JigsawMenuManager.Instance.PopOverlay();
    StoreCategoryPuzzlePackCell puzzlePackCell = cellBase as StoreCategoryPuzzlePackCell;
    puzzlePackCell.DefaultPreviewPuzzlePack();
  }

  public override void OrientationChangedFromRotation()
  {
    base.OrientationChangedFromRotation();
    bool reposition = false;
    // After the slide the position is recomputed for the new canvas size; while the coroutine is
    // still waiting, the slide it will play is aimed at that position instead.
    if (this.hasAnimated)
      reposition = true;
    else if (this.animatingToPositionCoroutine != null)
    {
      this.PosTransitionController.EndVector = this.calculateNewPosition();
    }
    if (!reposition)
      return;
    // The new position is applied directly, without animating.
    this.GetComponent<RectTransform>().anchoredPosition = this.calculateNewPosition();
  }

  public void SharePurchase()
  {
    AnalyticsManager.SendEvent(new PackPurchasedShareClickedEvent(this.purchasedPack.ID));
    // The pack's ID and a fixed 1 fill the two query values of the share link.
    string shareUrl = string.Format("https://www.share.example/sharing/jps.php?pid={0}&iid={1}", this.purchasedPack.ID, 1);
    SocialSharingManager.Share(this.PuzzlePackImage.texture as Texture2D, "I love this game!", "I love this game!", "<a href=" + shareUrl + ">Take a look at this puzzle pack I got by playing Jigsaw Puzzle. Tap to play!</a>");
  }

  public void CloseButtonPressed()
  {
    this.buttonPressed(this.CloseButton);
    this.CloseButtonNavigationHelper.NavigateToDestination();
  }

  public void GetMorePacksButtonPressed()
  {
    this.buttonPressed(this.GetMorePacksButton);
    this.GetMorePacksNavigationHelper.NavigateToDestination();
  }

  public void ViewPackButtonPressed()
  {
    this.buttonPressed(this.ViewPackButton);
    this.goToViewLocation();
  }

  private void buttonPressed(Button buttonPressed)
  {
    string displayedButtonName = string.Empty;
    if (buttonPressed == this.CloseButton)
      displayedButtonName = "Close";
    else if (buttonPressed == this.ViewPackButton)
      displayedButtonName = "My Puzzles";
    else if (buttonPressed == this.GetMorePacksButton)
      displayedButtonName = "Get More Puzzles";
    else
      displayedButtonName = "Unknown";
    // Each press records which button was used together with the pack's ID, name, purchase ID,
    // price, store tag and sort order.
    AnalyticsManager.SendEvent(new PurchaseCongratulationsScreen(displayedButtonName, this.purchasedPack.ID.ToString(), this.purchasedPack.Name, this.purchasedPack.GetInAppPurchaseID(), this.purchasedPack.Price, this.purchasedPack.StoreTag, this.purchasedPack.SortOrder, string.Empty));
  }

  private void goToViewLocation()
  {
    JigsawMenuManager instance = JigsawMenuManager.Instance;
    if (instance == null)
      return;
    // From the store, the menu first pops back to the main menu and runs navigate afterwards;
    // otherwise navigate runs at once.
    if (this.isInStore())
      instance.PopToPanel("Panel_MAIN_MENU", 1, this.navigate);
    else
      this.navigate();
  }

  private void navigate()
  {
    JigsawMenuManager instance = JigsawMenuManager.Instance;
    if (instance == null)
      return;
    // Free packs open the free puzzles list and others open My Puzzles, matching the text set in
    // setLocationText.
    SeeAllController.CurrentSeeAllType = !this.purchasedPack.IsFree ? SeeAllController.PackageType.MY_PUZZLES : SeeAllController.PackageType.FREE_PUZZLES;
    this.ViewPackNavigationHelper.NavigateToDestination();
    // The overlay is popped only after navigation has started.
    instance.PopOverlay();
  }

  private bool isInStore()
  {
    bool inStore = false;
    JigsawMenuManager instance = JigsawMenuManager.Instance;
    if (instance != null)
      inStore = instance.IsPanelInHistory("Panel_STORE");
    return inStore;
  }

  private Vector2 calculateNewPosition()
  {
    float canvasHeight = this.GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect.height;
    RectTransform upsellRect = this.upsellOverlay.GetComponent<RectTransform>();
    AspectFitter upsellAspectFitter = upsellRect.GetComponent<AspectFitter>();
    RectTransform overlayRect = this.GetComponent<RectTransform>();
    // The upsell's height is the overlay width divided by its aspect ratio, e.g. canvas 1000,
    // overlay 400 high and 300 wide, aspect 1.5: upsell 200, spare 1000 − (400 + 200 − 30) = 430,
    // offset 322.5, y = 500 − 322.5 − 200 = −22.5.
    float spareHeight = canvasHeight - (overlayRect.rect.height + overlayRect.rect.width / upsellAspectFitter.AspectRatio - this.upsellOverlap);
    float spareOffset = spareHeight * 0.75f;
    float y = canvasHeight / 2f - spareOffset - overlayRect.rect.height / 2f;
    return new Vector2(0.0f, y);
  }
}
