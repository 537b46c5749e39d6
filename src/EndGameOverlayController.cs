using PrideDex.LazyLayout;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using Pridedex.Logging;

/// <summary>
/// This is the EndGameOverlayController.
/// This class controls the screen the user sees after completing a puzzle. 
/// </summary>
public class EndGameOverlayController : OverlayController
{
    public RawImage PuzzleIMage;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI DescText;
    public Button ShareButon;

    public FadeImageTransitionController ExitButonFader;
    public FadeCanvasTransitionController HeaderFader;
    public UIScaleTransitionController ShareScaler;
    public FadeTextTransitionController TapContinueFader;
    public FadeTextTransitionController DescFader;

    public UpsellContainer UpsellPrefab;

    private Puzzle curPuzzle;
    private PuzzleData curPuzzleData;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    private UIPosTransitionController positionTweener;
    private UISizeTransitionController sizeTweener;
    private FadeTransitionController fadeTweener;

    private UpsellContainer upsellOverlay;
    private int upsellMarqueePackId = -1;
    private List<int> upSellPackIDs = new List<int>();

    public float FullImageWaitTime = 10.0f;
    public float TapContinueShowTime = 2.0f;

    private int prevStage;
    private int curStage;

    //stage 0 == incomplete
    //stage 1 == pic shown

    private const float AspectRatio = .92f;

    private float sharebuttonScaleFactor = 1;

    private LocationNode storeLocation = new LocationNode();
    private LocationNode marqueeStoreLocation = new LocationNode();

    /// <summary>
    /// Caches the animation tweeners and the canvas group for use later
    /// </summary>
    protected override void Awake()
    {
        this.positionTweener = this.GetComponent<UIPosTransitionController>();
        this.sizeTweener = this.GetComponent<UISizeTransitionController>();
        this.fadeTweener = this.GetComponent<FadeTransitionController>();

        this.canvasGroup = this.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Calls base and loads data.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        this.loadData();
    }

    /// <summary>
    /// loads data. 
    /// </summary>
    public override void loadData()
    {
        base.loadData();

        this.TransitionCreate(null);
    }

    /// <summary>
    /// Transitions the create.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public override void TransitionCreate(System.Action<UIView> callback)
    {
        this.CalculateTarget();
        // Snapping both tweeners to progress 1.0 puts the panel straight at the stage-0 target
        // before stage 1 starts, so the first visible move begins from the computed layout.
        this.positionTweener.UpdateTransition(1.0f);
        this.sizeTweener.UpdateTransition(1.0f);
        // Stage 1 is entered directly. Stage 0 is only the starting value of curStage and is never
        // re-entered.
        this.TransitionToStage(1);
    }

    /// <summary>
    /// Initializes the text and images on this display.
    /// </summary>
    /// <param name="puzzleTexture">Texture.</param>
    /// <param name="timeText">Time text.</param>
    /// <param name="puzzle">Puzzle.</param>
    /// <param name="puzzleData">Puzzle data.</param>
    public void Initialize(Texture puzzleTexture, string timeText, Puzzle puzzle, PuzzleData puzzleData)
    {
        this.PuzzleIMage.texture = puzzleTexture;
        this.TimeText.text = timeText;
        this.curPuzzle = puzzle;

        if (this.curPuzzle != null)
        {
            this.DescText.text = this.curPuzzle.Description;
            // The marquee defaults to the pack of the solved puzzle. Custom and paid types clear
            // it to -1 below.
            this.upsellMarqueePackId = this.curPuzzle.PuzzlePackId;
        }
        else 
        {
            this.upsellMarqueePackId = puzzleData.PuzzlePackID;
            if (string.IsNullOrEmpty(puzzleData.Desc))
            {
                this.DescText.text = string.Empty;
            }
            else
            {
                this.DescText.text = puzzleData.Desc;
            }
        }

        this.curPuzzleData = puzzleData;
        this.rectTransform = this.GetComponent<RectTransform>();
        PuzzleType type = puzzleData.GetPuzzleType();
        // Asks for up to three recommended packs, based on the puzzle type and its own pack id.
        this.upSellPackIDs = UnitySingleton<PuzzlePackManager>.Instance.GetRecommendedPacks(type,  puzzleData.PuzzlePackID, 3);

        switch (type)
        {
        case PuzzleType.Custom:
            storeLocation.location = JigsawAnalytics.LocationNames.EndGameCustomRecommendedPack;
            marqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndGameCustomMarquee;
            // -1 means no marquee pack, so custom puzzles get only recommended packs.
            this.upsellMarqueePackId = -1; //for the reccomended packs
            break;
        case PuzzleType.DailyFree:
            storeLocation.location = JigsawAnalytics.LocationNames.EndGameDailyRecommendedPack;
            marqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndGameDailyMarquee;
            break;
        case PuzzleType.EmbeddedFree:
            storeLocation.location = JigsawAnalytics.LocationNames.EndGameDailyRecommendedPack;
            marqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndGameDailyMarquee;
            break;
        case PuzzleType.FreeDownload:
            storeLocation.location = JigsawAnalytics.LocationNames.EndGameDailyRecommendedPack;
            marqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndGameDailyMarquee;
            break;
        case PuzzleType.PaidDownload:
            storeLocation.location = JigsawAnalytics.LocationNames.EndGamePaidRecommendedPack;
            marqueeStoreLocation.location = JigsawAnalytics.LocationNames.EndGamePaidMarquee;
            // Paid puzzles also drop the marquee pack id, so no marquee pack is passed to the
            // upsell for them.
            this.upsellMarqueePackId = -1; //for the reccomended packs
            break;
        }
    }

    /// <summary>
    /// Transitions to stage.
    /// </summary>
    /// <param name="stageNo">Stage no.</param>
    private void TransitionToStage(int stageNo)
    {
        if (stageNo == 0)
        {
            Journal.LogError(this, " Should never go to stage 0 from other states");
        }

        // Input stays off until TransitionEnd or OnShareShown2Done turns it back on, so taps
        // during a tween cannot start another stage change.
        this.canvasGroup.interactable = false;

        this.prevStage = this.curStage;
        this.curStage = stageNo;

        // Must run after curStage is updated, because CalculateTarget picks end vectors by the new
        // stage.
        this.CalculateTarget();

        //reset any objects
        this.TapContinueFader.StopTransition(true);
        this.DescFader.StopTransition(true);
        this.DescFader.SetAlpha(1.0f);
        this.HeaderFader.StopTransition(true);
        this.HeaderFader.gameObject.SetActive(false);
        this.TapContinueFader.gameObject.SetActive(false);
        this.DescText.gameObject.SetActive(true);
        this.ShareButon.gameObject.SetActive(false);

        if (this.curStage == 2)
        {
            this.HeaderFader.gameObject.SetActive(true);
            this.HeaderFader.PlayTransition(true, 0);
        }

        if (this.curStage == 1)
        {
            if (this.upsellOverlay != null)
            {
                this.upsellOverlay.gameObject.SetActive(false);
            }

            // Header and exit button are made invisible at once in stage 1. They are only faded
            // back in during stage 2.
            this.HeaderFader.CanvasGroupToFade.alpha = 0;
            this.ExitButonFader.ImageToFade.color = new Color(1, 1, 1, 0);
            // Starts the loop of description fade, tap-to-continue prompt and description again.
            // OnChangeStage cancels it by method name.
            this.Invoke("PromptTapToContinue", this.FullImageWaitTime);
        }

        // Only the size tween reports completion. The position tween uses the same duration, so
        // both finish together.
        this.sizeTweener.PlayTransition(true, 0, this.TransitionEnd);
        this.positionTweener.PlayTransition(true, 0);
    }

    /// <summary>
    /// Gets the size for stage 1 (picture shown)
    /// </summary>
    /// <returns>The stage1 size.</returns>
    private Vector2 GetStage1Size()
    {
        //factor in missing area from ad
        Vector2 endVector = LazyLayoutController.Instance.GetCanvasSize();

        // Portrait keeps full width and derives height. With width 1080, height is 1080 / 0.92,
        // about 1174.
        if (LazyLayoutController.IsPortrait())
        {
            endVector.y = endVector.x / AspectRatio;
        }
        else
        {
            // Landscape first subtracts the loaded ad height, then derives width from the
            // remaining height. This keeps the 0.92 aspect ratio.
            endVector.y -= UnitySingleton<AdManager>.Instance.LoadedAdHeightInPixels();
            endVector.x = endVector.y * AspectRatio;
        }

        return endVector;
    }

    /// <summary>
    /// Calculates the target that the stage should shrink to, 
    /// </summary>
    private void CalculateTarget()
    {
        //Resize based on resolutions
        Vector2 panelSize = LazyLayoutController.Instance.GetCanvasSize();
        // Tweens always start from the current rect, so a retarget mid-animation continues from
        // where the panel is.
        this.positionTweener.StartVector = this.rectTransform.anchoredPosition;
        this.sizeTweener.StartVector = this.rectTransform.sizeDelta;
        switch (this.curStage)
        {
        case 0:
            //shrink to partial size
            this.sizeTweener.EndVector *= 0.6f;
            this.positionTweener.EndVector = new Vector2(0, 0);
            this.sizeTweener.Duration = 1.0f;
            this.positionTweener.Duration = 1.0f;
            break;
        case 1:
            this.sizeTweener.EndVector = GetStage1Size();
            // Shifting up by half the ad height centres the picture in the area left above the ad.
            this.positionTweener.EndVector = new Vector2(0, UnitySingleton<AdManager>.Instance.LoadedAdHeightInPixels() * 0.5f);
            this.sizeTweener.Duration = 0.4f;
            this.positionTweener.Duration = 0.4f;
            break;
        case 2:
            this.sizeTweener.EndVector = GetStage1Size();
            if (LazyLayoutController.IsTablet())
            {
                sharebuttonScaleFactor = 0.9f;
                if (LazyLayoutController.IsPortrait())
                {
                    this.sizeTweener.EndVector *= 0.65f;
                    // Centres the shrunk image in the top half of the free space, then raises it
                    // by 15% of its own height to leave room below for the upsell. With panel
                    // height 2000 and image 800, the offset is 600 - 120 = 480.
                    this.positionTweener.EndVector = new Vector2(0, (panelSize.y - sizeTweener.EndVector.y) * 0.5f - (sizeTweener.EndVector.y * 0.15f));
                }
                else
                {
                    this.sizeTweener.EndVector *= 0.6f;
                    this.positionTweener.EndVector = new Vector2(0, (panelSize.y - sizeTweener.EndVector.y) * 0.5f - (sizeTweener.EndVector.y * 0.15f));
                }
            }
            else
            {
                sharebuttonScaleFactor = 1;
                this.sizeTweener.EndVector *= 0.85f;
                // Phones shrink less, to 85%, and lift the image by 10% of its height.
                this.positionTweener.EndVector = new Vector2(0, (panelSize.y - sizeTweener.EndVector.y) * 0.5f - sizeTweener.EndVector.y * 0.1f);

            }
            this.sizeTweener.Duration = 0.4f;
            this.positionTweener.Duration = 0.4f;
            break;
        }
    }

    /// <summary>
    /// Transitions the end, behaviour selected based on which stage ended.
    /// </summary>
    /// <param name="finished">If set to <c>true</c> finished.</param>
    private void TransitionEnd(bool finished)
    {
        // In stage 2, input is restored only after the two share-button bounce steps finish.
        if (this.curStage == 2)
        {
            this.ShareButon.gameObject.SetActive(true);
            // First bounce step overshoots from 0.75 to 1.25. OnShareShown1Done then settles the
            // button at 1.0. Each step is scaled by sharebuttonScaleFactor (0.9 on tablets).
            this.ShareScaler.StartVector = new Vector2(0.75f, 0.75f) * this.sharebuttonScaleFactor;
            this.ShareScaler.EndVector = new Vector2(1.25f, 1.25f) * this.sharebuttonScaleFactor;
            this.ShareScaler.PlayTransition(true, 0.3f, this.OnShareShown1Done);
        }
        else 
        {
            this.canvasGroup.interactable = true;   // Let the use have control again.
        }
    }

    /// <summary>
    /// Called once the 1st stage of the sharebutton animation is done
    /// </summary>
    /// <param name="done">If set to <c>true</c> animation is done.</param>
    private void OnShareShown1Done(bool done)
    {
        this.ShareScaler.StartVector = new Vector2(1.25f, 1.25f) * this.sharebuttonScaleFactor;
        this.ShareScaler.EndVector = new Vector2(1.0f, 1.0f) * this.sharebuttonScaleFactor;
        this.ShareScaler.PlayTransition(true, 0.3f, this.OnShareShown2Done);
    }

    /// <summary>
    /// Final stage of the animation. At this point all the objects should be in place
    /// </summary>
    /// <param name="done">If set to <c>true</c> finished.</param>
    private void OnShareShown2Done(bool done)
    {
        if (null == this.upsellOverlay)
        {
            // The upsell is built once, on the first entry to stage 2. Later visits only show it
            // again.
            this.upsellOverlay = Instantiate(this.UpsellPrefab, this.transform);
            this.upsellOverlay.StoreLocation.SetData(this.storeLocation);
            this.upsellOverlay.MarqueeStoreLocation.SetData(this.marqueeStoreLocation);            
            this.upsellOverlay.Initialize(this.upSellPackIDs, this.upsellMarqueePackId, "You may also like:", "A sample from:", 20, this.OnMarqueeClicked, this.OnPackClicked, this.OnChangeStage);
        }
        
        this.ExitButonFader.PlayTransition(true, 0.0f);
        this.upsellOverlay.gameObject.SetActive(true);
        this.upsellOverlay.PlayShowAnim();
        this.canvasGroup.interactable = true;
    }


    /// <summary>
    /// starts the timer to Prompt User to Tap to Continue instead of showing full image
    /// </summary>
    private void PromptTapToContinue()
    {
        this.DescFader.PlayTransition(false, 0.0f, this.ShowTapContinue);
    }

    /// <summary>
    /// When "Desc" text has finished fading, show the "Tap" text
    /// </summary>
    /// <param name="t">If set to <c>true</c> the description text has finished fading.</param>
    private void ShowTapContinue(bool t)
    {
        this.TapContinueFader.gameObject.SetActive(true);
        this.TapContinueFader.SetAlpha(1.0f);
        this.Invoke("HideTapContinue", this.TapContinueShowTime);
    }

    /// <summary>
    /// After delay since showing, fade out the "Tap" text.
    /// </summary>
    private void HideTapContinue()
    {
        this.TapContinueFader.PlayTransition(false, 0.0f, this.ShowDesc);
    }

    /// <summary>
    /// When the "Tap" text has finished fading, fade in the description text. 
    /// </summary>
    /// <param name="end">If set to <c>true</c> the Tap Text has finished fading.</param>
    private void ShowDesc(bool end)
    {
        this.TapContinueFader.gameObject.SetActive(false);
        this.DescFader.SetAlpha(1.0f);
        this.Invoke("PromptTapToContinue", this.FullImageWaitTime);
    }

    /// <summary>
    /// Changes the stage.
    /// </summary>
    public void OnChangeStage()
    {
        // Pending tap-to-continue invokes are cancelled so they cannot fire in the wrong stage.
        this.CancelInvoke("HideTapContinue");
        this.CancelInvoke("PromptTapToContinue");
        if (this.curStage == 1)
        {
            this.TransitionToStage(2);
        }
        else
        {
            this.TransitionToStage(1);
        }
    }

    /// <summary>
    /// Home (x) Button pressed
    /// </summary>
    public void OnClose()
    {
        PuzzleController.Instance.GoToMainMenu();
    }

    /// <summary>
    /// Share Button pressed
    /// </summary>
    public void OnShare()
    {
        PuzzleController.Instance.OnButtonShare();
    }

    public void OnMarqueeClicked(CellBase cellBase)
    {
        StoreMarqueeCell cell = cellBase as StoreMarqueeCell;
        // Copies the cell's store location onto the button's navigation helper before the store
        // entry point is recorded.
        NavigationHelper navHelper = cell.MarqueeButton.gameObject.GetComponent<NavigationHelper>();
        navHelper.StoreLocation = cell.StoreLocation;
        navHelper.ResetStoreEntryPath = cell.ResetStoreEntryPath;

        StoreManager.Instance.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.Marquee;
        switch (cell.MarqueeType)
        {
        case StoreData.Marquee.MarqueeType.PuzzlePack:
            // Only puzzle-pack marquees navigate. If the pack id is unknown, the click does
            // nothing.
            PuzzlePack pack = UnitySingleton<PuzzlePackManager>.Instance.packForID(cell.TargetId);
            if (null != pack)
            {
                PuzzleController.Instance.GoToPuzzleDetails(pack, true);
            }
            break;
        }        
    }

    public void OnPackClicked(CellBase cellBase)
    {
        StoreCategoryPuzzlePackCell cell = cellBase as StoreCategoryPuzzlePackCell;
        PuzzleController.Instance.GoToPuzzleDetails(cell.Pack, false);
    }

    public override void OrientationChangedFromRotation()
    {
        base.OrientationChangedFromRotation();
        this.CalculateTarget();
        // A running tween is left alone, since it already heads to the recomputed end vectors.
        // Otherwise the panel is snapped to the new target.
        if (!this.sizeTweener.IsPlaying())
        {
            this.sizeTweener.UpdateTransition(1);
            this.positionTweener.UpdateTransition(1);
        }
    }
}
