/*
 * Tracks the rectangle an orthographic camera shows in world units and its four edge coordinates,
 * and offers panning, stepwise zoom and animated moves and zooms. Update recomputes Frustum from
 * orthographicSize only when the size has changed and lockFrustum is off, but recomputes Left,
 * Right, Top and Bottom every frame from the camera's current position. calculateFrustum caps the
 * size by MaxFrustum, which SetMaxCameraZoom fills in. PanCamera and ZoomCamera do nothing while
 * cameraZoomLock is set. The timed overloads run as coroutines that write the camera each frame.
 */
using System.Collections;
using UnityEngine;

public class CameraZoom : MonoBehaviour
{
	[HideInInspector]
	public Rect Frustum = new Rect();
	[HideInInspector]
	public Rect MaxFrustum = new Rect();

	[HideInInspector]
	public float Left;
	[HideInInspector]
	public float Right;
	[HideInInspector]
	public float Top;
	[HideInInspector]
	public float Bottom;
	private float minCameraZoom;
	private float maxCameraZoom;

	public Camera mainCamera; // Set this

	private float lastZoom = 0.0f;
	private Vector2 lastPosition = Vector2.zero;

	public bool cameraZoomLock = false;
	public bool lockFrustum = false;

	[HideInInspector]
	public bool LockSquareFrustum = false;

	public GameObject ScrollUnlockButton = null;

	// Use this for initialization
	private void Start()
	{
		// Replaces any camera assigned in the inspector.
		mainCamera = Camera.main;
	}

	// Update is called once per frame
	private void Update()
	{
		float zoom = mainCamera.orthographicSize;
		Vector2 position = new Vector2(mainCamera.transform.localPosition.x, mainCamera.transform.localPosition.y);

		if (zoom != lastZoom)
		{
			lastZoom = zoom;
			if (!lockFrustum)
			{
				// While lockFrustum is set, Frustum keeps its old size even though the zoom
				// changes.
				Frustum = this.calculateFrustum(zoom);
			}
		}

		if (position != lastPosition)
		{
			lastPosition = position;
		}

		this.calculateFrustumEdges();
	}

	private Rect calculateFrustum(float cameraDistance)
	{	
		Mathf.Clamp(cameraDistance, this.minCameraZoom, this.maxCameraZoom);

		// Example: size 5 and aspect 1.6 give height 10 and width 16.
		float FrustumHeight = 2.0f * cameraDistance;
		float FrustumWidth = mainCamera.aspect * FrustumHeight;

		if (MaxFrustum.width > 0 && MaxFrustum.height > 0 )
		{
			// In case any rounding errors
			FrustumHeight = Mathf.Min(FrustumHeight, MaxFrustum.height);
			FrustumWidth = Mathf.Min(FrustumWidth, MaxFrustum.width);	
		}

		// Continuing the example, a square lock trims the width from 16 to 10.
		if (LockSquareFrustum)
		{
			if (FrustumWidth > FrustumHeight)
			{
				float minsize = FrustumHeight;
				FrustumWidth = Mathf.Min(minsize, FrustumWidth );
			}  
			else if (FrustumHeight > FrustumWidth)
			{
				float minsize = FrustumWidth;
				FrustumHeight = Mathf.Min(minsize, FrustumHeight );
			}
		}
		Vector2 pos = mainCamera.transform.localPosition;

		return new Rect(pos.x - FrustumWidth / 2.0f, pos.y - FrustumHeight / 2.0f, FrustumWidth, FrustumHeight);
	}

	public void SetMinCameraZoom(float cameraZoom)
	{
		this.minCameraZoom = cameraZoom;
	}

	public void SetMaxCameraZoom(float cameraZoom)
	{
		this.maxCameraZoom = cameraZoom;
		// calculateFrustum caps against the current MaxFrustum, so a later call with a larger
		// value still ends up capped by the earlier result.
		this.MaxFrustum = calculateFrustum(this.maxCameraZoom);
	}

	public void SetCameraZoom(float zoom)
	{
		// Taking the Min and Max of the two limits lets the clamp work even if they were set the
		// wrong way round. Storing lastZoom here stops Update from recomputing the same frustum.
		this.lastZoom = Mathf.Clamp(zoom, Mathf.Min(this.minCameraZoom, this.maxCameraZoom), Mathf.Max(this.minCameraZoom, this.maxCameraZoom));
		mainCamera.orthographicSize = this.lastZoom;
		this.Frustum = this.calculateFrustum(this.lastZoom);

		this.calculateFrustumEdges();
	}

	public void SetCameraZoom(float zoom, float time)
	{
		StartCoroutine(ZoomCamera(zoom, time));
	}

	private void calculateFrustumEdges()
	{
		this.Left = mainCamera.transform.localPosition.x - (this.Frustum.width / 2.0f);
		this.Right = mainCamera.transform.localPosition.x + (this.Frustum.width / 2.0f);
		this.Top = mainCamera.transform.localPosition.y + (this.Frustum.height / 2.0f);
		this.Bottom = mainCamera.transform.localPosition.y - (this.Frustum.height / 2.0f);
	}

	public void SetZoomLock(bool cameraLock, bool showButton = true)
	{
		this.cameraZoomLock = cameraLock;
		if (ScrollUnlockButton != null && showButton)
		{
			ScrollUnlockButton.SetActive(this.cameraZoomLock);
		}
	}

	public void PanCamera(Vector2 movement)
	{
		if(cameraZoomLock)
		{
			return;
		}
		this.mainCamera.transform.Translate(movement.x, movement.y, 0);
	}

	public void ZoomCamera(float zoom)

	{
		if(cameraZoomLock)
		{
			return;
		}

		// A step is refused only once the size is already beyond 80% of the minimum or 120% of the
		// maximum. With a minimum of 2, a zoom-in is refused below 1.6, but a single large step
		// can still pass those bounds.
		if ((mainCamera.orthographicSize < (minCameraZoom * 0.8) && zoom < 0) || (mainCamera.orthographicSize > (maxCameraZoom * 1.2) && zoom > 0))
		{
			
			return;
		}
		
		mainCamera.orthographicSize += zoom;
		
	}

	public void OnDrawGizmos()
	{
		Vector3 originpos = new Vector3(mainCamera.transform.localPosition.x, mainCamera.transform.localPosition.y, 0.0f);
		Vector3 dimentions = new Vector3(this.Frustum.width, this.Frustum.height, 0.1f);
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(originpos, dimentions);
	}

	public void SetCameraPosition(Vector3 position)
	{
		StartCoroutine(MoveCamera(position));
	}

	public void SetCameraPosition(Vector3 position, float time)
	{
		StartCoroutine(MoveCamera(position, time));
	}

	private IEnumerator MoveCamera(Vector3 destination)
	{
		float magnitude = Vector3.Distance(mainCamera.transform.localPosition, destination);
		// Eases 5% of the remaining distance each frame until within 5% of the starting distance.
		// A zero starting distance ends the loop at once.
		while (Vector3.Distance(mainCamera.transform.localPosition, destination) > (magnitude*0.05))
		{
			mainCamera.transform.localPosition = Vector3.Lerp(mainCamera.transform.localPosition, destination, 0.05f);
			yield return null;
		}
	}

	private IEnumerator MoveCamera(Vector3 destination, float time)
	{
		Vector3 origin = mainCamera.transform.localPosition;

		float clock = 0.0f;
		while (clock < 1.0f)
		{
			mainCamera.transform.localPosition = Vector3.Lerp(origin, destination, clock);
			// A zero time makes the step infinite, so the loop ends after one frame.
			clock += Time.deltaTime / time;
			yield return null;
		}

		// The loop stops before clock reaches 1, so this snaps the camera to the exact
		// destination.
		mainCamera.transform.localPosition = destination;
	}

	private IEnumerator ZoomCamera(float zoom, float time)
	{
		float origin = mainCamera.orthographicSize;

		float clock = 0.0f;
		while (clock < 1.0f)
		{
			mainCamera.orthographicSize = Mathf.Lerp(origin, zoom, clock);
			clock += Time.deltaTime / time;
			yield return null;
		}

		// Snaps to the exact target after the last partial step. The value is not clamped to the
		// zoom limits.
		mainCamera.orthographicSize = zoom;
	}
}
