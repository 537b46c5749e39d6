using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTADOR.Core.Data;
using Jigsaw.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A player's moves on the puzzle table, made with the stand-in's finger on a 9- and a 16-piece
// puzzle started from the sample pack.
public class PuzzlePlayTests
{
	static PuzzleController Controller { get { return PuzzleController.Instance; } }

	static List<PuzzleGroup> Groups()
	{
		return Controller.GetComponentsInChildren<PuzzleGroup>().ToList();
	}

	static float PieceSize(int pieces)
	{
		return 100f / Mathf.Ceil(Mathf.Sqrt(pieces));
	}

	// The game started as the host does and run to the main menu, with the table settings the
	// test plays with.
	static void OpenMenus(int pieces)
	{
		Assert.True(GameFixture.Boot(GameHost.MainMenuOpen));
		DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE).Value = pieces;
		DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.ROTATE_PIECES).Value = false;
	}

	// Loads the puzzle scene and runs until the board is laid out and the clock runs.
	static void PlayScene()
	{
		SceneManager.LoadScene(JigsawConstants.Scenes.PUZZLE);
		Assert.True(GameHost.RunUntil(() => Controller != null && Groups().Count > 0));
		float start = Controller.Timer.GetTimeElapsed();
		Assert.True(GameHost.RunUntil(() => Controller.Timer.GetTimeElapsed() > start));
	}

	static void StartNewPuzzle(int pieces)
	{
		OpenMenus(pieces);
		GameFixture.ChooseSamplePuzzle();
		PlayScene();
	}

	static Vector2 Screen(Vector3 world)
	{
		return Camera.main.WorldToScreenPoint(world);
	}

	// One finger: down on the group's first piece (at grip from its centre), moved in steps to
	// where that piece should go, lifted; then the frames the snap takes.
	static void Drag(PuzzleGroup group, Vector3 pieceTarget, Vector3 grip = default(Vector3))
	{
		Vector2 from = Screen(group.piecesInGroup[0].transform.position + grip);
		Vector2 to = Screen(pieceTarget + grip);
		for (int step = 0; step <= 10; step++)
		{
			StandIn.SetTouches(new Touch { position = Vector2.Lerp(from, to, step / 10f) });
			StandIn.RunFrames(1);
		}
		StandIn.SetTouches();
		StandIn.RunFrames(30);
	}

	static Vector3 SolvedSpot(PuzzlePiece piece, float size)
	{
		return new Vector3((piece.XIndex + 0.5f) * size - 50f, (piece.YIndex + 0.5f) * size - 50f, 0f);
	}

	// The loose group drawn on top of the others: nothing covers its first piece.
	static PuzzleGroup TopLooseGroup()
	{
		return Groups().Where(g => !g.IsLocked()).OrderByDescending(Order).First();
	}

	static int Order(PuzzleGroup group)
	{
		return group.piecesInGroup[0].GetComponent<MeshRenderer>().sortingOrder;
	}

	// A point of the group's first piece, from its centre, that no loose piece drawn above it
	// covers (with its tabs a piece reaches 0.8 of a piece from its centre); null if none.
	static Vector3? Grip(PuzzleGroup group, float size)
	{
		Vector3 centre = group.piecesInGroup[0].transform.position;
		List<Vector3> above = Groups().Where(g => !g.IsLocked() && Order(g) > Order(group)).SelectMany(g => g.piecesInGroup).Select(p => p.transform.position).ToList();
		for (int i = 0; i < 25; i++)
		{
			Vector3 grip = new Vector3(i % 5 - 2, i / 5 - 2, 0f) * 0.2f * size;
			if (above.All(a => Mathf.Abs(a.x - centre.x - grip.x) > 0.8f * size || Mathf.Abs(a.y - centre.y - grip.y) > 0.8f * size))
			{
				return grip;
			}
		}
		return null;
	}

	// A free pack the app carries, from its tile on the main menu to the table; its pictures are
	// the app's streaming assets.
	[Fact]
	public void AnEmbeddedPuzzlePlayedFromItsTileIsCutIntoAllItsPieces()
	{
		OpenMenus(16);
		PuzzlePackCell tile = null;
		Assert.True(GameHost.RunUntil(() => (tile = GameFixture.Shown<PuzzlePackCell>(c => c.Pack != null && c.Pack.Name == JigsawConstants.SpecialPackNames.FREE_ANIMAL)) != null && tile.DownloadImage.texture != null));

		StandIn.Click(tile.SelectButton.gameObject);
		// The pack's panel takes taps once its slide-in has ended.
		PuzzleCell puppy = null;
		Assert.True(GameHost.RunUntil(() => GameFixture.Settled(GameHost.SelectImagePanel) && (puppy = GameFixture.Shown<PuzzleCell>(c => c.currentPuzzle != null && c.currentPuzzle.Name == "Puppy")) != null && puppy.DownloadImage.texture != null));
		StandIn.Click(puppy.SelectButton.gameObject);
		GameFixture.PlayFromNewGameOverlay();

		Assert.True(GameHost.RunUntil(() => Controller != null && Groups().Count == 16));
		Assert.Equal("Puppy", CurrentPuzzleData.CurrentPuzzle.PuzzleID);
	}

	[Fact]
	public void ANewPuzzleIsCutIntoItsPiecesAndScattered()
	{
		StartNewPuzzle(9);

		List<PuzzleGroup> groups = Groups();
		Assert.Equal(9, groups.Count);
		Assert.All(groups, g => Assert.Single(g.piecesInGroup));
		Assert.Equal(9, groups.Select(g => g.piecesInGroup[0].XIndex * 3 + g.piecesInGroup[0].YIndex).Distinct().Count());
		Assert.Contains(groups, g => Vector3.Distance(g.transform.localPosition, SolvedSpot(g.piecesInGroup[0], PieceSize(9))) > 5f);
	}

	// On a new 16-piece puzzle, drags the top loose piece to the side of its first neighbour.
	static PuzzlePiece DropNextToNeighbour(out PuzzlePiece neighbour)
	{
		StartNewPuzzle(16);
		PuzzleGroup moving = TopLooseGroup();
		PuzzlePiece piece = moving.piecesInGroup[0];
		neighbour = piece.connections[0];
		float size = PieceSize(16);
		Drag(moving, neighbour.transform.position + new Vector3((piece.XIndex - neighbour.XIndex) * size, (piece.YIndex - neighbour.YIndex) * size, 0f));
		return piece;
	}

	[Fact]
	public void AGroupDroppedNextToItsNeighbourMergesWithIt()
	{
		PuzzlePiece neighbour;
		PuzzlePiece piece = DropNextToNeighbour(out neighbour);

		Assert.Equal(15, Groups().Count);
		Assert.Same(neighbour.transform.parent, piece.transform.parent);
		Assert.Equal(2, neighbour.transform.parent.GetComponent<PuzzleGroup>().piecesInGroup.Count);
	}

	// Drags each loose group to its solved spot until the end overlay opens.
	static EndGameOverlayController SolveByDrags()
	{
		for (int moves = 0; moves < 20 && Groups().Exists(g => !g.IsLocked()); moves++)
		{
			PuzzleGroup group = TopLooseGroup();
			Drag(group, SolvedSpot(group.piecesInGroup[0], PieceSize(9)));
		}
		Assert.True(GameHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<EndGameOverlayController>() != null, 300));
		return UnityEngine.Object.FindObjectOfType<EndGameOverlayController>();
	}

	[Fact]
	public void APuzzleSolvedPieceByPieceIsRecordedAndShowsTheEndOverlay()
	{
		StartNewPuzzle(9);
		string puzzleId = CurrentPuzzleData.CurrentPuzzle.PuzzleID;

		SolveByDrags();
		PuzzleData record = UnitySingleton<PuzzleDataManager>.Instance.CompletedPuzzleData.Single();
		Assert.Equal(puzzleId, record.PuzzleID);
		Assert.True(record.Completed);
		float time = Controller.Timer.GetTimeElapsed();
		StandIn.RunFrames(30);
		Assert.Equal(time, Controller.Timer.GetTimeElapsed());
		Assert.Empty(UnitySingleton<PuzzleDataManager>.Instance.GetPuzzleDataManifest());
	}

	// The picture, a tap: the picture shrinks, Share and the packs to buy come; a tap: the picture
	// again; then Share and X answer, and X returns to the menu.
	[Fact]
	public void TheSolvedOverlayGoesThroughItsStagesAndItsXReturnsToTheMenu()
	{
		StartNewPuzzle(9);
		EndGameOverlayController overlay = SolveByDrags();
		CanvasGroup input = overlay.GetComponent<CanvasGroup>();
		GameObject picture = overlay.transform.Find("Background").gameObject;
		StandIn.RunFrames(30);
		Assert.True(input.interactable);

		StandIn.Click(picture);
		StandIn.RunFrames(60);
		Assert.True(input.interactable);
		Assert.True(overlay.ShareButon.gameObject.activeInHierarchy);
		Assert.True(overlay.GetComponentInChildren<UpsellContainer>().gameObject.activeInHierarchy);

		StandIn.Click(picture);
		StandIn.RunFrames(30);
		Assert.True(input.interactable);
		Assert.False(overlay.ShareButon.gameObject.activeInHierarchy);
		Assert.Null(overlay.GetComponentInChildren<UpsellContainer>());

		StandIn.Click(picture);
		StandIn.RunFrames(60);
		StandIn.Click(overlay.ShareButon.gameObject);
		Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Share")));
		StandIn.Click(overlay.transform.Find("Close").gameObject);
		Assert.True(GameHost.RunUntil(GameHost.MainMenuOpen));
	}

	static PuzzleGroup Group(PuzzlePiece piece)
	{
		return piece.transform.parent.GetComponent<PuzzleGroup>();
	}

	// A new 3x3 puzzle: a corner placed, the other seven edge pieces joined to one of them where it
	// lies (one the middle piece doesn't line up with, else a drop could join the middle), the
	// middle piece alone. False when a piece to move lies under others or a drop joined others.
	static bool EdgesJoinedAroundTheMiddle(float size, out PuzzlePiece middle, out PuzzlePiece anchor)
	{
		StartNewPuzzle(9);
		List<PuzzlePiece> pieces = Groups().SelectMany(g => g.piecesInGroup).ToList();
		PuzzlePiece m = middle = pieces.Single(p => p.XIndex == 1 && p.YIndex == 1);
		PuzzlePiece corner = pieces.FirstOrDefault(p => p.XIndex != 1 && p.YIndex != 1 && Grip(Group(p), size) != null);
		Vector3 away = m.transform.position - new Vector3(m.XIndex, m.YIndex, 0f) * size;
		anchor = pieces.FirstOrDefault(p => p != m && p != corner && (p.transform.position - new Vector3(p.XIndex, p.YIndex, 0f) * size - away).magnitude > size);
		if (corner == null || anchor == null)
		{
			return false;
		}
		Drag(Group(corner), SolvedSpot(corner, size), Grip(Group(corner), size).Value);
		for (int moves = 0; moves < 6; moves++)
		{
			PuzzleGroup edges = Group(anchor);
			PuzzlePiece joined = null, next = null;
			foreach (PuzzlePiece p in edges.piecesInGroup)
			{
				foreach (PuzzlePiece n in p.connections.Where(n => !n.Locked && n != m && Group(n) != edges && Grip(Group(n), size) != null))
				{
					joined = p;
					next = n;
				}
			}
			if (next == null)
			{
				return false;
			}
			PuzzleGroup single = Group(next);
			Vector3 step = new Vector3(next.XIndex - joined.XIndex, next.YIndex - joined.YIndex, 0f) * size;
			Drag(single, joined.transform.position + step + single.piecesInGroup[0].transform.position - next.transform.position, Grip(single, size).Value);
		}
		return corner.Locked && Group(anchor).piecesInGroup.Count == 7 && Groups().Count == 3;
	}

	// The first hint is the edge group; the second is the middle piece, which neither has an edge
	// nor touches the placed corner.
	[Fact]
	public void ASecondHintShowsAnotherGroupWhenOnlyAPieceAwayFromThePlacedOnesIsLeft()
	{
		float size = PieceSize(9);
		PuzzlePiece middle = null, anchor = null;
		// The pieces lie where the start scattered them, so a new puzzle when that board won't do.
		for (int tries = 0; tries < 20 && !EdgesJoinedAroundTheMiddle(size, out middle, out anchor); tries++)
		{
		}
		Assert.Equal(7, Group(anchor).piecesInGroup.Count);

		StandIn.Click(Controller.HintButton.gameObject);
		StandIn.RunFrames(2);
		StandIn.Click(Controller.HintButton.gameObject);
		StandIn.RunFrames(2);

		Assert.NotEmpty(middle.GetComponentsInChildren<ParticleSystem>());
		Assert.Empty(Group(anchor).GetComponentsInChildren<ParticleSystem>());
	}

	[Fact]
	public void ASavedPuzzleResumesWithItsGroupsAndTime()
	{
		PuzzlePiece neighbour;
		PuzzlePiece piece = DropNextToNeighbour(out neighbour);
		Vector3 pairPosition = neighbour.transform.parent.localPosition;
		float time = Controller.Timer.GetTimeElapsed();

		// Back leaves through the exit dialog; the scene change saves the board.
		GameFixture.PressBack();
		YesNoDialogController exit = UnityEngine.Object.FindObjectOfType<YesNoDialogController>();
		StandIn.Click(exit.transform.Find("Confirm").gameObject);
		Assert.True(GameHost.RunUntil(() => Controller == null));

		PuzzleData saved = UnitySingleton<PuzzleDataManager>.Instance.GetLastPlayedPuzzle();
		CurrentPuzzleData.SetCurrentPack(saved, saved.GetPack(), false);
		PlayScene();

		List<PuzzleGroup> groups = Groups();
		Assert.Equal(15, groups.Count);
		PuzzleGroup pair = groups.Single(g => g.piecesInGroup.Count == 2);
		Assert.Equal(new[] { piece.XIndex * 4 + piece.YIndex, neighbour.XIndex * 4 + neighbour.YIndex }.OrderBy(i => i), pair.piecesInGroup.Select(p => p.XIndex * 4 + p.YIndex).OrderBy(i => i));
		Assert.True(Vector3.Distance(pairPosition, pair.transform.localPosition) < 0.01f);
		Assert.True(Controller.Timer.GetTimeElapsed() >= time);
		Assert.True(Controller.Timer.GetTimeElapsed() < time + 1f);
	}

	static TooltipController ShowTooltip(RectTransform item, TooltipController.ToolTipDirection direction)
	{
		TooltipController tooltip = Object.Instantiate(Resources.Load<TooltipController>("TOOLTIP"));
		tooltip.Initialize("The Hint Button reveals\nwhere a piece goes!", 5, item, direction);
		return tooltip;
	}

	// A second tooltip made while the hint tooltip shows leaves that one the only tooltip; one
	// placed Below its item sits as far under it as one placed Above sits over it.
	[Fact]
	public void TheHintTooltipStaysTheOnlyOne_AndBelowMirrorsAbove()
	{
		GameHost.Reset(GameFixture.NewFolder("tooltip"));
		GameHost.RegisterAll();
		RectTransform hint = new GameObject("HintButton", typeof(RectTransform)).GetComponent<RectTransform>();
		hint.SetParent(new GameObject("Canvas").AddComponent<Canvas>().transform, false);
		hint.anchoredPosition = new Vector2(0f, -600f);
		hint.sizeDelta = new Vector2(100f, 100f);
		TooltipController above = ShowTooltip(hint, TooltipController.ToolTipDirection.Above);
		ShowTooltip(hint, TooltipController.ToolTipDirection.Above);
		StandIn.RunFrames(1);
		Assert.Same(above, TooltipController.CurrentTooltip);

		float over = above.transform.position.y - hint.position.y;
		above.DismissTooltip();
		StandIn.RunFrames(1);
		TooltipController below = ShowTooltip(hint, TooltipController.ToolTipDirection.Below);
		Assert.Same(below, TooltipController.CurrentTooltip);
		Assert.Equal(-over, below.transform.position.y - hint.position.y, 3);
	}
}
