/*
 * Shows the saved background choice on the mesh's material at start and steps through the choices
 * on request, saving each change. Image backgrounds fill the first indices and solid colours
 * follow them, and the colours count only while premium is unlocked. So one saved index can point
 * at a different background, or at none, depending on premium.
 */
using IXTADOR.Core.Data;
using UnityEngine;

/// <summary>
/// The table under the pieces. BACKGROUND_INDEX counts the image backgrounds first, then the solid
/// colours, as the background picker does; the colours need premium.
/// </summary>
public class PuzzleBackground : MonoBehaviour
{
	private BackgroundDataManager backgrounds;

	void Start()
	{
		backgrounds = GetComponent<BackgroundDataManager>();
		int index = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.BACKGROUND_INDEX).Value;
		// A saved index beyond the current count falls back to the first image. For example, with
		// 4 images and no premium, a saved index 6 becomes 0.
		applyBackground(index < backgroundCount() ? index : 0);
	}

	public void NextBackground()
	{
		changeBackground(1);
	}

	public void PreviousBackground()
	{
		changeBackground(-1);
	}

	int backgroundCount()
	{
		return backgrounds.ImageBackgrounds.Length + (StoreManager.IsPremiumUnlocked() ? backgrounds.SolidColorBackgrounds.Count : 0);
	}

	void changeBackground(int step)
	{
		DataVar<int> index = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.BACKGROUND_INDEX);
		int count = backgroundCount();
		// The double modulo wraps in both directions. With count 5, index 0 and step -1 give ((-1
		// % 5) + 5) % 5 = 4; index 4 and step 1 give 0.
		index.Value = ((index.Value + step) % count + count) % count;
		DataManager.Instance.Save();
		applyBackground(index.Value);
	}

	void applyBackground(int index)
	{
		Material material = GetComponent<MeshRenderer>().material;
		if (index < backgrounds.ImageBackgrounds.Length)
		{
			material.SetTexture("_MainTex", backgrounds.ImageBackgrounds[index]);
			material.SetColor("_Color", Color.white);
			// Overlay values are set only for images that have an overlay entry. Other images
			// leave the material's previous overlay settings in place.
			if (index < backgrounds.OverlayBackgrounds.Length)
			{
				material.SetTexture("_OverlayTex", backgrounds.OverlayBackgrounds[index]);
				material.SetFloat("_OverlayIntensity", backgrounds.OverlayIntensity[index]);
				material.SetFloat("_NoisePower", backgrounds.NoisePower[index]);
			}
		}
		else
		{
			// Colours clear the texture and are indexed after the images. With 4 images, index 5
			// picks SolidColorBackgrounds[1].
			material.SetTexture("_MainTex", null);
			material.SetColor("_Color", backgrounds.SolidColorBackgrounds[index - backgrounds.ImageBackgrounds.Length]);
		}
	}
}
