/*
 * Configures the settings panel on each enable. It shows premium-only buttons by purchase state
 * and tablet or phone buttons by device class. It logs an analytics event and hooks the
 * notification counter, which OnDisable unhooks. It also fills the short and long version labels
 * and scrolls the content back to the top.
 */
using Jigsaw.UI;
using PrideDex.LazyLayout;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsPanelController : PanelController {
	public JigsawSettingsButtonController[] PremiumButtons;
	public JigsawSettingsButtonController[] TabletOnly;
	public JigsawSettingsButtonController[] PhoneOnly;
	public PuzzleHelpshiftNotificationCounter SettingsButtonNotificationCounter;

	public TextMeshProUGUI VersionNumberButton;

	public TextMeshProUGUI VersionNumberLong;

	public ScrollRect SettingsContent;

	protected override void Start() {
		base.Start();

		// Scrolls the list back to the top, which OnEnable repeats on every later showing.
		SettingsContent.verticalNormalizedPosition = 1;
	}

	protected override void OnEnable() {
		base.OnEnable();

		bool isPremium = StoreManager.IsPremiumUnlocked();

		//Set button hidden/locked depending on if the user is premium or not
		foreach(JigsawSettingsButtonController JSBC in PremiumButtons) {
			JSBC.gameObject.SetActive(isPremium);
		}

		//Set button hidden/locked depending on the device being tablet or not
		foreach(JigsawSettingsButtonController JSBC in TabletOnly) {
			JSBC.gameObject.SetActive(LazyLayoutController.IsTablet());
		}

		foreach(JigsawSettingsButtonController JSBC in PhoneOnly) {
			JSBC.gameObject.SetActive(!LazyLayoutController.IsTablet());
		}

		AnalyticsManager.SendEvent(new SettingsOpenEvent());

		SettingsButtonNotificationCounter.RegisterNotificationEvent();
		SettingsButtonNotificationCounter.SetInitialCount();

		// Current App Version, short form
		string version = Application.version;
		// The short form drops the last dot-separated part: "1.4.2" becomes "1.4".
		int idx = version.LastIndexOf('.');
		VersionNumberButton.text = Application.version.Substring(0, idx);

		// Android Version Code
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		int versionCode = currentActivity.Call<int>("getVersionCode");
		// Appends four digits of the Android version code starting at the third: 123456 gives
		// "3456", so the code needs at least six digits.
		VersionNumberLong.text = Application.version + "." + versionCode.ToString().Substring(2, 4);

		VersionNumberLong.text += "_Google";

		SettingsContent.verticalNormalizedPosition = 1;
	}

	protected override void OnDisable() {
		base.OnDisable();

		SettingsButtonNotificationCounter.UnregisterNotificationEvent();
	}
}
