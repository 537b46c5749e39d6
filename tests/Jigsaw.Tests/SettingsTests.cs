/*
 * Each test boots with GameFixture.Boot and waits with GameHost.RunUntil until a named panel has
 * settled before tapping further. Passing the same data folder to a second boot reads back what
 * the first one saved. Device turns are Screen.SetResolution followed by two frames, so layout
 * handlers can react before the values are checked.
 */
using System.IO;
using System.Linq;
using IXTADOR.Core.Data;
using Jigsaw.UI;
using PrideDex.LazyLayout;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The settings screen, the background picker, the ads and the layout on a turn of the device, each
// from the start of the game.
public class SettingsTests
{
    // The game started and run to the main menu, then the settings screen opened from it.
    static GameObject OpenSettings(string dataPath = null)
    {
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, dataPath));
        StandIn.Click(GameObject.Find("SettingsButton"));
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SettingsPanel)));
        // The current menu object once settings has settled, used as the root for finding rows.
        return JigsawMenuManager.Instance.CurrentMenuObject.gameObject;
    }

    static GameObject Row(GameObject settings, JigsawSettingsButtonController.SettingsButton type)
    {
        // Searches inactive children too, and First throws if no row has that type.
        return settings.GetComponentsInChildren<JigsawSettingsButtonController>(true).First(r => r.SettingsButtonType == type).gameObject;
    }

    static bool Sound()
    {
        return DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value;
    }

    [Fact]
    public void SoundRow_TurnsSoundOff_AndItStaysOffAfterARestart()
    {
        string dataPath = GameFixture.NewFolder("settings");
        GameObject settings = OpenSettings(dataPath);
        // A fresh folder starts with sound on.
        Assert.True(Sound());

        StandIn.Click(Row(settings, JigsawSettingsButtonController.SettingsButton.Sound));
        Assert.False(Sound());

        // Booting again on the same folder shows the off value was saved, not just held in memory.
        OpenSettings(dataPath);
        Assert.False(Sound());
    }

    // Left by the back key, then by its Back button: each time the menu's buttons answer again.
    [Fact]
    public void LeavingSettings_TheMainMenuAnswersAgain()
    {
        OpenSettings();
        GameFixture.PressBack();
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.MainMenuPanel)));

        // Each reopen proves the main menu accepts taps after the way settings was left.
        StandIn.Click(GameObject.Find("SettingsButton"));
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SettingsPanel)));
        StandIn.Click(JigsawMenuManager.Instance.CurrentMenuObject.transform.Find("BackButton").gameObject);
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.MainMenuPanel)));

        StandIn.Click(GameObject.Find("SettingsButton"));
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SettingsPanel)));
    }

    [Fact]
    public void BackgroundPicker_ChosenImageIsTheNextPuzzlesTable_ColoursNeedPremium()
    {
        GameObject settings = OpenSettings();
        StandIn.Click(Row(settings, JigsawSettingsButtonController.SettingsButton.Backgrounds));
        // Waits for the panel and all four background cells before any are tapped.
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled("Panel_SELECT_BACKGROUND") && Object.FindObjectsOfType<BackgroundCell>().Length == 4));
        BackgroundCell[] cells = Object.FindObjectsOfType<BackgroundCell>();
        DataVar<int> index = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.BACKGROUND_INDEX);

        // A colour without premium: the upgrade offer, and the choice stays.
        StandIn.Click(cells.First(c => c.GetBackgroundIndex() == 2).GetComponentInChildren<Button>().gameObject);
        // The index stays 0 and the upgrade overlay opens instead; it is popped before the next
        // tap.
        Assert.Equal(0, index.Value);
        Assert.Equal("Overlay_UPGRADE", JigsawMenuManager.Instance.CurrentOverlay);
        JigsawMenuManager.Instance.PopOverlay();

        BackgroundCell second = cells.First(c => c.GetBackgroundIndex() == 1);
        StandIn.Click(second.GetComponentInChildren<Button>().gameObject);
        Assert.Equal(1, index.Value);
        Assert.True(second.checkmark.gameObject.activeSelf);

        // The texture the puzzle scene should show for index 1, read from the same resource
        // prefab.
        Texture chosen = Resources.Load<GameObject>("PuzzleBackground").GetComponent<BackgroundDataManager>().ImageBackgrounds[1];
        GameFixture.ChooseSamplePuzzle();
        SceneManager.LoadScene(JigsawConstants.Scenes.PUZZLE);
        Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<PuzzleBackground>() != null));
        StandIn.RunFrames(2);
        // Same reference, so the table uses the chosen texture itself.
        Assert.Same(chosen, Object.FindObjectOfType<PuzzleBackground>().GetComponent<MeshRenderer>().material.GetTexture("_MainTex"));
    }

    // Turned to landscape on a phone and back: the backgrounds stay in rows of a real size, and the
    // rows are the scroller's recycled ones, not new ones on every reload.
    [Fact]
    public void BackgroundPicker_TurnedOnAPhone_KeepsItsRows()
    {
        GameObject settings = OpenSettings();
        StandIn.Click(Row(settings, JigsawSettingsButtonController.SettingsButton.Backgrounds));
        Assert.True(GameHost.RunUntil(() => GameFixture.Settled("Panel_SELECT_BACKGROUND") && Object.FindObjectsOfType<BackgroundCell>().Length == 4));
        GameObject panel = JigsawMenuManager.Instance.CurrentMenuObject.gameObject;
        LayoutElement first = Object.FindObjectsOfType<BackgroundCell>().First(c => c.GetBackgroundIndex() == 0).GetComponent<LayoutElement>();

        Screen.SetResolution(1920, 1080, true);
        StandIn.RunFrames(2);
        // Landscape gives the cells a min width of 512, and the turn back to portrait gives 384
        // again.
        Assert.Equal(512f, first.minWidth);
        Screen.SetResolution(1080, 1920, true);
        StandIn.RunFrames(2);

        Assert.Equal(384f, first.minWidth);
        // Two cell views, each parent holding two cells, means two recycled rows of two.
        Assert.Equal(2, panel.GetComponentsInChildren<EnhancedUI.EnhancedScroller.EnhancedScrollerCellView>(true).Length);
        Assert.All(Object.FindObjectsOfType<BackgroundCell>(), c => Assert.Equal(2, c.transform.parent.childCount));
    }

    // As the new-game overlay's Play does for a free pack: a rewarded video, or else an interstitial.
    [Fact]
    public void Interstitial_RefusedInsideItsCooldown_AndOncePremium()
    {
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen));
        AdManager ads = AdManager.Instance;
        // The first interstitial is shown through the ad plugin.
        Assert.True(ads.OpenInterstitial());
        Assert.Contains(PluginStandIn.Calls, c => c.StartsWith("MoPub.showInterstitialAd"));
        StandIn.RunFrames(3);

        // Show calls are counted so the refusals below can be proven to add none.
        int shown = PluginStandIn.Calls.Count(c => c.StartsWith("MoPub.show"));
        Assert.False(ads.OpenInterstitial());
        Assert.False(ads.OpenRewardedVideoAd(false));
        Assert.Equal(shown, PluginStandIn.Calls.Count(c => c.StartsWith("MoPub.show")));
        // Passing true still opens one inside the cooldown.
        Assert.True(ads.OpenInterstitial(true));

        DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.PREMIUM_USER).Value = true;
        // A few frames let the premium change take effect. After that even forced ads are refused
        // and the banner is destroyed.
        StandIn.RunFrames(3);
        Assert.False(ads.OpenInterstitial(true));
        Assert.False(ads.OpenRewardedVideoAd(true));
        Assert.Contains(PluginStandIn.Calls, c => c.StartsWith("MoPub.destroyBanner"));
    }

    // A message sent by the analytics service to a German phone: its title is placed by the payload's
    // fractional percentages of the picture, and its button opens the pack that it names.
    [Fact]
    public void InAppMessage_PlacesItsTitleWithinItsPicture()
    {
        // Boots until the downloaded list is in place, so pack 1000, named in the message's
        // action, is known.
        Assert.True(GameFixture.Boot(() => GameHost.MainMenuOpen() && !JigsawDataManager.PListFromResource));
        string picture = Path.Combine(GameFixture.NewFolder("message"), "background.jpg");
        File.WriteAllBytes(picture, new Texture2D(200, 100).EncodeToJPG());
        string payload = Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, string>
        {
            ["Background.Image iPhone"] = picture, ["Title.X"] = "50", ["Title.Y"] = "10", ["Title.W"] = "50.5",
            ["Title.Text"] = "Sale", ["Message.Text"] = "Half price", ["Accept Button.Image iPhone"] = "",
            ["Accept Button.Text"] = "Go", ["Accept Button.Action"] = "[Open Location, Location:store_pack, Pack ID: 1000.0]", ["Close Button.Image iPhone"] = "",
        });
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // In de-DE a period is a group separator, so reading "50.5" by the current culture would
        // give 505. The assertion below expects 0.505 of the frame.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Object.FindObjectOfType<LeanplumAnalyticsProvider>().OpenPromoModuleGeneric(payload);
        }
        finally
        {
            // CurrentCulture belongs to the thread, so it is restored even if opening the message
            // throws, keeping German parsing out of later tests.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        InAppMessageController message = Object.FindObjectOfType<InAppMessageController>();
        Vector2 frame = message.Background.GetComponent<RectTransform>().sizeDelta;
        RectTransform title = message.Title.GetComponent<RectTransform>();
        Assert.True(frame.x > 0f);
        // Title.W of 50.5 percent gives 0.505 of the frame width, and Y of 10 lands at 0.4 of the
        // frame height on the local position, to two decimals.
        Assert.Equal(frame.x * 0.505f, title.sizeDelta.x, 2);
        Assert.Equal(frame.y * 0.4f, title.localPosition.y, 2);

        StandIn.Click(message.AcceptButton.gameObject);
        // The action's Pack ID of 1000.0 opens the store preview of pack 1000.
        Assert.Equal(1000, CurrentPuzzleData.StorePreviewPuzzlePack.ID);
    }

    [Fact]
    public void TurningTheDevice_ReappliesTheLayoutValues()
    {
        GameObject settings = OpenSettings();
        LayoutElement row = Row(settings, JigsawSettingsButtonController.SettingsButton.Sound).GetComponent<LayoutElement>();
        Transform version = settings.GetComponentInChildren<LazyLayoutScaleExtension>().transform;
        // Portrait values: rows 96 high and the version text unscaled.
        Assert.Equal(96f, row.minHeight);
        Assert.Equal(Vector3.one, version.localScale);
        // A 2:1 background sized to fit: the canvas's width in portrait, its height in landscape.
        RectTransform canvas = (RectTransform)settings.GetComponentInParent<Canvas>().transform;
        RectTransform background = new GameObject("Background", typeof(RectTransform)).GetComponent<RectTransform>();
        background.SetParent(canvas, false);
        // Stretched anchors with a zero sizeDelta make the background fill the canvas before the
        // handler resizes it.
        background.anchorMin = Vector2.zero;
        background.anchorMax = Vector2.one;
        background.sizeDelta = Vector2.zero;
        background.gameObject.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(2, 1), new Rect(0f, 0f, 2f, 1f), Vector2.zero);
        background.gameObject.AddComponent<LazyLayoutBackgroundHandler>().SizeToFit = true;
        StandIn.RunFrames(1);
        // In portrait the width fits, so the height is the width / 2 for the 2:1 sprite.
        Assert.Equal(new Vector2(canvas.rect.width, canvas.rect.width / 2f), background.rect.size);

        Screen.SetResolution(1920, 1080, true);
        StandIn.RunFrames(2);
        // Landscape scales both values by 0.75: 96 × 0.75 = 72, and the scale drops to 0.75. The
        // background now fits by height, with width = height × 2.
        Assert.Equal(72f, row.minHeight);
        Assert.Equal(new Vector3(0.75f, 0.75f, 1f), version.localScale);
        Assert.Equal(new Vector2(canvas.rect.height * 2f, canvas.rect.height), background.rect.size);

        Screen.SetResolution(1080, 1920, true);
        StandIn.RunFrames(2);
        // Turning back restores the portrait values.
        Assert.Equal(96f, row.minHeight);
        Assert.Equal(Vector3.one, version.localScale);
    }
}
