using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Calls Method each frame the left mouse button is held over this object's collider, not just once
/// per click.
/// </summary>
public class WorldSpaceButton : MonoBehaviour {

	public UnityEvent Method;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
        if (Input.GetMouseButton(0)) 
		{
			RaycastHit raycastHit = new RaycastHit();
			// Needs a camera tagged MainCamera; the ray only hits 3D colliders.
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			if (Physics.Raycast(ray, out raycastHit))
			{
				// The mouse click was on this GameObject's collider
				if(raycastHit.collider.gameObject == this.gameObject)
				{
					performTouch();
				}
			}
		}
	}

	private void performTouch()
	{
		Method.Invoke();
	}
}
