using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The small picture of the solved puzzle. The controller pans it by moving this object; a pinch
/// zooms the picture area inside it, one step per frame.
/// </summary>
public class PuzzlePreview : MonoBehaviour
{
	public RawImage PreviewImage;
	public RectTransform PictureArea;
	public float ZoomStep = 0.05f;
	public float MaxZoom = 3f;

	public void SetPreviewTexture(Texture texture)
	{
		PreviewImage.texture = texture;
	}

	/// <summary>
	/// direction is +1 to zoom in, -1 to zoom out, 0 to stay; the scale never drops below 1.
	/// </summary>
	public void ZoomPreview(float direction)
	{
		float scale = Mathf.Clamp(PictureArea.localScale.x + direction * ZoomStep, 1f, MaxZoom);
		PictureArea.localScale = new Vector3(scale, scale, 1f);
	}
}
