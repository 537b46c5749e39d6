/*
 * Builds a popup list of sort options. SortPackController instantiates SortCell rows from a
 * prefab; each row holds a sort type number and a callback. Tapping a row pops the overlay first
 * and then passes its type to the callback. SetSelectedCell highlights the row whose type matches
 * and falls back to type 6 when none does. The static Instance refers to the popup while it is
 * enabled, and disabling it runs the close callback once.
 */
using System;
using Jigsaw.UI;
using TMPro;
using PrideDex.LazyLayout;
using UnityEngine;
using UnityEngine.UI;

public class SortCell : MonoBehaviour {
	public TextMeshProUGUI titleText;

	public GameObject Selected;

	public Action<int> Callback;
	public int SortType;

	public void Initialize(string text, int sorttype, Action<int> callback) {
		titleText.text = text;
		Callback = callback;
		SortType = sorttype;

		// Phone font size cheat
		LayoutElement le = this.gameObject.GetComponent<LayoutElement>();
		// Phone rows get twice the height and a larger font.
		if (LazyLayoutController.IsTablet()) {
			le.minHeight = 50f;
		} else {
			le.minHeight = 100f;
			titleText.fontSize = 60;
		}

	}

	public void OnSelected() {
		JigsawMenuManager.Instance.PopOverlay();
		// The overlay is popped before the callback runs, so the callback acts with the popup
		// already dismissed.
		Callback( SortType );
	}

	public void SetSelected(bool selected) {
		Selected.SetActive(selected);
		if (selected) {
			titleText.color = JigsawConstants.Colors.TEXT_COLOR_GOLD;
		}
	}
}

public class SortPackController : OverlayController {
	
	public SortCell CellPrefab;
	public Transform CellParent;

	public RectTransform BGPopup;

	private Action closeCallback;
	public static SortPackController Instance = null;


	#region private methods
	protected override void OnEnable() {
		base.OnEnable();
		Instance = this;
		DimmerVisible = false;
		DimmerPopOverlay = true; // default behaviour now
		NoDimmer = false;
	}

	protected override void OnDisable() {
		base.OnDisable();
		Instance = null;

		if(closeCallback != null) {
			closeCallback();
			closeCallback = null;
		}
	}

	#endregion

	public void OffsetFromRectTransform(RectTransform location) {
		// Puts the popup's top-right corner two thirds of the anchor's height below the anchor's
		// position: a 90-high anchor gives 60 below.
		Vector2 pos = new Vector2(location.position.x, location.position.y - ((location.rect.height*2) / 3));
		BGPopup.pivot = new Vector2(1.0f, 1.0f);
		BGPopup.position = pos;
	}

	public void SetSelectedCell(int selected) {
		SortCell[] cells = GetComponentsInChildren<SortCell>();

		if(cells.Length == 0) {
			return;
		}

		bool found = false;

		foreach(SortCell sc in cells) {
			if(sc.SortType == selected) {
				sc.SetSelected(true);
				found = true;
			} else {
				sc.SetSelected(false);
			}
		}

		if(!found) {
			// No row carried the requested type, so the row for type 6 is highlighted instead.
			SetSelectedCell(6);
		}
	}
	public void AddSortCell(string title, int stype, Action<int> callback) {

		SortCell sortCell = Instantiate(CellPrefab, CellParent);
		
		sortCell.Initialize(title, stype, callback);
	}

	public void SetCloseCallback(Action callback) {
		closeCallback = callback;
	}
}
