using System.IO;
using System.Linq;
using IXTADOR.Core;
using IXTADOR.Core.Data;
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Serves as the boot's stop condition in the update test, and gives false while no
    /// LoadingManager exists yet.
    /// </summary>
    static bool UpdateAlertShown()
    {
        LoadingManager lm = Object.FindObjectOfType<LoadingManager>();
        return lm != null && lm.AlertOverlay.activeSelf;
    }

    [Fact]
    public void Boot_ChecksInAndOpensTheMainMenu()
    {
        string data = GameFixture.NewFolder("data");
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, data));

        Assert.Contains(GameHost.Server.Requests, r => r.Contains("/jigsaw/checkin.php?macid="));
        Assert.True(File.Exists(Path.Combine(data, "checkin.json")));
        Assert.Equal(1, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
    }

    [Fact]
    public void Boot_AppOlderThanMinVersion_ShowsTheUpdateAlertAndStops()
    {
        string server = GameFixture.CopyServerData();
        string checkin = Path.Combine(server, "jigsaw", "checkin.php");
        // The copy's check-in reply now asks for version 99.0, which is above the app's own
        // version.
        File.WriteAllText(checkin, File.ReadAllText(checkin).Replace("\"MinVersionRequired\": \"2.3\"", "\"MinVersionRequired\": \"99.0\""));

        Assert.True(GameFixture.Boot(UpdateAlertShown, serverData: server));
        // The condition never holds, so this only runs the game on up to the limit of 200, which
        // shows that loading stays stopped after the alert.
        GameHost.RunUntil(() => false, 200);

        Assert.False(GameHost.MainMenuOpen());
        Assert.Equal(LoadingState.WAITING, Object.FindObjectOfType<LoadingManager>().state);
        // A launch that stops at the alert is not counted.
        Assert.Equal(0, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
    }

    [Fact]
    public void Boot_ServerDown_OpensTheMenuOnTheCachedCheckin()
    {
        string data = GameFixture.NewFolder("data");
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, data));

        GameFixture.Start(data);
        GameHost.Server.Dispose();
        Assert.True(GameHost.RunUntil(GameHost.MainMenuOpen));

        Assert.False(CheckinData.CurCheckinData.FromResource);
        Assert.Equal(2, PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
    }

    [Fact]
    public void Boot_AWeekAfterAFirstLaunchWithNoLaunchOnDayOne_SendsTheSeventhDayEvent()
    {
        string data = GameFixture.NewFolder("data");
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, data));
        // Moving the first launch seven and a half days back puts the gap past seven days but
        // short of eight.
        DataManager.Instance.gameGlobals.GetULong(GameGlobalsULong.INIT_LAUNCH_TICKS, true).Value = (ulong)System.DateTime.Now.AddDays(-7.5).Ticks;
        DataManager.Instance.Save();

        // After this, only calls made during the second boot are seen.
        PluginStandIn.Calls.Clear();
        Assert.True(GameFixture.Boot(GameHost.MainMenuOpen, data));
        Assert.Contains("Kochava.SendEvent SeventhDay ", PluginStandIn.Calls);
        Assert.Equal(7, DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.KOCHAVA_RETENTION, true).Value);
    }
}
