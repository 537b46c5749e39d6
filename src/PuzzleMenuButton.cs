/*
 * Swaps a menu button between its enabled and disabled artwork. It sets both the normal image and
 * the pressed sprite in one call.
 */
using IXTADOR.Core.Data;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleMenuButton : MonoBehaviour {
	public Button button;
	public Image buttonImage;
	public Sprite enabledState;
	public Sprite enabledStateHighlight;
	public Sprite disabledState;
	public Sprite disabledStateHighlight;

	public void SetSpriteState (bool enabled) {
		buttonImage.sprite = enabled  ? enabledState : disabledState;

		// SpriteState is a struct, so it is copied, edited and assigned back for the change to
		// take effect.
		SpriteState newState = button.spriteState;

		newState.pressedSprite = enabled ? enabledStateHighlight : disabledStateHighlight;

		button.spriteState = newState;
	}
}
