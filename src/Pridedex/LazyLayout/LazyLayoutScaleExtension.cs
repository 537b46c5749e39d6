/*
 * Sets the object's local scale to one of four Inspector-set vectors, picked by portrait versus
 * landscape and tablet versus phone. It applies the choice in Start and again on every rotation
 * the layout controller reports. It registers as a listener in Start and unregisters in OnDestroy,
 * so the controller instance must exist at both points.
 */
using UnityEngine;

namespace PrideDex.LazyLayout
{
	public class LazyLayoutScaleExtension : MonoBehaviour, ILazyLayoutControllerProtocol
	{

		[Header ("Portait Phone", order = 0)]
		public Vector3 ScalePortraitPhone = Vector3.one;

		[Header ("Landscape Phone", order = 2), Space (5, order = 1)]
		public Vector3 ScaleLandscapePhone = Vector3.one;

		[Header ("Portait Tablet", order = 4), Space (5, order = 3)]
		public Vector3 ScalePortraitTablet = Vector3.one;

		[Header ("Landscape Tablet", order = 6), Space (5, order = 5)]
		public Vector3 ScaleLandscapeTablet = Vector3.one;

		void Start ()
		{

			LazyLayoutController.Instance.AddListener (this);

			updateLayout ();
		}

		public void OrientationChangedFromRotation ()
		{
			updateLayout ();
		}

		void updateLayout ()
		{
			if (LazyLayoutController.IsPortrait ()) {
				if (LazyLayoutController.IsTablet ()) {
					// PortraitTablet
					this.transform.localScale = ScalePortraitTablet;
				} else {
					// PortraitPhone
					this.transform.localScale = ScalePortraitPhone;
				}
			} else {
				if (LazyLayoutController.IsTablet ()) {
					// LandscapeTablet
					this.transform.localScale = ScaleLandscapeTablet;
				} else {
					// LandscapePhone
					this.transform.localScale = ScaleLandscapePhone;
				}
			}
		}

		void OnDestroy ()
		{
			LazyLayoutController.Instance.RemoveListener (this);
		}

	}
}
