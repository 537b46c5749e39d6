using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using Pridedex.Logging;

/// <summary>
/// Scrambled file layout: the first 100 bytes of the image are replaced by the ID and version, and
/// the original 100 bytes, XORed with Secret, are appended at the end of the file.
/// </summary>
public class ImageScrambler
{
	static int ScrambleVersion = 1;
	static byte[] ScrambleID = Encoding.ASCII.GetBytes("&&MW&&");
	/// <summary>
	/// Only the first 7 bytes hold ID and version, but the whole 100-byte block is moved, so images
	/// of 100 bytes or less are never treated as scrambled.
	/// </summary>
	static int ScrambleHeaderOffset = 100; // need offset to account for scrambleID and version (6/8bytes)
	static byte[] Secret = Encoding.ASCII.GetBytes("SCRAMBLE_SECRET_PLACEHOLDER");


	public static Texture2D CreateTextureFromBytes(string filePath, byte[] data, string texturename = ""  )
	{
		Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			
		try {

			if (!string.IsNullOrEmpty(texturename )) {
				texture.name = texturename;
			}

			bool needSaving = false;
			// Unscrambling works on the array in place, so the caller's buffer is changed too.
			if (ImageScrambler.IsScrambled(data)) {
				data = ImageScrambler.UnScrambleData(data);
				needSaving = true;
			}

			// An image that fails to decode leaves the 1x1 placeholder, which the width check
			// below catches.
			texture.LoadImage(data);

			// check for bad file
			if (texture.width <= 8 ) {
				// Delete bad file if it exits
				if (File.Exists(filePath)) {
					File.Delete(filePath);
					Journal.LogWarning(JigsawConstants.JOURNAL_GROUP_IMAGEIO, "Bad file texture deleted !! = " + filePath);
				}
				return texture;
			}

			// Only plain files are rewritten in scrambled form; already-scrambled ones stay as
			// they are on disk.
			if (!needSaving) {
				// This changes the header of data in place, then restores it before returning.
				ScrampleImageAndSaveToFile(data, filePath);
			}
		} catch (Exception ex) {
			Journal.LogError(JigsawConstants.JOURNAL_GROUP_IMAGEIO, "CreateTextureFromFile failed for " + filePath + " Error = " + ex.Message);
		}

		
		return texture;
	}

	public static Texture2D CreateTextureFromFile(string filePath, string texturename = "" )
	{

		try {
			// Get data
			byte[] data = File.ReadAllBytes(filePath);
			// Returns null for an empty file; a missing or unreadable file is caught below and
			// also gives null.
			if (data == null || data.Length == 0) return null;

			return CreateTextureFromBytes(filePath, data, texturename);

		} catch {
			Journal.LogError(JigsawConstants.JOURNAL_GROUP_IMAGEIO, "CreateTextureFromFile failed for " + filePath);		
		}


		return null;
	}


	public static bool ScrampleImageAndSaveToFile(byte[] data, string filePath)
	{

		byte[] extendedData = ScrambleDataAndReturndExtendedData(data);

		// Write out the image and header data 
		try {
			// OpenWrite does not truncate, but the new content is always 100 bytes longer than the
			// plain data, so nothing old is left past the end.
			using (FileStream stream = File.OpenWrite(filePath))
			{

				// Write out the Image data
				stream.Write(data, 0, data.Length);
					
				// Write out the appended data
				stream.Write(extendedData, 0, extendedData.Length);

				stream.Close();
			}

			// The image header must be restored on success and on failure, since the caller keeps
			// using data.
			UnScrambleEntendedData( data, extendedData); // put everythung back the way it was
			return true;

		} catch {
			UnScrambleEntendedData( data, extendedData); // put everythung back the way it was
			return false;
		}

	}



	static void UnScrambleEntendedData(byte[] data, byte[] ext)
	{
		for (int i=0; i < ScrambleHeaderOffset; i++) {
			// XOR with the same Secret byte undoes the scramble: (b ^ s) ^ s == b.
			data[i] = (byte)(ext[i] ^ Secret[i % Secret.Length]); 
		}
	}

	public static bool IsScrambled(byte[] data)
	{

		int dataSize = data.Length;

		// Same size rule as the scrambler, so only files longer than the header can match.
		if (dataSize > ScrambleHeaderOffset) {
			// Is it Scrambled 
			for (int i = 0; i < ScrambleID.Length; i++) {
				if (data[i] != ScrambleID [i]) {
					return false;
				}
			}
			return true;
		}

		return false;
	}


	// Currently only Version 1
	public static int GetScrambleVersion(byte[] data)
	{
		int dataSize = data.Length;

		if (dataSize > ScrambleHeaderOffset) {
			// Is it Scrambled 
			for (int i = 0; i < ScrambleID.Length; i++) {
				if (data[i] != ScrambleID [i]) {
					return -1;
				}
			}

			// Get Version
			int ver = data[ScrambleID.Length];

			// Add checking here if and when new version are added.
			return ver;
		}

		return -1;
	}

	public static byte[] ScrambleDataAndReturndExtendedData(byte[] data)
	{

		// Are these already scrambled
		if (IsScrambled(data)) {
			// Returns data itself, not a 100-byte block, so a caller appending it would write the
			// image twice.
			return data; // nothing to do here
		}

		// Get header size
		byte[] extendedData = new byte[ImageScrambler.ScrambleHeaderOffset];
		// Throws if data is shorter than 100 bytes.
		Array.Copy(data, 0, extendedData, 0, ScrambleHeaderOffset);

		// Add the ID and Version to the header of the image
		Array.Copy(ScrambleID, 0, data, 0, ScrambleID.Length);		
		data[ScrambleID.Length] = (byte) ScrambleVersion;

		// Scramble the data (extended data for jigsaw)
		for (int i = 0; i < ScrambleHeaderOffset; i++) {
			extendedData[i] = (byte)(extendedData[i] ^ Secret[i % Secret.Length]); 
		}

		return extendedData;
	}

	public static byte[] UnScrambleData(byte[] data) 
	{
		// Get the Version
		int ver = GetScrambleVersion(data);

		// Is it scrampled
		if (ver >= 0) {
			// Move first header section to appened area
			Array.Copy(data, (data.Length - ScrambleHeaderOffset), data, 0, ScrambleHeaderOffset);

			// Decode data based on version
			if (ver == 1) {
				for (int i = 0; i < ScrambleHeaderOffset; i++) {
					data[i] = (byte)(data[i] ^ Secret[i % Secret.Length]);
				}
			}

		
			return data;
		}
	
		return data;
	}



}
