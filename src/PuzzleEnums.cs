/// <summary>
/// Where a puzzle comes from; it decides where its images and saves live.
/// </summary>
public enum PuzzleType
{
	Unknown,
	Custom,
	Tour,
	Tourament,
	EmbeddedFree,
	DailyFree,
	StartFree,
	FreeDownload,
	PaidDownload,
	InProgress
}

/// <summary>
/// The kind of cell a pack is shown in.
/// </summary>
public enum PuzzlesCellType
{
	PuzzlePack,
	SamplePack,
	JigsawTour,
	Tournament,
	FreeAnimal,
	FreePopular,
	Upgrade,
	Store,
	CreateYourOwn
}

/// <summary>
/// Where an owned pack's files stand.
/// </summary>
public enum PackDownloadStatus
{
	Deleted,
	FreeDeleted,
	WaitingForDownload,
	Downloading,
	PartiallyDownloaded,
	Downloaded_Zipped,
	Downloaded,
	Failed
}
