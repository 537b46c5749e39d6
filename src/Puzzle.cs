using System.Xml;
using UnityEngine;

/// <summary>
/// One picture of a pack, read from the pack's JSON or from a dict of the legacy plist. Its
/// images live in the pack's folders under persistentDataPath.
/// </summary>
public class Puzzle
{
	public string Name;
	public string Description;
	public string Author;
	public int PuzzlePackId;
	public int ReferralPackID;

	protected PuzzlePack pack;
	PuzzleType puzzleType;

	public Puzzle()
	{
	}

	public Puzzle(XmlNode puzzleDictionary, int packId)
	{
		PuzzlePackId = packId;
		// Children alternate as key node then value node.
		for (int i = 0; i + 1 < puzzleDictionary.ChildNodes.Count; i += 2)
		{
			string value = puzzleDictionary.ChildNodes[i + 1].InnerText;
			switch (puzzleDictionary.ChildNodes[i].InnerText)
			{
				case "Name": Name = value; break;
				case "Description": Description = value; break;
				case "Author": Author = value; break;
			}
		}
	}

	public void SetPack(PuzzlePack puzzlePack)
	{
		pack = puzzlePack;
	}

	public void SetPuzzleType(PuzzleType type)
	{
		puzzleType = type;
	}

	public virtual PuzzleType GetPuzzleType()
	{
		return puzzleType;
	}

	public virtual PuzzlePack GetPack()
	{
		return pack;
	}

	public string GetPuzzleFullSizeName(string basePath)
	{
		return basePath + "/" + JigsawConstants.ResourceFiles.DIR_PUZZLE_PACKS + "/" + PuzzlePackId + "/" + JigsawConstants.ResourceFiles.DIR_FULLIMAGES + "/" + Name + ".jpg";
	}

	public virtual string FullImagePath()
	{
		return GetPuzzleFullSizeName(Application.persistentDataPath);
	}

	public virtual string PreviewImagePath()
	{
		return PuzzlePack.PuzzlePackLocalDataPath(PuzzlePackId) + JigsawConstants.ResourceFiles.DIR_PREVIEWS + "/Preview-" + Name + ".jpg";
	}

	public virtual string ThumbImagePath()
	{
		return PuzzlePack.PuzzlePackThumbLocalDataPath(PuzzlePackId) + "Thumb-" + Name + ".jpg";
	}

	/// <summary>
	/// A preview made from the full image when no preview is cached; null when the full image is missing too.
	/// </summary>
	public Texture2D GeneratePreviewFromFullImage()
	{
		Texture2D full = ImageScrambler.CreateTextureFromFile(FullImagePath());
		return null == full ? null : Tools.ResizeTexture(full, 500, 500);
	}
}
