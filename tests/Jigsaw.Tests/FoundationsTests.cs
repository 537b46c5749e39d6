using System;
using System.Collections.Generic;
using System.IO;
using IXTADOR.Core.Data;
using UnityEngine;
using Xunit;

public class FoundationsTests
{
	static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "jigsaw-foundations-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	static void Run(string dataFolder)
	{
		GameHost.Reset(dataFolder);
	}

	[Fact]
	public void SettingsAndProgressSavedInOneRunAreReadInTheNext()
	{
		string install = NewFolder();
		Run(install);
		UIToggleDataVarBool soundRow = new GameObject("Sound").AddComponent<UIToggleDataVarBool>();
		soundRow.refId = "SOUND";
		soundRow.ToggleValueOfDataVar();
		DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value = "Pack5-2";
		DataManager.Instance.Save();

		Run(NewFolder());
		Assert.True(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value);
		Assert.Equal("", DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value);

		Run(install);
		Assert.False(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND).Value);
		Assert.Equal("Pack5-2", DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.LAST_PLAYED_PUZZLE_NAME).Value);
		Assert.Same(DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.SOUND), DataManager.Instance.gameGlobals.GetBool(new DVarId("SOUND"), false));
	}

	class Recorder : IAnalyticsProvider
	{
		public List<AnalyticsEvent> Events = new List<AnalyticsEvent>();
		public void SendEvent(AnalyticsEvent e) { Events.Add(e); }
	}

	[Fact]
	public void AnEventReachesEveryRegisteredProvider()
	{
		Run(NewFolder());
		AnalyticsManager.RegisterAnalyticProvider(new GameObject("Flurry").AddComponent<FlurryAnalyticsProvider>());
		Recorder first = new Recorder();
		Recorder second = new Recorder();
		AnalyticsManager.RegisterAnalyticProvider(first);
		AnalyticsManager.RegisterAnalyticProvider(second);

		AnalyticsEvent sent = new PuzzleSelectClickedEvent(5, "Pack5-2");
		AnalyticsManager.SendEvent(sent);

		Assert.Equal(new[] { sent }, first.Events);
		Assert.Equal(new[] { sent }, second.Events);
		Assert.Same(sent, JigsawAnalytics.LAST_EVENT);
		string name;
		Dictionary<string, object> parameters;
		double value;
		string info;
		sent.AccessData(out name, out parameters, out value, out info);
		Assert.Equal("Puzzle Select Clicked", name);
		Assert.Equal(5, parameters["Pack ID"]);
		Assert.Equal("Pack5-2", parameters["Puzzle Name"]);
	}

	[Fact]
	public void StoreBreadcrumbFollowsPushSetEndAndPop()
	{
		NavigationPath<LocationNode> path = new NavigationPath<LocationNode>();
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.MyPuzzles, "", -1), false);
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.MainMenuMarquee, string.Empty, 5, 0), true);
		path.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PuzzleDetail, "Pack5-1", 1, 1));
		path.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PuzzleDetail, "Pack5-2", 2, 2));
		Assert.Equal("MainMenuMarquee<5>[0]/PuzzleDetail(Pack5-2)<2>[2]", path.GetPath());

		path.PopLocation();
		path.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.StoreCategory, "Nature", 7));
		Assert.Equal("MainMenuMarquee<5>[0]/StoreCategory(Nature)<7>", path.GetPath());
	}
}
