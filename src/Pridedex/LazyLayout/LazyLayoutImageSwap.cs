using UnityEngine;
using UnityEngine.UI;

namespace PrideDex.LazyLayout
{
	/// <summary>
	/// Swaps an image according to the device orienation.
	/// 
	/// Take an UI image (with or without an anchor) in your scene and attach this helper to it.
	/// Than you can determine for your portrait and landscape layout a different sprite. 
	/// 
	/// When the device or the orientation changes each image is swapped by the correct sprite in the game at runtime.
	/// 
	/// </summary>
	public class LazyLayoutImageSwap : MonoBehaviour, ILazyLayoutControllerProtocol
	{
		/// <summary>
		/// Sprite used in portrait. SpriteL is used in landscape.
		/// </summary>
		public Sprite SpriteP;
		public Sprite SpriteL;

		private Image image;

		void Start ()
		{	
			image = GetComponent<Image> ();

			LazyLayoutController.Instance.AddListener (this);

			SetImage();
		}

		public void OrientationChangedFromRotation(){
			SetImage();
		}

		public void SetImage(){
			// A sprite is swapped in only when both are set. Otherwise the image keeps its current
			// sprite.
			if (SpriteP != null && SpriteL != null) {
				image.sprite = LazyLayoutController.IsPortrait () ? SpriteP : SpriteL;
			} else {
				// Passes when both sprites are empty, meaning the component is deliberately
				// unused. Fails when exactly one of them is set.
				MWAssert.MustBeFalse (SpriteP != null || SpriteL != null, "A sprite is missing: P=" + SpriteP + ", L=" + SpriteL);
			}
		}

		void OnDestroy ()
		{
			LazyLayoutController.Instance.RemoveListener (this);
		}

	}
}
