using UnityEngine;
using UnityEngine.UI;

namespace PrideDex.LazyLayout
{
	/// <summary>
	/// Extends Unity's Horizontal Layout Group Component by adding some awesome new characteristics that will help you to build your mobile UI faster.
	/// The main ability is to define different Layout settings for each device and device orientations.
	/// 
	/// Here you will find all the same settings as in the standard horizontal layout group component with the extension that you specify these settings for each device and device orientation. 
	/// When the device orientation or the device changes these settings are automatically applied at runtime. This way you don't have to write any code, which just saves you time and your fingers. 
	/// </summary>
	public class LazyLayoutHorizontalLayoutGroupExtension : MonoBehaviour, ILazyLayoutControllerProtocol
	{

		// ###  LAYOUT GROUP - EXTENSION ###

		[Header("Portait Phone", order = 0)]
		public float SpacingPortraitPhone;
		/// <summary>
		/// Each device and orientation has its own block of fields; updateLayout copies exactly one
		/// block onto the layout group, picked by IsPortrait and then IsTablet.
		/// </summary>
		public bool ChildForceExpandWidthPortraitPhone;
		public bool ChildForceExpandHeightPortraitPhone;
		public bool ChildControlsSizeWidthPortraitPhone;
		public bool ChildControlsSizeHeightPortraitPhone;
		/// <summary>
		/// Padding packs left, right, top and bottom into x, y, z and w. Each is cast to int, so
		/// the fraction is dropped: 12.9 becomes 12, and -0.5 becomes 0.
		/// </summary>
		public Vector4 PaddingPortraitPhone;

		[Header ("Landscape Phone", order = 2), Space (5, order = 1)]
		public float SpacingLandscapePhone;
		public bool ChildForceExpandWidthLandscapePhone;
		public bool ChildForceExpandHeightLandscapePhone;
		public bool ChildControlsSizeWidthLandscapePhone;
		public bool ChildControlsSizeHeightLandscapePhone;
		public Vector4 PaddingLandscapePhone;

		[Header ("Portait Tablet", order = 4), Space (5, order = 3)]
		public float SpacingPortraitTablet;
		public bool ChildForceExpandWidthPortraitTablet;
		public bool ChildForceExpandHeightPortraitTablet;
		public bool ChildControlsSizeWidthPortraitTablet;
		public bool ChildControlsSizeHeightPortraitTablet;
		public Vector4 PaddingPortraitTablet;

		[Header ("Landscape Tablet", order = 6), Space (5, order = 5)]
		public float SpacingLandscapeTablet;
		public bool ChildForceExpandWidthLandscapeTablet;
		public bool ChildForceExpandHeightLandscapeTablet;
		public bool ChildControlsSizeWidthLandscapeTablet;
		public bool ChildControlsSizeHeightLandscapeTablet;
		public Vector4 PaddingLandscapeTablet;

		#region internal vars

		/// <summary>
		/// Assumes a HorizontalLayoutGroup sits on the same GameObject. Nothing requires one, so if
		/// it is missing the field stays null and updateLayout throws on its first assignment.
		/// </summary>
		HorizontalLayoutGroup horizontalLayoutGroup;

		#endregion internal vars

		void Start ()
		{

			// The group has to be cached before the first updateLayout call below, because that
			// call writes straight into it.
			horizontalLayoutGroup = GetComponent<HorizontalLayoutGroup> ();

			// Registering is what lets OrientationChangedFromRotation be called later. OnDestroy
			// must remove the same listener again.
			LazyLayoutController.Instance.AddListener (this);

			// Applies the current orientation at once, so the group does not wait for a rotation
			// to get its settings.
			updateLayout ();
		}

		public void OrientationChangedFromRotation ()
		{
			updateLayout ();
		}

		void updateLayout ()
		{
			// Orientation is checked first, then device type. This gives four exclusive cases, and
			// every case writes every property, so nothing is left over from the previous
			// orientation.
			if (LazyLayoutController.IsPortrait ()) {
				if (LazyLayoutController.IsTablet ()) {
					// PortraitTablet
					horizontalLayoutGroup.spacing = SpacingPortraitTablet;
					horizontalLayoutGroup.childForceExpandWidth = ChildForceExpandWidthPortraitTablet;
					horizontalLayoutGroup.childForceExpandHeight = ChildForceExpandHeightPortraitTablet;
					horizontalLayoutGroup.childControlWidth = ChildControlsSizeWidthPortraitTablet;
					horizontalLayoutGroup.childControlHeight = ChildControlsSizeHeightPortraitTablet;
					// The padding fields are written one at a time, in place on the group's
					// padding object.
					horizontalLayoutGroup.padding.left = (int)PaddingPortraitTablet.x;
					horizontalLayoutGroup.padding.right = (int)PaddingPortraitTablet.y;
					horizontalLayoutGroup.padding.top = (int)PaddingPortraitTablet.z;
					horizontalLayoutGroup.padding.bottom = (int)PaddingPortraitTablet.w;
				} else {
					// PortraitPhone
					horizontalLayoutGroup.spacing = SpacingPortraitPhone;
					horizontalLayoutGroup.childForceExpandHeight = ChildForceExpandHeightPortraitPhone;
					horizontalLayoutGroup.childForceExpandWidth = ChildForceExpandWidthPortraitPhone;
					horizontalLayoutGroup.childControlWidth = ChildControlsSizeWidthPortraitPhone;
					horizontalLayoutGroup.childControlHeight = ChildControlsSizeHeightPortraitPhone;
					horizontalLayoutGroup.padding.left = (int)PaddingPortraitPhone.x;
					horizontalLayoutGroup.padding.right = (int)PaddingPortraitPhone.y;
					horizontalLayoutGroup.padding.top = (int)PaddingPortraitPhone.z;
					horizontalLayoutGroup.padding.bottom = (int)PaddingPortraitPhone.w;
				}
			} else {
				if (LazyLayoutController.IsTablet ()) {
					// LandscapeTablet
					horizontalLayoutGroup.spacing = SpacingLandscapeTablet;
					horizontalLayoutGroup.childForceExpandHeight = ChildForceExpandHeightLandscapeTablet;
					horizontalLayoutGroup.childForceExpandWidth = ChildForceExpandWidthLandscapeTablet;
					horizontalLayoutGroup.childControlWidth = ChildControlsSizeWidthLandscapeTablet;
					horizontalLayoutGroup.childControlHeight = ChildControlsSizeHeightLandscapeTablet;
					horizontalLayoutGroup.padding.left = (int)PaddingLandscapeTablet.x;
					horizontalLayoutGroup.padding.right = (int)PaddingLandscapeTablet.y;
					horizontalLayoutGroup.padding.top = (int)PaddingLandscapeTablet.z;
					horizontalLayoutGroup.padding.bottom = (int)PaddingLandscapeTablet.w;
				} else {
					// LandscapePhone
					horizontalLayoutGroup.spacing = SpacingLandscapePhone;
					horizontalLayoutGroup.childForceExpandHeight = ChildForceExpandHeightLandscapePhone;
					horizontalLayoutGroup.childForceExpandWidth = ChildForceExpandWidthLandscapePhone;
					horizontalLayoutGroup.childControlWidth = ChildControlsSizeWidthLandscapePhone;
					horizontalLayoutGroup.childControlHeight = ChildControlsSizeHeightLandscapePhone;
					horizontalLayoutGroup.padding.left = (int)PaddingLandscapePhone.x;
					horizontalLayoutGroup.padding.right = (int)PaddingLandscapePhone.y;
					horizontalLayoutGroup.padding.top = (int)PaddingLandscapePhone.z;
					horizontalLayoutGroup.padding.bottom = (int)PaddingLandscapePhone.w;
				}
			}
		}

		void OnDestroy ()
		{
			// Undoes the AddListener from Start, so the controller keeps no reference to a
			// destroyed component.
			LazyLayoutController.Instance.RemoveListener (this);
		}

	}
}
