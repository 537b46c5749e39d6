using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Only one tooltip exists at a time. It destroys itself after the given duration or when
/// DismissTooltip is called.
/// </summary>
public class TooltipController : MonoBehaviour {

	public enum ToolTipDirection {
		Above,
		Below
	}

	public TextMeshProUGUI TooltipTextMesh = null;
	public Image TooltipArrow = null;

	private Coroutine dismissCoroutine = null;

	public static TooltipController CurrentTooltip = null;

	private void Awake() {
		// A second tooltip destroys itself, so callers must dismiss the current one before
		// creating a new one.
		if (CurrentTooltip == null) {
			CurrentTooltip = this;
		} else {
			Pridedex.Logging.Journal.LogWarning("A Tooltip already exists. Destroy the first tooltip before creating another");
			Destroy(gameObject);
		}
	}

	private void OnDestroy() {

		if (dismissCoroutine != null) {
			StopCoroutine(dismissCoroutine);
			dismissCoroutine = null;
		}

		// Clearing the static reference lets the next tooltip register in Awake; a second tooltip
		// that destroyed itself leaves the current one in place.
		if (CurrentTooltip == this) {
			CurrentTooltip = null;
		}

	}

	public void Initialize(string text, float tooltipDuration, RectTransform tooltipItem, ToolTipDirection toolTipDirection = ToolTipDirection.Above, Vector2 offset = default, float arrowXOffset = 0f) {
		TooltipTextMesh.text = text;

		dismissCoroutine = StartCoroutine(dismissAfterDuration(tooltipDuration));

		//We need the parent Canvas of the item the tooltip info is going to be attached to. We can modify the rect transform of the tooltip to sit above the item.
		Canvas parentCanvas = tooltipItem.GetComponentInParent<Canvas>();
		// Reparenting to the item's canvas lets the tooltip draw on top of the item's layout.
		transform.SetParent(parentCanvas.transform);

		RectTransform rectTransform = GetComponent<RectTransform>();
		rectTransform.position = new Vector2(tooltipItem.position.x + offset.x,
			tooltipItem.position.y + tooltipItem.rect.height * 0.75f + ((toolTipDirection == ToolTipDirection.Above) ? -1 : 1) * (tooltipItem.rect.height / 2) + offset.y);

		TooltipArrow.transform.localPosition = new Vector2(TooltipArrow.transform.localPosition.x + arrowXOffset, TooltipArrow.transform.localPosition.y);

		if (toolTipDirection == ToolTipDirection.Below) {
			rectTransform.pivot = new Vector2(rectTransform.pivot.x, 1f);
			// Below sets the pivot to the top and mirrors Above about the item: the top edge sits
			// as far under the item as Above's bottom edge sits over it.
			rectTransform.position = new Vector3(rectTransform.position.x, tooltipItem.position.y - (tooltipItem.rect.height * 0.75f - tooltipItem.rect.height / 2) + offset.y, rectTransform.position.z);

			RectTransform invertArrowContainer = TooltipArrow.GetComponent<RectTransform>();
			invertArrowContainer.anchorMin = new Vector2(invertArrowContainer.anchorMin.x, 1f);
			invertArrowContainer.anchorMax = new Vector2(invertArrowContainer.anchorMax.x, 1f);
			invertArrowContainer.localPosition = new Vector3(invertArrowContainer.localPosition.x, 0f, invertArrowContainer.localPosition.z);

			TooltipArrow.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
			// The arrow is rotated to point up and mirrored to the top edge.
			TooltipArrow.transform.localPosition = new Vector2(TooltipArrow.transform.localPosition.x, TooltipArrow.transform.localPosition.y * -1f);
		}
	}

	public void DismissTooltip() {
		Destroy(gameObject);
	}

	private IEnumerator dismissAfterDuration(float duration) {

		yield return new WaitForSeconds(duration);

		DismissTooltip();

		// Destroy is deferred until the end of the frame, so this line still runs.
		dismissCoroutine = null;
	}



}
