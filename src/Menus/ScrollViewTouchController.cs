using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Tells when a finger goes down on and comes up from a scroll view.
/// </summary>
public class ScrollViewTouchController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public event Action TouchesBegan;

	public event Action TouchesEnded;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (TouchesBegan != null)
		{
			TouchesBegan();
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (TouchesEnded != null)
		{
			TouchesEnded();
		}
	}
}
