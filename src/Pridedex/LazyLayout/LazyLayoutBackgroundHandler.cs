/*
 * Fits a background Image to the current orientation and re-runs on every rotation reported by
 * LazyLayoutController. Awake records the laid-out rect. Each SetBackground call restores and
 * measures that rect, swaps portrait and landscape sprites, optionally resizes to keep the
 * sprite's aspect ratio, and optionally rotates. Start registers the listener and OnDestroy
 * unregisters it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PrideDex.LazyLayout
{
	public class LazyLayoutBackgroundHandler : MonoBehaviour, ILazyLayoutControllerProtocol
	{
		[Tooltip ("This will resize the background so that it is sized to the width in portrait and the height in landscape. It lets the other dimension scale off the screen.")]
		public bool SizeToFit = false;
		[Tooltip ("If both sprites exist then it will swap sprites.")]
		public Sprite SpriteP = null;
		[Tooltip ("If both sprites exist then it will swap sprites.")]
		public Sprite SpriteL = null;
		[Tooltip ("Override the native aspect ratio of the current sprite (width/height).")]
		public float OverrideWidthAspectRatio = 0;
		[Tooltip ("This specifies which orientation will be rotated, if any.")]
		public Orientation Rotate = Orientation.None;
		[Tooltip ("Degrees a specific orientation will be rotated.")]
		public float RotationAmount = 90;

		private Image image;
		// The rect as laid out, put back before each call so it is measured on the current screen.
		private Vector2 layoutAnchorMin, layoutAnchorMax, layoutSizeDelta;

		/// <summary>
		/// Captured in Awake, before Start or any orientation callback has altered the rect.
		/// </summary>
		void Awake ()
		{
			RectTransform rt = (RectTransform)transform;
			layoutAnchorMin = rt.anchorMin;
			layoutAnchorMax = rt.anchorMax;
			layoutSizeDelta = rt.sizeDelta;
		}

		void Start ()
		{
			LazyLayoutController.Instance.AddListener (this);
			SetBackground ();
		}

		public void OrientationChangedFromRotation ()
		{
			SetBackground ();
		}

		public void SetBackground ()
		{
			// Fetched lazily because SetBackground is public and may run before Start.
			if (image == null)
			{
				image = GetComponent<Image> ();
			}
			RectTransform rt = (RectTransform)transform;
			rt.anchorMin = layoutAnchorMin;
			rt.anchorMax = layoutAnchorMax;
			rt.sizeDelta = layoutSizeDelta;
			// Size is captured from the laid-out rect before anything below changes it, so the
			// rotation swap uses the original dimensions.
			Vector2 size = new Vector2 (rt.rect.width, rt.rect.height);

			if (SpriteP != null && SpriteL != null)
			{
				image.sprite = (LazyLayoutController.IsPortrait () ? SpriteP : SpriteL);
			}
	
			bool rotate90 = (Rotate == Orientation.PortraitAndLandscape) || ((LazyLayoutController.IsPortrait () && Rotate == Orientation.Portrait)) || (LazyLayoutController.IsLandscape () && Rotate == Orientation.Landscape);
			// Rotation is reset every call, so a rotation from the previous orientation does not
			// carry over when this one needs none.
			rt.localRotation = Quaternion.Euler (0, 0, 0);

			if (SizeToFit)
			{
				// SizeToFit expects the Image to hold a sprite or override sprite, since its rect
				// is read below.
				Sprite s = image.overrideSprite;
				if (s == null)
				{
					s = image.sprite;
				}

				float newWidth = 0;
				float newHeight = 0;
				//setup the aspect ratio
				float currentWidthAspectRatio = 1;
				if (s.rect.height > 0)
				{
					// A 200x100 sprite gives a width ratio of 2 and a height ratio of 0.5.
					currentWidthAspectRatio = s.rect.width / s.rect.height;
				}
				if (OverrideWidthAspectRatio > 0f)
				{
					currentWidthAspectRatio = OverrideWidthAspectRatio;
				}
				float currentHeightAspectRatio = 1f;
				if (currentWidthAspectRatio > 0f)
				{
					currentHeightAspectRatio = (1f / currentWidthAspectRatio);
				}

				if (LazyLayoutController.IsLandscape ())
				{
					//determine sizing

					if (rotate90)
					{
						//the sprite is rotated, match height
						newWidth = size.y;
						// Rotated in a 1920x1080 landscape rect with ratio 2, the width takes the
						// height: 1080 wide and 540 high, spanning the screen height once turned.
						newHeight = newWidth * currentHeightAspectRatio;
					}
					else
					{
						//match height
						newHeight = size.y;
						// Unrotated in the same rect, the height is 1080 and the width is 2160,
						// overflowing sideways.
						newWidth = newHeight * currentWidthAspectRatio;
					}
				}
				else
				{
					//match width
					newWidth = size.x;
					// In portrait, the width always matches the rect's width and the height
					// follows the aspect ratio.
					newHeight = newWidth * currentHeightAspectRatio;
				}

				//set the size and anchors of the transform
				rt.anchorMax = new Vector2 (.5f, .5f);
				rt.anchorMin = new Vector2 (.5f, .5f);
				rt.sizeDelta = new Vector2 (newWidth, newHeight);
			}

			if (rotate90)
			{
				if (!SizeToFit)
				{
					rt.anchorMax = new Vector2 (.5f, .5f);
					rt.anchorMin = new Vector2 (.5f, .5f);
					// Swapping width and height means that, after the default 90 degree turn, the
					// image covers the original rect.
					rt.sizeDelta = new Vector2 (size.y, size.x);
				}
				rt.localRotation = Quaternion.Euler (0, 0, RotationAmount);
			}

		}

		void OnDestroy ()
		{
			// Unregistering prevents the controller from calling a destroyed component.
			LazyLayoutController.Instance.RemoveListener (this);
		}
	}
}
