using UnityEngine;


/// <summary>
/// Runs in edit mode so the width updates live in the editor.
/// </summary>
[ExecuteInEditMode]
public class WidthPercentageFitter : MonoBehaviour
{
	[Range(0,100)]
	public float PercentageWidthOfParent;
	/// <summary>
	/// Cached on first Update; the parent must have a RectTransform.
	/// </summary>
	RectTransform parentRT, thisRT;

	void Start ()
	{
	}

	void Update () 
	{
		if(thisRT == null) 
		{
			thisRT = gameObject.GetComponent<RectTransform>();
		}

		if(parentRT == null)
		{
			parentRT = thisRT.parent.GetComponent<RectTransform>();
		}

		// With anchors stretched across the parent, sizeDelta is an offset, so a negative value
		// shrinks the rect. For example a 400-wide parent at 75 percent gives -100, which leaves
		// 300.
		float flipY = (thisRT.anchorMin.x == 0 && thisRT.anchorMax.x == 1) ? -1 : 1;
		thisRT.sizeDelta = new Vector2(flipY*parentRT.rect.width*(1 - PercentageWidthOfParent/100.0f), thisRT.sizeDelta.y);
	}
}
