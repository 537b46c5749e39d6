using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pieces that move together. Board space is the controller's local space: the solved picture is
/// 100x100 centred on the origin, cell (i,j) has j = 0 at the bottom. The pivot is the centre of
/// the group's bounding box of cells in its unrotated frame; an orientation o turns the group
/// o quarter turns clockwise (z = -90 * o).
/// </summary>
public class PuzzleGroup : MonoBehaviour
{
	public enum Orientation
	{
		Up = 0,
		Right = 1,
		Down = 2,
		Left = 3
	}

	public enum PuzzleGroupSide
	{
		Top,
		Left,
		Right,
		Bottom
	}

	public float widthPerPiece;
	public float heightPerPiece;
	public Orientation rotation = Orientation.Up;
	public List<PuzzlePiece> piecesInGroup = new List<PuzzlePiece>();

	[SerializeField] int leftMostIndex;
	[SerializeField] int rightMostIndex;
	[SerializeField] int topMostIndex;
	[SerializeField] int bottomMostIndex;
	[SerializeField] int originalXIndex;
	[SerializeField] int originalYIndex;
	[SerializeField] float leftOverhang;
	[SerializeField] float rightOverhang;
	[SerializeField] float topOverhang;
	[SerializeField] float bottomOverhang;
	[SerializeField] int sortingOrder;
	[SerializeField] bool isLocked;
	[SerializeField] bool canRotate = true;
	bool isRotating;

	/// <summary>
	/// With keepPositions (legacy import) the piece is only registered; the caller places it.
	/// Otherwise the pieces are laid out on the grid around the new centre; a group's first piece
	/// sits on the pivot, and later ones leave the earlier pieces where they are on the board.
	/// </summary>
	public void AddPieceToGroup(PuzzlePiece piece, bool keepPositions)
	{
		bool first = piecesInGroup.Count == 0;
		PuzzlePiece anchor = first ? piece : piecesInGroup[0];
		MeshRenderer renderer = piece.GetComponent<MeshRenderer>();
		if (first)
		{
			originalXIndex = piece.XIndex;
			originalYIndex = piece.YIndex;
			if (sortingOrder != 0)
			{
				renderer.sortingOrder = sortingOrder;
			}
		}
		else
		{
			renderer.sortingOrder = anchor.GetComponent<MeshRenderer>().sortingOrder;
		}
		piece.transform.SetParent(transform);
		piecesInGroup.Add(piece);
		piece.Locked = isLocked;
		updateBounds();

		if (keepPositions)
		{
			return;
		}
		Vector3 anchorPosition = anchor.transform.position;
		float centreX = (leftMostIndex + rightMostIndex) / 2f;
		float centreY = (bottomMostIndex + topMostIndex) / 2f;
		foreach (PuzzlePiece p in piecesInGroup)
		{
			p.transform.localPosition = new Vector3((p.XIndex - centreX) * widthPerPiece, (p.YIndex - centreY) * heightPerPiece, 0);
			p.transform.localRotation = Quaternion.identity;
		}
		if (!first)
		{
			transform.position += anchorPosition - anchor.transform.position;
		}
	}

	void updateBounds()
	{
		leftMostIndex = bottomMostIndex = int.MaxValue;
		rightMostIndex = topMostIndex = int.MinValue;
		foreach (PuzzlePiece p in piecesInGroup)
		{
			leftMostIndex = Mathf.Min(leftMostIndex, p.XIndex);
			rightMostIndex = Mathf.Max(rightMostIndex, p.XIndex);
			bottomMostIndex = Mathf.Min(bottomMostIndex, p.YIndex);
			topMostIndex = Mathf.Max(topMostIndex, p.YIndex);
		}
		// An Out tab on an outer row or column reaches a quarter piece past the cells.
		leftOverhang = overhang(PuzzleGroupSide.Left, widthPerPiece);
		rightOverhang = overhang(PuzzleGroupSide.Right, widthPerPiece);
		topOverhang = overhang(PuzzleGroupSide.Top, heightPerPiece);
		bottomOverhang = overhang(PuzzleGroupSide.Bottom, heightPerPiece);
	}

	float overhang(PuzzleGroupSide side, float size)
	{
		foreach (PuzzlePiece p in PiecesAtSideMostIndex(side))
		{
			PuzzlePiece.PuzzleSide s = side == PuzzleGroupSide.Left ? p.Left : side == PuzzleGroupSide.Right ? p.Right : side == PuzzleGroupSide.Top ? p.Top : p.Bottom;
			if (s == PuzzlePiece.PuzzleSide.Out)
			{
				return size * 0.25f;
			}
		}
		return 0;
	}

	public List<PuzzlePiece> PiecesAtSideMostIndex(PuzzleGroupSide side)
	{
		return piecesInGroup.FindAll(p =>
			side == PuzzleGroupSide.Left ? p.XIndex == leftMostIndex :
			side == PuzzleGroupSide.Right ? p.XIndex == rightMostIndex :
			side == PuzzleGroupSide.Top ? p.YIndex == topMostIndex : p.YIndex == bottomMostIndex);
	}

	public bool IsLocked()
	{
		return isLocked;
	}

	public void Lock()
	{
		isLocked = true;
		foreach (PuzzlePiece p in piecesInGroup)
		{
			p.Locked = true;
		}
	}

	public bool IsHidden()
	{
		return piecesInGroup.Exists(p => p.HiddenCount > 0);
	}

	public bool HasEdgePiece()
	{
		return piecesInGroup.Exists(p => p.Left == PuzzlePiece.PuzzleSide.Edge || p.Right == PuzzlePiece.PuzzleSide.Edge || p.Top == PuzzlePiece.PuzzleSide.Edge || p.Bottom == PuzzlePiece.PuzzleSide.Edge);
	}

	public bool DoesGroupConnect(PuzzleGroup other)
	{
		return piecesInGroup.Exists(p => other.piecesInGroup.Exists(q => p.connections.Contains(q)));
	}

	public void GroupSelected(bool selected, int sortingOrder)
	{
		this.sortingOrder = sortingOrder;
		foreach (PuzzlePiece p in piecesInGroup)
		{
			p.GetComponent<MeshRenderer>().sortingOrder = sortingOrder;
		}
	}

	#region rotation
	public int Rotation()
	{
		return (int)rotation;
	}

	public bool IsRotating()
	{
		return isRotating;
	}

	public void AllowRotation(bool allow)
	{
		canRotate = allow;
	}

	/// <summary>
	/// direction +1 is a quarter turn clockwise, -1 counter-clockwise. force turns a group that is
	/// not allowed to rotate.
	/// </summary>
	public void RotateGroup(int direction, bool animate, bool force = false, Action onDone = null)
	{
		if ((!canRotate && !force) || isRotating)
		{
			return;
		}
		float from = -90f * (int)rotation;
		rotation = (Orientation)((((int)rotation + direction) % 4 + 4) % 4);
		if (animate)
		{
			StartCoroutine(animateRotation(from, from - 90f * direction, onDone));
			return;
		}
		SyncOrientation();
		if (onDone != null)
		{
			onDone();
		}
	}

	IEnumerator animateRotation(float from, float to, Action onDone)
	{
		isRotating = true;
		for (float t = 0; t < 1f; t += Time.deltaTime / 0.15f)
		{
			transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(from, to, t));
			yield return null;
		}
		SyncOrientation();
		isRotating = false;
		if (onDone != null)
		{
			onDone();
		}
	}

	public void RotateGroupToUp(bool animate = false)
	{
		RotateGroup(-(int)rotation, animate, true);
	}

	public void updateOrientation(int quarterTurns)
	{
		rotation = (Orientation)(((int)rotation + quarterTurns) % 4);
	}

	public void SyncOrientation()
	{
		transform.localRotation = Quaternion.Euler(0, 0, -90f * (int)rotation);
	}

	Vector2 rotate(Vector2 v)
	{
		switch (rotation)
		{
			case Orientation.Right:
				return new Vector2(v.y, -v.x);
			case Orientation.Down:
				return -v;
			case Orientation.Left:
				return new Vector2(-v.y, v.x);
		}
		return v;
	}
	#endregion

	#region grid
	public int PiecesWide()
	{
		return rightMostIndex - leftMostIndex + 1;
	}

	public int PiecesHigh()
	{
		return topMostIndex - bottomMostIndex + 1;
	}

	public float XOffset()
	{
		return leftMostIndex * widthPerPiece;
	}

	public float YOffset()
	{
		return topMostIndex * heightPerPiece;
	}

	public Vector2 RelativeSize()
	{
		return new Vector2(PiecesWide() * widthPerPiece, PiecesHigh() * heightPerPiece);
	}

	/// <summary>
	/// The solved top-left corner, turned by the group's orientation. Only differences between
	/// groups of the same orientation are used.
	/// </summary>
	public Vector2 GridPoint()
	{
		return rotate(new Vector2(XOffset(), YOffset() + heightPerPiece));
	}

	/// <summary>
	/// Where the group's solved top-left corner is now, in board space.
	/// </summary>
	public Vector2 RelativeGridPoint()
	{
		Vector2 position = transform.localPosition;
		return position + rotate(new Vector2(-PiecesWide() * widthPerPiece / 2f, PiecesHigh() * heightPerPiece / 2f));
	}

	public Vector2 originalOffset()
	{
		return new Vector2(originalXIndex, originalYIndex);
	}

	public Vector2 originalOffsetRelativeToGroup()
	{
		return new Vector2(originalXIndex - leftMostIndex, topMostIndex - originalYIndex);
	}
	#endregion

	#region saving
	public void GetDataForSerializing(out float xOffset, out float yOffset, out float leftOverhang, out float rightOverhang, out float topOverhang, out float bottomOverhang,
		out int leftMostIndex, out int rightMostIndex, out int topMostIndex, out int bottomMostIndex, out int originalXIndex, out int originalYIndex,
		out int piecesWide, out int piecesHigh, out int sortingOrder, out bool isLocked, out bool isEdgeGroup, out bool isRotating, out bool canRotate)
	{
		xOffset = XOffset();
		yOffset = YOffset();
		leftOverhang = this.leftOverhang;
		rightOverhang = this.rightOverhang;
		topOverhang = this.topOverhang;
		bottomOverhang = this.bottomOverhang;
		leftMostIndex = this.leftMostIndex;
		rightMostIndex = this.rightMostIndex;
		topMostIndex = this.topMostIndex;
		bottomMostIndex = this.bottomMostIndex;
		originalXIndex = this.originalXIndex;
		originalYIndex = this.originalYIndex;
		piecesWide = PiecesWide();
		piecesHigh = PiecesHigh();
		sortingOrder = piecesInGroup.Count > 0 ? piecesInGroup[0].GetComponent<MeshRenderer>().sortingOrder : 0;
		isLocked = this.isLocked;
		isEdgeGroup = HasEdgePiece();
		isRotating = this.isRotating;
		canRotate = this.canRotate;
	}

	/// <summary>
	/// Offsets, sizes and the edge flag follow from the indices and the pieces. A rotation that was
	/// running when the game was saved is not resumed.
	/// </summary>
	public void Deserialize(string name, float xPosition, float yPosition, float heightPerPiece, float widthPerPiece, int orientation, float xOffset, float yOffset,
		float leftOverhang, float rightOverhang, float topOverhang, float bottomOverhang, int leftMostIndex, int rightMostIndex, int topMostIndex, int bottomMostIndex,
		int originalXIndex, int originalYIndex, int piecesWide, int piecesHigh, int sortingOrder, bool isLocked, bool isEdgeGroup, bool isRotating, bool canRotate)
	{
		this.name = name;
		transform.localPosition = new Vector3(xPosition, yPosition, 0);
		this.heightPerPiece = heightPerPiece;
		this.widthPerPiece = widthPerPiece;
		rotation = (Orientation)orientation;
		SyncOrientation();
		this.leftOverhang = leftOverhang;
		this.rightOverhang = rightOverhang;
		this.topOverhang = topOverhang;
		this.bottomOverhang = bottomOverhang;
		this.leftMostIndex = leftMostIndex;
		this.rightMostIndex = rightMostIndex;
		this.topMostIndex = topMostIndex;
		this.bottomMostIndex = bottomMostIndex;
		this.originalXIndex = originalXIndex;
		this.originalYIndex = originalYIndex;
		this.canRotate = canRotate;
		GroupSelected(false, sortingOrder);
		if (isLocked)
		{
			Lock();
		}
	}
	#endregion
}
