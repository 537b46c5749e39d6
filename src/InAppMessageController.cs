/*
 * Builds an in-app message overlay from a flat JSON payload whose keys have the form
 * "Element.Property" and whose values are strings. SetPayload first loads and sizes the background
 * from screen percentages. It then places the title, message, accept button and close button as
 * percentages of that background, loads optional button images from disk and parses the accept
 * action. A missing background or button image pops the overlay. The accept button later opens the
 * store's main panel, a category or a pack according to the parsed OpenLocationAction. On
 * landscape tablets, orientation callbacks shrink the background and shift it while the ad banner
 * is showing.
 */
using Jigsaw.UI;
using PrideDex.LazyLayout;
using Pridedex.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InAppMessageController : MonoBehaviour, ILazyLayoutControllerProtocol
{
    /// <summary>
    /// Stays None until parseAction finds an "Open Location" action.
    /// </summary>
    private enum InAppMessageActions { None, OpenLocation }

    public Button AcceptButton;
    public Button CustomButton;
    public Button CloseButton;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Message;
    public TextMeshProUGUI AcceptButtonText;
    public RawImage Background;

    /// <summary>
    /// Set by parseBackgroundFrame. If Background is unassigned these stay 0, and every element
    /// placed by parseFrame then gets zero size and position.
    /// </summary>
    private float backgroundWidth;
    private float backgroundHeight;

    /// <summary>
    /// Values are cast to string when read, so every payload value used here must arrive as a JSON
    /// string.
    /// </summary>
    private Dictionary<string, object> payloadDict;
    /// <summary>
    /// Rebuilt on each SetPayload call from the inspector defaults below, using the same keys as
    /// the payload.
    /// </summary>
    private Dictionary<string, float> defaultValuesDict;

    /// <summary>
    /// Upward shift currently applied to the background, or 0 when none is applied.
    /// </summary>
    private float offset;

    /// <summary>
    /// Set only when a sprite was built from a loaded file, so OnDestroy frees only textures and
    /// sprites that this class created.
    /// </summary>
    private bool closeTextureUsed;
    private bool acceptTextureUsed;
    private bool customTextureUsed;

    private InAppMessageActions currentActionType;
    private OpenLocationAction openLocationAction;

    [Space(10.0f)]
    [Header("Background")]
    public float DefaultBackgroundX = 50.0f;
    public float DefaultBackgroundY = 50.0f;
    public float DefaultBackgroundWidth = 100.0f;

    [Space(10.0f)]
    [Header("Close Button")]
    public float DefaultCloseX = 83.0f;
    public float DefaultCloseY = 10.0f;
    public float DefaultCloseWidth = 10.0f;

    [Space(10.0f)]
    [Header("Accept Button")]
    public float DefaultAcceptX = 50.0f;
    public float DefaultAcceptY = 92.0f;
    public float DefaultAcceptWidth = 33.0f;

    public static string GetEditorTestPath()
    {
        // Folder beside the project's Assets folder where editor runs look for payload images by
        // file name.
        return Application.dataPath + "/../IAMTest";
    }

    /// <summary>
    /// Returns null when the key is absent, the path is empty or the file is missing; only the
    /// missing-file case is logged. The caller owns the returned texture.
    /// </summary>
    private Texture2D LoadImage(string key)
    {
        if (!payloadDict.ContainsKey(key))
        {
            return null;
        }

        string imagePath = (string)payloadDict[key];
        if (string.IsNullOrEmpty(imagePath))
        {
            return null;
        }

        if (Application.isEditor)
        {
            // In the editor only the file name is kept: any payload path ending in "bg.png" is
            // read as IAMTest/bg.png.
            imagePath = Path.GetFileName(imagePath);
            imagePath = GetEditorTestPath() + "/" + imagePath;
        }

        if (!File.Exists(imagePath))
        {
            Journal.LogError(this, "Missing IAM Image file = " + imagePath);
            return null;
        }

        var bytes = File.ReadAllBytes(imagePath);

        // The 1 × 1 texture is resized to the image's real dimensions when LoadImage decodes the
        // file bytes.
        Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        texture.LoadImage(bytes);
        return texture;
    }

    public void SetPayload(string payload)
    {
        // Defaults are rebuilt after the payload is read, so getFloatValue can fall back to them.
        payloadDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(payload);
        defaultValuesDict = new Dictionary<string, float>();

        defaultValuesDict.Add("Background.X", DefaultBackgroundX);
        defaultValuesDict.Add("Background.Y", DefaultBackgroundY);
        defaultValuesDict.Add("Background.W", DefaultBackgroundWidth);

        defaultValuesDict.Add("Close Button.X", DefaultCloseX);
        defaultValuesDict.Add("Close Button.Y", DefaultCloseY);
        defaultValuesDict.Add("Close Button.W", DefaultCloseWidth);

        defaultValuesDict.Add("Accept Button.X", DefaultAcceptX);
        defaultValuesDict.Add("Accept Button.Y", DefaultAcceptY);
        defaultValuesDict.Add("Accept Button.W", DefaultAcceptWidth);

        // The background must be laid out first: parseFrame measures the other elements against
        // backgroundWidth and backgroundHeight.
        if (Background != null)
        {
            // Without a background image the overlay is popped and nothing else is laid out.
            Texture2D texture = this.LoadImage("Background.Image iPhone");
            if (texture == null)
            {
                popOverlay();
                return;
            }
            Background.texture = texture;
            RectTransform rt = Background.gameObject.GetComponent<RectTransform>();
            // The aspect ratio is height over width: an 800 × 600 texture gives 0.75, so a
            // 1000-pixel-wide background is 750 pixels high.
            parseBackgroundFrame(rt, (float)texture.height / texture.width);
        }

        if (Title != null)
        {
            RectTransform rt = Title.gameObject.GetComponent<RectTransform>();
            // Text boxes use a fixed height of 0.33 times their width.
            parseFrame(rt, "Title", 0.33f);

            // "Title.Text" must be present, because indexing a missing key throws.
            Title.text = (string)payloadDict["Title.Text"];
        }

        if (Message != null)
        {
            RectTransform rt = Message.gameObject.GetComponent<RectTransform>();
            parseFrame(rt, "Message", 0.33f);

            Message.text = (string)payloadDict["Message.Text"];
        }

        if (AcceptButton != null)
        {
            // The key must be present. An empty value or "/" means there is no custom image, and
            // the prefab's own sprite is kept.
            string acceptButtonImageFile = (string)payloadDict["Accept Button.Image iPhone"];
            if (!string.IsNullOrEmpty(acceptButtonImageFile) && !acceptButtonImageFile.Equals("/"))
            {
                Texture2D texture = this.LoadImage("Accept Button.Image iPhone");

                if (texture != null)
                {
                    Sprite outSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    AcceptButton.image.sprite = outSprite;
                    acceptTextureUsed = true;
                }
                else
                {
                    Journal.LogError("Accept Button Graphic was unable to be read ");
                    popOverlay();
                    return;
                }
            }

            // The height ratio comes from whichever sprite ended up on the button, or 0.33 when
            // there is none.
            float aspectRatio = AcceptButton.image.sprite != null ? AcceptButton.image.sprite.rect.height / AcceptButton.image.sprite.rect.width : 0.33f;
            RectTransform rt = AcceptButton.gameObject.GetComponent<RectTransform>();
            parseFrame(rt, "Accept Button", aspectRatio);

            string acceptButtonText = (string)payloadDict["Accept Button.Text"];
            if (!string.IsNullOrEmpty(acceptButtonText))
            {
                if (this.AcceptButtonText != null)
                {
                    this.AcceptButtonText.text = acceptButtonText;
                }
            }

            string acceptButtonAction = (string)payloadDict["Accept Button.Action"];
            // A rejected action asks for the overlay to be popped, but setup continues below and
            // the listener is still attached.
            if (!this.parseAction(acceptButtonAction))
            { 
                //If there is a problem with the Accept Button Action, Pop Overlay.
                popOverlay();
            }
            this.AcceptButton.onClick.AddListener(performAcceptAction);
        }

        if (CloseButton != null)
        {
            string closeButtonImageFile = (string)payloadDict["Close Button.Image iPhone"];
            if (!string.IsNullOrEmpty(closeButtonImageFile) && !closeButtonImageFile.Equals("/"))
            {
                Texture2D texture = this.LoadImage("Close Button.Image iPhone");

                if (texture != null)
                {
                    Sprite outSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    CloseButton.image.sprite = outSprite;
                    closeTextureUsed = true;
                }
                else
                {
                    Journal.LogError("Close Button Graphic was unable to be read | ");
                    popOverlay();
                    return;
                }
            }

            // Without a sprite the close button is laid out square.
            float aspectRatio = CloseButton.image.sprite != null ? CloseButton.image.sprite.rect.height / CloseButton.image.sprite.rect.width : 1.0f;
            RectTransform rt = CloseButton.gameObject.GetComponent<RectTransform>();
            parseFrame(rt, "Close Button", aspectRatio);

            this.CloseButton.onClick.AddListener(popOverlay);
        }

        // Applies the banner adjustment for the current orientation once everything is laid out.
        OrientationChangedFromRotation();
    }

    private bool parseAction(string rawActionString)
    {
        // Drops the last character, splits the rest on commas, and removes the first character of
        // each part before matching. The part containing "Open Location" is skipped by the
        // Location test because it also contains "Open". Returns true only when a non-empty
        // location was found. A null or empty string throws.
        rawActionString = rawActionString.Remove(rawActionString.Length - 1, 1);
        if (rawActionString.Contains("Open Location"))
        {
            currentActionType = InAppMessageActions.OpenLocation;
            string[] dirtyActions = rawActionString.Split(',');
            string location = string.Empty;
            int categoryID = -1;
            int packID = -1;
            foreach (string action in dirtyActions)
            {
                string cleanAction = action.Remove(0, 1);
                if (cleanAction.Contains("Location") && !cleanAction.Contains("Open"))
                {
                    // The location value is what remains after a fixed number of leading
                    // characters is removed; any location part containing "bundle", in any case,
                    // rejects the whole action.
                    location = cleanAction.Remove(0, 9);
                    if (cleanAction.ToLower().Contains("bundle"))
                    {
                        return false;
                    }
                }
                else if (cleanAction.Contains("Bundle"))
                {
                    string bundleName = cleanAction.Remove(0, 10);
                }
                else if (cleanAction.Contains("Pack"))
                {
                    // Parsed as a double and then truncated, so "12.0" is accepted in any device
                    // language; text that is not a number throws.
                    packID = (int)double.Parse(cleanAction.Remove(0, 8), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (cleanAction.Contains("Category"))
                {
                    // Same treatment as Pack: the value is parsed with the invariant culture and
                    // then truncated to an int.
                    categoryID = (int)double.Parse(cleanAction.Remove(0, 12), System.Globalization.CultureInfo.InvariantCulture);
                }

            }
            if (string.IsNullOrEmpty(location))
            {
                return false;
            }
            else
            {
                // Category and pack IDs stay -1 when the payload omits them.
                openLocationAction = new OpenLocationAction(location);
                openLocationAction.CategoryID = categoryID;
                openLocationAction.PackID = packID;
                return true;
            }
        }
        return false;
    }

    void Start()
    {
        // Paired with RemoveListener in OnDestroy.
        LazyLayoutController.Instance.AddListener(this);
    }

    void popOverlay()
    {

        JigsawMenuManager.Instance.PopOverlay();
    }

    void setupStoreNavigationPath(string locationName)
    {
        // Records the IAM location with the given destination name and no IDs as the entry point
        // of the store navigation path before the store is opened.
        LocationNode attributionNode = new LocationNode();
        attributionNode.SetData(JigsawAnalytics.LocationNames.IAM, locationName, -1, -1);
        StoreManager.StoreEntryPath.PushLocation(attributionNode, true);
    }

    void performAcceptAction()
    {
        // With no action the overlay is simply popped.
        if (currentActionType == InAppMessageActions.None)
        {
            Debug.LogWarning("No IAM Action Assigned");
            popOverlay();
            return;
        }

        if (currentActionType == InAppMessageActions.OpenLocation)
        {
            if (openLocationAction.Equals(default(OpenLocationAction)))
            {
                Debug.LogError("HIT");
                popOverlay();
            }

            // A category or pack ID that cannot be resolved pops the overlay. A destination
            // matching none of the three names does nothing, so the overlay stays open.
            if (openLocationAction.Destination().Equals("store_main"))
            {
                setupStoreNavigationPath(openLocationAction.Destination());
                JigsawMenuManager.Instance.GoToPanel("Panel_STORE", true);
            }
            else if (openLocationAction.Destination().Equals("store_category"))
            {
                // The category must exist in storeCategoriesDictionary; it becomes StoreManager's
                // current category before the panel opens.
                if (UnitySingleton<JigsawDataManager>.Instance.storeCategoriesDictionary().ContainsKey(openLocationAction.CategoryID))
                {
                    StoreData.StoreCategory selectedCategory = UnitySingleton<JigsawDataManager>.Instance.storeCategoriesDictionary()[openLocationAction.CategoryID];
                    StoreManager.Instance.CurrentCategory = selectedCategory;
                    setupStoreNavigationPath(openLocationAction.Destination());
                    JigsawMenuManager.Instance.GoToPanel("Panel_STORE_CATEGORY", true);
                }
                else
                {
                    Debug.LogWarning("No valid category found!");
                    popOverlay();                   
                }
            }
            else if (openLocationAction.Destination().Equals("store_pack"))
            {
                PuzzlePack pack = UnitySingleton<PuzzlePackManager>.Instance.packForID(openLocationAction.PackID);

                if (pack != null)
                {
                    setupStoreNavigationPath(openLocationAction.Destination());
                    // The pack is handed over through CurrentPuzzleData before the details panel
                    // opens.
                    CurrentPuzzleData.StorePreviewPuzzlePack = pack;
                    JigsawMenuManager.Instance.GoToPanel("Panel_PACK_DETAILS", true);
                }
                else
                {
                    Debug.LogWarning("No valid pack found!");
                    popOverlay();                    
                }
            }
        }
    }

    void OnDestroy()
    {
        // Removes all click listeners, including any added by other code.
        if (AcceptButton != null)
        {
            AcceptButton.onClick.RemoveAllListeners();
            if (acceptTextureUsed)
            {
                Destroy(AcceptButton.image.sprite.texture);
                Destroy(AcceptButton.image.sprite);
            }
        }

        if (CustomButton != null)
        {
            CustomButton.onClick.RemoveAllListeners();
            if (customTextureUsed)
            {
                Destroy(CustomButton.image.sprite.texture);
                Destroy(CustomButton.image.sprite);
            }

        }

        if (CloseButton != null)
        {
            CloseButton.onClick.RemoveAllListeners();
            if (closeTextureUsed)
            {
                Destroy(CloseButton.image.sprite.texture);
                Destroy(CloseButton.image.sprite);
            }

        }

        if (Background != null)
        {
            Destroy(Background.texture);
        }

        LazyLayoutController.Instance.RemoveListener(this);
    }

    private float normalizeX(float value, float normalizer)
    {
        // Converts a percentage into pixels: 50 of 800 gives 400.
        value /= 100.0f;
        value *= normalizer;
        return value;
    }

    private float normalizeY(float value, float normalizer)
    {
        value /= 100.0f;
        value *= normalizer;
        return value;
    }

    private void parseBackgroundFrame(RectTransform rt, float aspectRatio)
    {
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        // In landscape the screen sides are swapped, so the percentages are always measured
        // against the portrait dimensions.
        if (LazyLayoutController.IsLandscape())
        {
            screenWidth = Screen.height;
            screenHeight = Screen.width;
        }

        float x = getFloatValue("Background", "X");
        float y = getFloatValue("Background", "Y");
        float width = getFloatValue("Background", "W");

        x = normalizeX(x, screenWidth);
        y = normalizeY(y, screenHeight);
        width = normalizeX(width, screenWidth);
        // With the defaults on a 1080 × 1920 portrait screen: x = 540, y = 960, width = 1080, and
        // height = 1080 × aspectRatio.
        float height = width * aspectRatio;

        if (LazyLayoutController.IsLandscape())
        {
            // In landscape the two computed coordinates are also swapped before they are applied.
            rt.localPosition = new Vector2(y, x);
        }
        else
        {
            rt.localPosition = new Vector2(x, y);
        }

        backgroundWidth = width;
        backgroundHeight = height;

        // Centred anchors make the size below exact pixels, independent of the parent's size.
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(width, height);
    }

    private void parseFrame(RectTransform rt, string name, float aspectRatio)
    {
        // -1 is for a flipped coordinate system
        float frameWidth = backgroundWidth;
        float frameHeight = backgroundHeight;

        float x = getFloatValue(name, "X");
        float y = getFloatValue(name, "Y");
        float width = getFloatValue(name, "W");

        x = normalizeX(x, frameWidth);
        y = normalizeY(y, frameHeight);
        width = normalizeX(width, frameWidth);
        float height = width * aspectRatio;

        // Converts an origin at the top-left of the background to a centred origin with y pointing
        // up. With an 800 × 600 background, the close-button defaults give x = 664, y = 60 and a
        // width of 80, so the position is (264, 240).
        rt.localPosition = new Vector2(x - backgroundWidth / 2.0f, -(y - backgroundHeight / 2.0f));
        rt.sizeDelta = new Vector2(width, height);
    }

    private float getFloatValue(string transformName, string propertyName)
    {
        // Keys take the form "Element.Property", for example "Close Button.W".
        string key = string.Format("{0}.{1}", transformName, propertyName);
        if (payloadDict.ContainsKey(key) && !string.IsNullOrEmpty((string)payloadDict[key]))
        {
            float result = 0;
            // Text that cannot be parsed yields 0 rather than the default. The payload writes
            // decimals with a point whatever the device's language.
            float.TryParse((string)payloadDict[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result);
            return result;
        }
        else if (defaultValuesDict.ContainsKey(key))
        {
            // Only the background and the two buttons have defaults, so a title or message with
            // missing keys gets 0.
            return defaultValuesDict[key];
        }
        return 0;
    }

    public void OrientationChangedFromRotation()
    {
        // Requires Background and the AdManager singleton to be available.
        if (UnitySingleton<AdManager>.Instance.adBannerBackground.activeInHierarchy && 
            LazyLayoutController.IsTablet() &&
            LazyLayoutController.IsLandscape())
        {
            // Shrinks the background to 90 percent and raises it by 5 percent of its height: a
            // 600-pixel-high background moves up by 30.
            Background.gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
            // The 5% of background height is kept in offset so the upward shift can be undone
            // exactly, once, when leaving this state; a repeated call finds it already made.
            if (offset == 0)
            {
                offset = backgroundHeight * 0.05f;
                Background.transform.localPosition = new Vector2(Background.transform.localPosition.x, Background.transform.localPosition.y + offset);
            }
        }
        else
        {
            if(offset != 0)
            {
                Background.transform.localPosition = new Vector2(Background.transform.localPosition.x, Background.transform.localPosition.y - offset);
                offset = 0.0f;
            }
            // The scale is restored on every call outside the ad-banner state.
            Background.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
    }
}
