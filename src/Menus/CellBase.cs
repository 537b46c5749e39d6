using System;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the menu cells: an image from an ImageCache with its loading state, the analytics
/// location of the cell, and its size from a width or a height at a fixed aspect ratio.
/// </summary>
public class CellBase : EnhancedScrollerCellView
{
	public RawImage DownloadImage;

	public GameObject LoadingIndicator;

	public LocationNode StoreLocation = new LocationNode();

	public bool ResetStoreEntryPath;

	public Action<CellBase> SelectedCallack;

	/// <summary>
	/// Width over height.
	/// </summary>
	public float AspectRatio = 1f;

	protected ImageCache imageCache;

	protected ImageCacheInfo imageCacheInfo;

	protected bool isLoading;

	protected virtual void Start()
	{
		UpdateLoadingUI();
	}

	protected virtual void OnDisable()
	{
	}

	/// <summary>
	/// Lets go of the image shown so far and shows the loading state; subclasses ask the cache for
	/// the new image after this.
	/// </summary>
	protected virtual void LoadData()
	{
		ReleaseImage();
		isLoading = true;
		UpdateLoadingUI();
	}

	public void ForceLoadData()
	{
		LoadData();
	}

	protected virtual void SetImage(Texture2D texture)
	{
		DownloadImage.texture = texture;
		isLoading = false;
		UpdateLoadingUI();
	}

	protected void ClearImage()
	{
		DownloadImage.texture = null;
		isLoading = false;
		UpdateLoadingUI();
	}

	protected void UpdateLoadingUI()
	{
		if (LoadingIndicator != null)
		{
			LoadingIndicator.SetActive(isLoading);
		}
	}

	public void ReleaseImage()
	{
		if (imageCacheInfo != null && imageCache != null)
		{
			imageCache.DerefImage(imageCacheInfo, SetImage);
		}
		imageCacheInfo = null;
		if (DownloadImage != null)
		{
			DownloadImage.texture = null;
		}
	}

	public void SetDimensionByWidth(float width)
	{
		SetSize(width, width / AspectRatio);
	}

	public void SetDimensionByHeight(float height)
	{
		SetSize(height * AspectRatio, height);
	}

	private void SetSize(float width, float height)
	{
		GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
		LayoutElement layout = GetComponent<LayoutElement>();
		if (layout != null)
		{
			layout.preferredWidth = width;
			layout.preferredHeight = height;
		}
	}

	public virtual void UpdateUIStates()
	{
	}
}
