using UnityEngine;
using UnityEngine.UI;


namespace PrideDex.LazyLayout
{
	/// <summary>
	/// Extends Unity's Layout Element Component by adding some awesome new characteristics that will help you to build your mobile UI faster.
	/// The main ability is to define different Layout settings for each device and device orientations.
	/// 
	/// Here you will find all the same settings as in the standard layout element component with the extension that you specify these settings for each device and device orientation. 
	/// When the device orientation or the device changes these settings are automatically applied at runtime. This way you don't have to write any code, which just saves you time and your fingers. 
	/// </summary>
	[RequireComponent (typeof (LayoutElement))]
	public class LazyLayoutLayoutElementExtension : MonoBehaviour,ILazyLayoutControllerProtocol
	{	

		/// <summary>
		/// Same four-case layout as the horizontal group extension. One block of fields is applied
		/// per device and orientation.
		/// </summary>
		[Header ("Portait Phone", order = 0)]
		public bool IgnoreLayoutPortraitPhone;
		public float MinWidthPortraitPhone;
		public float MinHeightPortraitPhone;
		public float PreferredWidthPortraitPhone;
		public float PreferredHeightPortraitPhone;
		public float FlexibleWidthPortraitPhone;
		public float FlexibleHeightPortraitPhone;

		[Header ("Landscape Phone", order = 2), Space (5, order = 1)]
		public bool IgnoreLayoutLandscapePhone;
		public float MinWidthLandscapePhone;
		public float MinHeightLandscapePhone;
		public float PreferredWidthLandscapePhone;
		public float PreferredHeightLandscapePhone;
		public float FlexibleWidthLandscapePhone;
		public float FlexibleHeightLandscapePhone;

		[Header ("Portait Tablet", order = 4), Space (5, order = 3)]
		public bool IgnoreLayoutPortraitTablet;
		public float MinWidthPortraitTablet;
		public float MinHeightPortraitTablet;
		public float PreferredWidthPortraitTablet;
		public float PreferredHeightPortraitTablet;
		public float FlexibleWidthPortraitTablet;
		public float FlexibleHeightPortraitTablet;

		[Header ("Landscape Tablet", order = 6), Space (5, order = 5)]
		public bool IgnoreLayoutLandscapeTablet;
		public float MinWidthLandscapeTablet;
		public float MinHeightLandscapeTablet;
		public float PreferredWidthLandscapeTablet;
		public float PreferredHeightLandscapeTablet;
		public float FlexibleWidthLandscapeTablet;
		public float FlexibleHeightLandscapeTablet;

		#region internal vars

		/// <summary>
		/// RequireComponent makes sure a LayoutElement exists, so GetComponent in Start returns a
		/// value.
		/// </summary>
		LayoutElement layoutElement;

		#endregion internal vars

		void Start ()
		{

			layoutElement = GetComponent<LayoutElement> ();

			LazyLayoutController.Instance.AddListener (this);

			// Runs once at start so the element matches the current orientation before any
			// rotation event arrives.
			updateLayout ();
		}

		public void OrientationChangedFromRotation ()
		{
			updateLayout ();
		}

		void updateLayout ()
		{
			// Portrait is checked before device type. The else-if chain covers the remaining two
			// landscape cases, so exactly one block runs.
			if (LazyLayoutController.IsPortrait ()) {
				if (LazyLayoutController.IsTablet ()) {
					// PortraitTablet
					layoutElement.ignoreLayout = IgnoreLayoutPortraitTablet;
					layoutElement.minWidth = MinWidthPortraitTablet;
					layoutElement.minHeight = MinHeightPortraitTablet;
					layoutElement.preferredWidth = PreferredWidthPortraitTablet;
					layoutElement.preferredHeight = PreferredHeightPortraitTablet;
					layoutElement.flexibleWidth = FlexibleWidthPortraitTablet;
					layoutElement.flexibleHeight = FlexibleHeightPortraitTablet;
				} else {
					// PortraitPhone
					layoutElement.ignoreLayout = IgnoreLayoutPortraitPhone;
					layoutElement.minWidth = MinWidthPortraitPhone;
					layoutElement.minHeight = MinHeightPortraitPhone;
					layoutElement.preferredWidth = PreferredWidthPortraitPhone;
					layoutElement.preferredHeight = PreferredHeightPortraitPhone;
					layoutElement.flexibleWidth = FlexibleWidthPortraitPhone;
					layoutElement.flexibleHeight = FlexibleHeightPortraitPhone;
				}
			} else if (LazyLayoutController.IsTablet ()) {
				// LandscapeTablet
				layoutElement.ignoreLayout = IgnoreLayoutLandscapeTablet;
				layoutElement.minWidth = MinWidthLandscapeTablet;
				layoutElement.minHeight = MinHeightLandscapeTablet;
				layoutElement.preferredWidth = PreferredWidthLandscapeTablet;
				layoutElement.preferredHeight = PreferredHeightLandscapeTablet;
				layoutElement.flexibleWidth = FlexibleWidthLandscapeTablet;
				layoutElement.flexibleHeight = FlexibleHeightLandscapeTablet;
			} else {
				// LandscapePhone
				layoutElement.ignoreLayout = IgnoreLayoutLandscapePhone;
				layoutElement.minWidth = MinWidthLandscapePhone;
				layoutElement.minHeight = MinHeightLandscapePhone;
				layoutElement.preferredWidth = PreferredWidthLandscapePhone;
				layoutElement.preferredHeight = PreferredHeightLandscapePhone;
				layoutElement.flexibleWidth = FlexibleWidthLandscapePhone;
				layoutElement.flexibleHeight = FlexibleHeightLandscapePhone;
			}
		}

		void OnDestroy ()
		{
			// Pairs with AddListener in Start.
			LazyLayoutController.Instance.RemoveListener (this);
		}

	}
}
