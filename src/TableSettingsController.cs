using IXTADOR.Core.Data;
using PrideDex.LazyLayout;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TableSettingsController : MonoBehaviour {
	public Toggle ToggleFullSize;

	public Toggle ToggleEdgeLock;

	public Slider Slider;
	public TextMeshProUGUI OnOffFullSizeText;

	public TextMeshProUGUI OnOffEdgeLockText;
	public TextMeshProUGUI WorkingSpaceText;

	public RawImage PuzzleSizePreviewArea;

	private DataVar<bool> fullSize;
	private DataVar<int> tableSize;

	private DataVar<bool> edgeLock;

	private void OnEnable() {
		// The true argument is passed for each setting. Values are read again on every enable, so
		// changes made elsewhere appear here.
		fullSize = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.TABLET_FULL_SIZE, true);
		tableSize = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.TABLE_SIZE, true);
		edgeLock = DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.GAME_TABLE_LOCK, true);

		ToggleFullSize.isOn = fullSize.Value;
		Slider.value        = tableSize.Value;
		ToggleEdgeLock.isOn = edgeLock.Value;

		updateImage();
	}

	// Use this for initialization
	private void Start() {
		// This is a hack to make sure that the whole numbers setting is only true when we switch from false to true.
		// Otherwise we won't be able to set a value for the slider (snaps to a whole number)
		Slider.wholeNumbers = false;
		Slider.wholeNumbers = true;
	}

	public void ToggleFullSizeChanged() {
		fullSize.Value = ToggleFullSize.isOn;

		OnOffFullSizeText.text = ToggleFullSize.isOn ? "On" : "Off";

		updateImage();
	}

	public void ToggleEdgeLockChanged() {
		edgeLock.Value = ToggleEdgeLock.isOn;

		OnOffEdgeLockText.text = ToggleEdgeLock.isOn ? "On" : "Off";
	}

	public void SliderChanged() {
		// The slider has whole-number steps, so the cast gives 0, 1 or 2. Any other value keeps
		// the current label.
		tableSize.Value = (int) Slider.value;

		var sizeText = WorkingSpaceText.text;

		switch (tableSize.Value) {
			case 0:
				sizeText = "Small";
				break;
			case 1:
				sizeText = "Medium";
				break;
			case 2:
				sizeText = "Large";
				break;
		}

		WorkingSpaceText.text = sizeText;

		updateImage();
	}

	void updateImage() {
		if (ToggleFullSize == null || Slider == null) {
			return;
		}

		var orientation = LazyLayoutController.IsLandscape() ? "l" : "p";

		var fsize = ToggleFullSize.isOn ? "full" : "square";

		// The resource name is made from orientation, fit mode and size, for example
		// "tableSetting-p-full-1". A missing file gives a null texture.
		var file = string.Format("tableSetting-{0}-{1}-{2}", orientation, fsize, tableSize.Value);

		PuzzleSizePreviewArea.texture = Resources.Load<Texture>("Misc/TableSize/" + file);
	}
}
