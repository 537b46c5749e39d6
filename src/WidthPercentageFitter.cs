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

		// sizeDelta is added to the span of the anchors, so with anchors stretched across the
		// parent a negative value shrinks the rect: a 400-wide parent at 75 percent gives -100,
		// which leaves 300. With anchors that do not stretch it is the width itself, 300.
		float anchorSpan = thisRT.anchorMax.x - thisRT.anchorMin.x;
		thisRT.sizeDelta = new Vector2(parentRT.rect.width*(PercentageWidthOfParent/100.0f - anchorSpan), thisRT.sizeDelta.y);
	}
}
