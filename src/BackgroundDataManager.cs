/*
 * Holds background textures, thumbnails, overlay values, colors and shaders set in the inspector,
 * and on start sets its renderer's sorting order to -999 so it draws behind.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackgroundDataManager : MonoBehaviour
{
	public Texture[] 		ImageBackgrounds;
	public Sprite[]			ThumbnailImageBackgrounds;
	public Texture[] 		OverlayBackgrounds;
	public float[]			OverlayIntensity;
	public float[]			NoisePower;
	public List<Color>		SolidColorBackgrounds;
	public Shader[] 		Shaders;
	

	// Use this for initialization
	void Start ()
	{
        Renderer Rend = GetComponent<Renderer>();
        Rend.sortingOrder = -999;
	}
}
