/*
 * Checks the game's base services in isolation: saved settings across runs, delivery of analytics
 * events to providers, the store breadcrumb path, the layout fitters, device facts and the simple
 * timer. Every test except the breadcrumb one first resets the host onto a data folder through
 * Run. What a later run reads back depends only on which folder it is given.
 */
using System.Collections.Generic;
using IXTADOR.Core.Data;
using Newtonsoft.Json;
using Oblebex.UnityComponents;
using Pridedex.DeviceManager;
using UnityEngine;
using Xunit;

public class FoundationsTests
{
	/// <summary>
	/// Reopening the same folder lets a later run read what an earlier run saved, while a new
	/// folder starts from defaults.
	/// </summary>
	static void Run(string dataFolder)
	{
		GameHost.Reset(dataFolder);
	}

	[Fact]
	public void SettingsAndProgressSavedInOneRunAreReadInTheNext()
	{
		string install = GameFixture.NewFolder("foundations");
		Run(install);
		UIToggleDataVarBool soundRow = new GameObject("Sound").AddComponent<UIToggleDataVarBool>();
		soundRow.refId = "SOUND";
		// Flips SOUND from its default to false; the fresh run below shows the default is true.
		// Save then writes both changed values to this folder.
		soundRow.ToggleValueOfDataVar();
		DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value = "Pack5-2";
		DataManager.Instance.Save();

		// A new folder in between proves the values come from the saved file and not from memory
		// left over from the first run.
		Run(GameFixture.NewFolder("foundations"));
		Assert.True(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value);
		Assert.Equal("", DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value);

		Run(install);
		Assert.False(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value);
		Assert.Equal("Pack5-2", DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value);
		// The enum lookup and a lookup by id string with a default return the very same DataVar
		// object, so both routes share one value.
		Assert.Same(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND), DataManager.Instance.gameGlobals.GetBool(new DVarId("SOUND"), false));
	}

	[Fact]
	public void AnEventReachesEveryRegisteredProvider()
	{
		Run(GameFixture.NewFolder("foundations"));
		// Registered ahead of the two recorders, so their receiving the event shows delivery
		// carries on past it.
		AnalyticsManager.RegisterAnalyticProvider(new GameObject("Flurry").AddComponent<FlurryAnalyticsProvider>());
		GameFixture.Recorder first = new GameFixture.Recorder();
		GameFixture.Recorder second = new GameFixture.Recorder();
		AnalyticsManager.RegisterAnalyticProvider(first);
		AnalyticsManager.RegisterAnalyticProvider(second);

		AnalyticsEvent sent = new PuzzleSelectClickedEvent(5, "Pack5-2");
		AnalyticsManager.SendEvent(sent);

		// Each recorder holds exactly that one instance, and LAST_EVENT keeps the same reference.
		Assert.Equal(new[] { sent }, first.Events);
		Assert.Equal(new[] { sent }, second.Events);
		Assert.Same(sent, JigsawAnalytics.LAST_EVENT);
		string name;
		Dictionary<string, object> parameters;
		double value;
		string info;
		// The event's fields come back through out parameters: a display name, and the pack id and
		// puzzle name under named keys.
		sent.AccessData(out name, out parameters, out value, out info);
		Assert.Equal("Puzzle Select Clicked", name);
		Assert.Equal(5, parameters["Pack ID"]);
		Assert.Equal("Pack5-2", parameters["Puzzle Name"]);
	}

	[Fact]
	public void UserAttributesWithNoProviderRegisteredGoNowhere()
	{
		Run(GameFixture.NewFolder("foundations"));
		AnalyticsManager.UpdateUserAttributes();
		// Updating attributes with nothing registered neither throws nor creates the provider
		// list.
		Assert.Null(AnalyticsManager.Instance.Providers);
	}

	[Fact]
	public void StoreBreadcrumbFollowsPushSetEndAndPop()
	{
		NavigationPath<LocationNode> path = new NavigationPath<LocationNode>();
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.MyPuzzles, "", -1), false);
		// Pushing with true leaves the earlier MyPuzzles node out of the path, as the expected
		// string shows.
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.MainMenuMarquee, string.Empty, 5, 0), true);
		path.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PuzzleDetail, "Pack5-1", 1, 1));
		// Setting the end node again replaces the Pack5-1 end rather than adding to it. An empty
		// detail prints no parentheses, and -1 prints no angle brackets.
		path.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PuzzleDetail, "Pack5-2", 2, 2));
		Assert.Equal("MainMenuMarquee<5>[0]/PuzzleDetail(Pack5-2)<2>[2]", path.GetPath());

		// Pop drops the detail end node, so the category is appended after the marquee.
		path.PopLocation();
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.StoreCategory, "Nature", 7));
		Assert.Equal("MainMenuMarquee<5>[0]/StoreCategory(Nature)<7>", path.GetPath());

		// These nodes are read from JSON with only Location and ID. Unlike the PuzzleDetail pair,
		// both of these end nodes stay in the path.
		path.SetEndNode(JsonConvert.DeserializeObject<LocationNode>("{\"Location\":\"IAM\",\"ID\":-1}"));
		path.SetEndNode(JsonConvert.DeserializeObject<LocationNode>("{\"Location\":\"PremiumUpgrade\",\"ID\":-1}"));
		Assert.Equal("MainMenuMarquee<5>[0]/StoreCategory(Nature)<7>/IAM/PremiumUpgrade", path.GetPath());
	}

	// A card whose height sets its width at a ratio of one half, and a bar at 75 percent of its
	// parent's width with anchors that do not stretch.
	[Fact]
	public void FittersSizeTheirRectByRatioAndPercentage()
	{
		Run(GameFixture.NewFolder("foundations"));
		Transform canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;
		RectTransform card = new GameObject("Card", typeof(RectTransform)).GetComponent<RectTransform>();
		card.SetParent(canvas, false);
		card.sizeDelta = new Vector2(300f, 200f);
		AspectFitter fitter = card.gameObject.AddComponent<AspectFitter>();
		fitter.AspectMode = AspectFitter.AspectFitterMode.HeightControlsWidth;
		fitter.AspectRatio = 0.5f;
		RectTransform bar = new GameObject("Bar", typeof(RectTransform)).GetComponent<RectTransform>();
		bar.SetParent(canvas, false);
		bar.gameObject.AddComponent<WidthPercentageFitter>().PercentageWidthOfParent = 75f;
		// Two frames let the fitters run. The card's width becomes its height of 200 times the
		// ratio 0.5, which is 100, while its height stays 200. The bar takes 0.75 of the canvas
		// width, which here equals Screen.width.
		StandIn.RunFrames(2);

		Assert.Equal(new Vector2(100f, 200f), card.rect.size);
		Assert.Equal(Screen.width * 0.75f, bar.rect.width);
	}

	// The device facts on an Android 10 phone, whose system names a major version alone.
	[Fact]
	public void DeviceFactsOnAnAndroid10Phone()
	{
		Run(GameFixture.NewFolder("foundations"));
		Assert.IsType<DeviceManagerAndroid>(DeviceManager.Instance);
		Assert.Equal("Android Version 10.0", DeviceManager.DisplayOperatingSystemDescription);
		// A frame with no resolution change must not report the screen size as changed.
		StandIn.RunFrames(1);
		Assert.False(DeviceManager.IsScreenSizeChanged);
	}

	[Fact]
	public void ATimerWithoutTextCountsDownAndFires()
	{
		Run(GameFixture.NewFolder("foundations"));
		SimpleTimer timer = new GameObject("Timer").AddComponent<SimpleTimer>();
		timer.Interval = 1f;
		int fired = 0;
		timer.Action = () => fired++;
		timer.StartTimer();
		// After 40 frames the action has run exactly once and the timer is inactive, so it does
		// not rearm itself.
		StandIn.RunFrames(40);

		Assert.Equal(1, fired);
		Assert.False(timer.Active);
	}
}
