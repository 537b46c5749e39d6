/*
 * Swaps a Button's normal, highlighted, pressed and disabled sprites between portrait and
 * landscape versions. It registers with LazyLayoutController in Awake and reapplies on each
 * rotation. Each pair is swapped only when both sprites are set; otherwise that state keeps its
 * current sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PrideDex.LazyLayout
{
	public class LazyLayoutButtonSwap : MonoBehaviour, ILazyLayoutControllerProtocol
	{
		public Sprite TargetSpriteP;
		public Sprite TargetSpriteL;

		public Sprite HighlightedSpriteP;
		public Sprite HighlightedSpriteL;

		public Sprite PressedSpriteP;
		public Sprite PressedSpriteL;

		public Sprite DisabledSpriteP;
		public Sprite DisabledSpriteL;

		private Image image;	//the image that the button is using
		private Button button;	//the button on the game object

		void Awake ()
		{
			image = GetComponent<Image> ();
			button = GetComponent<Button> ();

			LazyLayoutController.Instance.AddListener (this);
			SetImage ();
		}

		public void OrientationChangedFromRotation ()
		{
			SetImage ();
		}

		private void SetImage ()
		{
			bool isPortrait = LazyLayoutController.IsPortrait ();

			//change the color of the buttons based on the orientation
			SpriteState ss = button.spriteState;
			if (HighlightedSpriteP != null && HighlightedSpriteL != null)
			{
				ss.highlightedSprite = isPortrait ? HighlightedSpriteP : HighlightedSpriteL;
			}
			if (PressedSpriteP != null && PressedSpriteL != null)
			{
				ss.pressedSprite = isPortrait ? PressedSpriteP : PressedSpriteL;
			}
			if (DisabledSpriteP != null && DisabledSpriteL != null)
			{
				ss.disabledSprite = isPortrait ? DisabledSpriteP : DisabledSpriteL;
			}
			button.spriteState = ss;


			//change the look of the button
			if (TargetSpriteP != null && TargetSpriteL != null)
			{
				image.sprite = isPortrait ? TargetSpriteP : TargetSpriteL;
			}
		}

		void OnDestroy ()
		{
			// Removed on destroy so rotations no longer reach this component.
			LazyLayoutController.Instance.RemoveListener (this);
		}
	}
}
