/*
 * Drives one row of a settings menu: the inspector-chosen SettingsButtonType decides which stored
 * global setting, if any, the row mirrors and what a click does. Awake binds a boolean global to
 * updateState, so the icon flips between its normal and alternate sprite whenever that value
 * changes. Start binds the table-size globals to updateText, for the table settings row only.
 * Pointer down and up swap the text colours and the background sprite. A click toggles a setting
 * through a toggle helper on the same object, navigates, opens an external page, or starts a
 * purchase restore whose result comes back through QueryInventoryFinished.
 */
using Jigsaw.UI;

using IXTADOR.Core.Data;

using Oblebex.UnityComponents;

using Newtonsoft.Json;


using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class JigsawSettingsButtonController : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IQueryInventoryListener
{
    /// <summary>
    /// Set per instance in the inspector; Awake and OnPointerClick switch on it and updateText
    /// checks it, so a new value does nothing until those places handle it.
    /// </summary>
    public enum SettingsButton
    {
        Music,
        Sound,
        CompletedPuzzles,
        GameTableSettings,
        GameTableLock,
        GameClock,
        Backgrounds,
        RestorePurchases,
        HelpAndSupport,
        RateIt,
        WhatsNew,
        PrivacyPolicy
    }

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public Image ButtonBG;
    public Image IconImage;

    /// <summary>
    /// Bound only for the GameTableSettings row, in Start; both stay null for every other row,
    /// which is why OnDestroy checks them before unsubscribing.
    /// </summary>
    private DataVar<bool> fullSize;
    private DataVar<int> tableSize;

    public Sprite ButtonBGImage;
    public Sprite HighlightButtonBGImage;

    [Space(5)]
    public SettingsButton SettingsButtonType;
    [Space(5), Header("Normal State")]
    public Sprite ButtonImage;

    [Space(5), Header("Alternate State")]
    public Sprite ButtonAlternateImage;

    [Space(5), Header("Highlight Text Color")]
    public Color HighlightTextColor;
    public Color IconTintColor;

    [Space(5)]
    private Sprite NormalButtonBGSprite;
    private Sprite HighlightButtonBGSprite;

    private Color NormalTitleTextColor;
    private Color NormalDescriptionTextColor;

    /// <summary>
    /// True when the bound setting is false, which selects ButtonAlternateImage for the icon; rows
    /// without a bound setting keep false and show ButtonImage.
    /// </summary>
    private bool alternateState = false;
    /// <summary>
    /// The global boolean this row mirrors; Awake sets it only for Music, Sound, CompletedPuzzles,
    /// GameTableLock and GameClock, and leaves it null for the rest.
    /// </summary>
    private DataVar<bool> dataVar = null;

    private void Awake()
    {
        if (Title != null)
        {
            // Captures the text colours as designed, before any highlight is applied, so that
            // Unhighlight can restore them.
            NormalTitleTextColor = Title.color;
        }
        if (Description != null)
        {
            NormalDescriptionTextColor = Description.color;
        }

        if (ButtonBG != null)
        {
            if (ButtonImage != null)
            {
                NormalButtonBGSprite = ButtonImage;
            }
            else
            {
                NormalButtonBGSprite = ButtonBG.sprite;
            }
        }

        switch (SettingsButtonType)
        {
            case SettingsButton.Music:
                dataVar = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.MUSIC, true);
                break;
            case SettingsButton.Sound:
                dataVar = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND, true);
                break;
            case SettingsButton.CompletedPuzzles:
                dataVar = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.HIDE_LINES_IN_COMPLETED_PUZZLE, true);
                break;
            case SettingsButton.GameTableSettings:
                break;
            case SettingsButton.GameTableLock:
                dataVar = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.GAME_TABLE_LOCK, true);
                break;
            case SettingsButton.GameClock:
                dataVar = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SHOW_GAME_CLOCK, true);
                break;
            case SettingsButton.Backgrounds:
                break;
            case SettingsButton.RestorePurchases:
                break;
            case SettingsButton.HelpAndSupport:
                break;
            case SettingsButton.RateIt:
                break;
            case SettingsButton.WhatsNew:
                break;
            case SettingsButton.PrivacyPolicy:
                break;
            default:
                break;
        }

        if (dataVar != null)
        {
            // Subscribing and then calling once applies the current value at once instead of
            // waiting for the first change; OnDestroy removes this handler again.
            dataVar.OnChanged += updateState;
            updateState(dataVar);
        }
        else
        {
            // Rows with no bound setting still need their normal colours and sprites applied once.
            Unhighlight();
        }
    }

    private void Start()
    {
        if (SettingsButtonType == SettingsButton.GameTableSettings)
        {
            fullSize = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.TABLET_FULL_SIZE, true);
            tableSize = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.TABLE_SIZE, true);

            fullSize.OnChanged += updateText;
            tableSize.OnChanged += updateText;
            // The first call fills the description from the current values, e.g. fullSize true and
            // tableSize 2 give "Full-Sized, Large Work Area".
            updateText();
        }
    }

    private void OnDestroy()
    {
        if (dataVar != null)
        {
            dataVar.OnChanged -= updateState;
        }
        if (SettingsButtonType == SettingsButton.GameTableSettings)
        {
            if (fullSize != null)
            {
                fullSize.OnChanged -= updateText;
            }

            if (tableSize != null)
            {
                tableSize.OnChanged -= updateText;
            }
        }

        // Removes the restore listener unconditionally, which covers a row destroyed while a
        // restore it started has not yet reported back.
        StoreManager.Instance.RemoveQueryInventoryListener(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Highlight();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Unhighlight();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Looked up among the parents, whereas QueryInventoryFinished uses or adds one on this
        // object; the navigation cases need one here, and the toggle cases need a
        // UIToggleDataVarBool on this object.
        NavigationHelper navigationHelper = GetComponentInParent<NavigationHelper>();

        UIToggleDataVarBool toggleHelper = GetComponent<UIToggleDataVarBool>();
        OpenExternalLink linkHelper = GetComponent<OpenExternalLink>();

        switch (SettingsButtonType)
        {
            case SettingsButton.Music:
                {
                    // Music opens an overlay instead of toggling, so its icon changes only when
                    // the music global is written elsewhere.
                    navigationHelper.Destination = NavigationHelper.NavigationDestination.SettingsMusicOverlay;
                    navigationHelper.NavigateToDestination();

                    break;
                }
            case SettingsButton.Sound:
                {
                    // The icon is refreshed only through the bound global's OnChanged and
                    // updateState, not by this call.
                    toggleHelper.ToggleValueOfDataVar();
                    AnalyticsManager.SendEvent(new SettingsSFXEvent());

                    break;
                }
            case SettingsButton.CompletedPuzzles:
                {
                    toggleHelper.ToggleValueOfDataVar();
                    break;
                }
            case SettingsButton.GameTableSettings:
                {
                    navigationHelper.Destination = NavigationHelper.NavigationDestination.GameTableSettings;
                    navigationHelper.NavigateToDestination();

                    break;
                }
            case SettingsButton.GameTableLock:
                {
                    toggleHelper.ToggleValueOfDataVar();
                    break;
                }
            case SettingsButton.GameClock:
                {
                    toggleHelper.ToggleValueOfDataVar();
                    break;
                }
            case SettingsButton.Backgrounds:
                {
                    navigationHelper.Destination = NavigationHelper.NavigationDestination.SelectBackground;
                    navigationHelper.NavigateToDestination();
                    break;
                }
            case SettingsButton.RestorePurchases:
                {
                    // Registers before starting the restore so that QueryInventoryFinished
                    // receives the result; that method unregisters again, so each click pairs one
                    // registration with one result.
                    StoreManager.Instance.AddQueryInventoryListener(this);
                    StoreManager.Instance.RestorePurchases(true);
                    break;
                }
            case SettingsButton.HelpAndSupport:
                {
                    AnalyticsManager.SendEvent(new SettingsHelpEvent());

                    // The metadata is updated before the FAQ screen is shown.
                    HelpshiftManager.Instance.UpdateJigsawMetadata();
                    HelpshiftManager.Instance.ShowFaqs();
                    break;
                }
            case SettingsButton.RateIt:
                {
                    AnalyticsManager.SendEvent(new RateItEvent());

                    Application.OpenURL(JigsawConstants.URLLinks.GOOGLEPLAY_STORE);
                    break;
                }
            case SettingsButton.WhatsNew:
                {
                    navigationHelper.Destination = NavigationHelper.NavigationDestination.WhatsNew;
                    navigationHelper.NavigateToDestination();

                    break;
                }
            case SettingsButton.PrivacyPolicy:
                {
                    AnalyticsManager.SendEvent(new SettingsPrivacyPolicyEvent());

                    Application.OpenURL(JigsawConstants.URLLinks.PRIVACY_POLICY);
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Runs on pointer down and applies the highlight text colour and background; the icon sprite
    /// still follows alternateState, so pressing does not change which icon is shown.
    /// </summary>
    public void Highlight()
    {
        if (Title != null)
        {
            Title.color = HighlightTextColor;
        }
        if (Description != null)
        {
            Description.color = HighlightTextColor;
        }

        if (ButtonBG != null)
        {
            ButtonBG.sprite = HighlightButtonBGImage;

            // With both sprites set, alternateState chooses between them; with only ButtonImage
            // set, that sprite is used; with neither set, the icon sprite is left as it is.
            if (ButtonAlternateImage && ButtonImage)
            {
                IconImage.sprite = alternateState ? ButtonAlternateImage : ButtonImage;
            }
            else if (ButtonImage)
            {
                IconImage.sprite = ButtonImage;
            }

            if (IconImage)
            {
                IconImage.color = IconTintColor;
            }
        }
    }

    /// <summary>
    /// Restores the colours captured in Awake and the ButtonBGImage background; it runs on pointer
    /// up and after every state change.
    /// </summary>
    public void Unhighlight()
    {
        if (Title != null)
        {
            Title.color = NormalTitleTextColor;
        }
        if (Description != null)
        {
            Description.color = NormalDescriptionTextColor;
        }

        if (ButtonBG != null)
        {
            ButtonBG.sprite = ButtonBGImage;

            if (ButtonAlternateImage && ButtonImage)
            {
                IconImage.sprite = alternateState ? ButtonAlternateImage : ButtonImage;
            }
            else if (ButtonImage)
            {
                IconImage.sprite = ButtonImage;
            }

            if (IconImage)
            {
                IconImage.color = IconTintColor;
            }
        }
    }

    public void updateState(DataVar<bool> data)
    {
        // Inverted: a true setting shows the normal icon, and a false one (e.g. sound off) shows
        // ButtonAlternateImage.
        alternateState = !data.Value;

        Unhighlight();
    }

    /// <summary>
    /// Adapters that match the OnChanged signatures of the int and bool globals; both only rebuild
    /// the description.
    /// </summary>
    void updateText(DataVar<int> dataVar)
    {
        updateText();
    }

    void updateText(DataVar<bool> dataVar)
    {
        updateText();
    }

    void updateText()
    {
        // Reads fullSize and tableSize directly, so it only works after Start has bound them for
        // the table settings row.
        string gameSize = fullSize.Value ? "Full-Sized" : "Square";
        // Table size values other than 0, 1 or 2 fall through the switch and keep this default,
        // e.g. 5 gives "Medium".
        string tableSizeStr = "Medium";

        if (SettingsButtonType == SettingsButton.GameTableSettings)
        {
            switch (tableSize.Value)
            {
                case 0:
                    tableSizeStr = "Small";
                    break;
                case 1:
                    tableSizeStr = "Medium";
                    break;
                case 2:
                    tableSizeStr = "Large";
                    break;
                default:
                    break;
            }

            Description.text = string.Format("{0}, {1} Work Area", gameSize, tableSizeStr);
        }
    }

    public void QueryInventoryFinished(QueryInventoryResult result)
    {
        // The loading indicator is hidden on both outcomes, before the result is checked.
        JigsawMenuManager.Instance.ShowLoading(false);

        if (result == QueryInventoryResult.Succeeded)
        {
            // Reuses a NavigationHelper on this object or adds one, so a successful restore
            // navigates even when none was configured.
            NavigationHelper navHelper = GetComponent<NavigationHelper>();
            if (navHelper == null)
            {
                navHelper = gameObject.AddComponent<NavigationHelper>();
            }

            navHelper.Destination = NavigationHelper.NavigationDestination.RestorePurchases;
            navHelper.NavigateToDestination();
        }
        else
        {
            JigsawMenuManager.Instance.ShowAlertPopup("Restore Failed", null, "Please ensure you are logged in to a valid Google Play account to restore items.", "Ok");
        }

        // Unregisters after each result so that later inventory queries don't reach this row.
        StoreManager.Instance.RemoveQueryInventoryListener(this);
    }
}
