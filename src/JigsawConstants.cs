using System;
using UnityEngine;

/// <summary>
/// Names the whole game reads: folders and files under persistentDataPath, the game server's
/// address and pages, scenes, quality levels, colours and links.
/// </summary>
public static class JigsawConstants
{
	public const string JOURNAL_GROUP_DEFAULT = "Default";
	public const string JOURNAL_GROUP_ASSERT = "Assert";
	public const string JOURNAL_GROUP_CURRENTPUZZLE = "CurrentPuzzle";
	public const string JOURNAL_GROUP_IMAGEIO = "ImageIO";

	/// <summary>
	/// Seconds a scroll of the image-select overlay takes.
	/// </summary>
	public const float OVERLAY_IMAGE_SELECT_SCROLL_SPEED = 0.3f;

	public static bool IsTablet = false;

	// The game server: this machine unless JIGSAW_SERVER names another host:port. The check-in
	// reply moves hostUrl to its mirror.
	public static string protocol = "http";
	public static string hostUrl = Environment.GetEnvironmentVariable("JIGSAW_SERVER") ?? "127.0.0.1:8765";
	public static string apiServerURL = protocol + "://" + hostUrl + "/";
	public static string buildEnvironment = "prod";
	public static string appName = "jigsaw";

	public static class API
	{
		public const string CHECKIN_PHP = "checkin.php";
		public const string PUZZLE_PACKS_PLIST_PHP = "get_puzzle_packs.php";
	}

	public static class ResourceFiles
	{
		public const string DIR_PACKS_DETAILS = "PacksDetails";
		public const string DIR_PUZZLE_PACKS = "PuzzlePacks";
		public const string DIR_PUZZLE_PACKS_ZIP = "PuzzlePackZip";
		public const string DIR_CUSTOM_HISTORY = "CustomHistory";
		public const string DIR_COMPLETED = "Completed";
		public const string DIR_SAVED_GAMES = "SavedGames";
		public const string DIR_DAILY_PUZZLE = "FreeDaily";
		public const string DIR_CACHE = "Cache";

		// Folders inside a pack's folder.
		public const string DIR_FULLIMAGES = "FullImages";
		public const string DIR_THUMBNAILIMAGES = "ThumbnailImages";
		public const string DIR_PREVIEWS = "Previews";
		public const string DIR_WRAPPED = "Wrapped";

		public const string JSON_CHECKIN_RESPONSE = "checkin";
		public const string JSON_PUZZLE_PACKS = "PuzzlePacks.json";
		public const string XML_PUZZLE_PACKS = "PuzzlePacks.plist";
		public const string PLIST_DAILY_PUZZLE = "DailyPuzzle.plist";

		// Daily images, formatted with the pack ID and the date as MM-dd-yy.
		public const string JPG_DAILY_PUZZLE_LOCAL = "Daily_{0}_{1}.jpg";
		public const string JPG_DAILY_PREVIEW_LOCAL = "Preview-Daily_{0}_{1}.jpg";
		public const string JPG_DAILY_THUMBNAIL_LOCAL = "Thumb-Daily_{0}_{1}.jpg";
	}

	public static class SpecialPackNames
	{
		public const string SAMPLE_PACK = "SamplePack";
		public const string PUZZLE_PACK = "PuzzlePack";
		public const string TOURNAMENT = "Tournament";
		public const string FREE_ANIMAL = "FreeAnimal";
		public const string FREE_POPULAR = "FreePopular";
		public const string JIGSAW_TOUR = "Jigsaw Tour";
	}

	public static class Scenes
	{
		public const string GAME = "Game";
		public const string PUZZLE = "Puzzle";
	}

	public static class Quality
	{
		public const int LOW_END_MEMORY_THRESHOLD = 1024;
		public const int LOW_END_CPU_THRESHOLD = 2;
		public const int LOW_END_QUALITY_SETTINGS = 0;
		public const int HIGH_END_QUALITY_SETTINGS = 1;
	}

	public static class AppBehaviourKeys
	{
		public const string YES = "YES";
	}

	public static class Colors
	{
		public static readonly Color TEXT_SALE_COLOR = new Color(0.85f, 0.1f, 0.1f);
		public static readonly Color TEXT_COLOR_GOLD = new Color(1f, 0.84f, 0f);
	}

	public static class URLLinks
	{
		public const string GOOGLEPLAY_STORE = "market://details?id=com.example.jigsawpuzzle";
		public const string PRIVACY_POLICY = "https://www.example.com/privacy";
	}
}
