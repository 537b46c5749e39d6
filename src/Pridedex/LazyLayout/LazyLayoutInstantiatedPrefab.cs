/*
 * Stores four parallel sets of rect transform values, suffixed _PP, _LP, _PT and _LT, each with
 * position, size, anchor min and max, pivot, rotation and scale. The fields are public, so Unity
 * serializes them with the component. HideInInspector keeps them out of the Inspector, so they can
 * be changed only from code or by the serializer, not by hand.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PrideDex.LazyLayout
{	
	public class LazyLayoutInstantiatedPrefab : MonoBehaviour {
		
		/// <summary>
		/// Size, anchors and pivot are Vector2 while position, rotation and scale are Vector3, so
		/// rotation is held as Euler-style components rather than a Quaternion.
		/// </summary>
		[HideInInspector]
		public Vector3 Position_PP;
		[HideInInspector]
		public Vector2 Size_PP;
		[HideInInspector]
		public Vector2 AnchorMin_PP;
		[HideInInspector]
		public Vector2 AnchorMax_PP;
		[HideInInspector]
		public Vector2 Pivot_PP;
		[HideInInspector]
		public Vector3 Rotation_PP;
		[HideInInspector]
		public Vector3 Scale_PP;

		[HideInInspector]
		public Vector3 Position_LP;
		[HideInInspector]
		public Vector2 Size_LP;
		[HideInInspector]
		public Vector2 AnchorMin_LP;
		[HideInInspector]
		public Vector2 AnchorMax_LP;
		[HideInInspector]
		public Vector2 Pivot_LP;
		[HideInInspector]
		public Vector3 Rotation_LP;
		[HideInInspector]
		public Vector3 Scale_LP;

		[HideInInspector]
		public Vector3 Position_PT;
		[HideInInspector]
		public Vector2 Size_PT;
		[HideInInspector]
		public Vector2 AnchorMin_PT;
		[HideInInspector]
		public Vector2 AnchorMax_PT;
		[HideInInspector]
		public Vector2 Pivot_PT;
		[HideInInspector]
		public Vector3 Rotation_PT;
		[HideInInspector]
		public Vector3 Scale_PT;

		[HideInInspector]
		public Vector3 Position_LT;
		[HideInInspector]
		public Vector2 Size_LT;
		[HideInInspector]
		public Vector2 AnchorMin_LT;
		[HideInInspector]
		public Vector2 AnchorMax_LT;
		[HideInInspector]
		public Vector2 Pivot_LT;
		[HideInInspector]
		public Vector3 Rotation_LT;
		[HideInInspector]
		public Vector3 Scale_LT;

		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}

	}
}
