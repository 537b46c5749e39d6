/*
 * Each frame, swaps the reference resolution's width and height when the main camera is wider than
 * tall, so canvas scaling follows landscape or portrait.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenController : MonoBehaviour 
{
    public Vector2 ReferenceResolution;
	public CanvasScaler CanvasScaler;
	
	// Update is called once per frame
	void Update ()
	{
	    float aspect = Camera.main.aspect;

	    if (aspect > 1.0f)
	    {
	        CanvasScaler.referenceResolution = new Vector2(ReferenceResolution.y, ReferenceResolution.x);
	    }
	    else
	    {
	        CanvasScaler.referenceResolution = ReferenceResolution; ;
	    }
	}
}
