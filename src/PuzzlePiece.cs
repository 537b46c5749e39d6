using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the puzzle grid. The quad mesh covers the cell stretched to 1.5 times its size, so
/// the tabs have room; the mask atlas cuts the shape chosen by the four sides.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider))]
public class PuzzlePiece : MonoBehaviour
{
	public enum PuzzleSide
	{
		In = 0,
		Out = 1,
		Edge = 2
	}

	public PuzzleSide Left;
	public PuzzleSide Right;
	public PuzzleSide Top;
	public PuzzleSide Bottom;

	public int XIndex;
	public int YIndex;
	public float XOffset;
	public float YOffset;

	/// <summary>
	/// Above zero while some fade keeps the piece hidden.
	/// </summary>
	public int HiddenCount;
	public bool Locked;

	public List<PuzzlePiece> connections = new List<PuzzlePiece>();

	public void AddConnection(PuzzlePiece other)
	{
		if (!connections.Contains(other))
		{
			connections.Add(other);
		}
	}

	public Rect GetTextureMapForPiece(MaskMap map)
	{
		return map.GetRect(Left, Top, Right, Bottom);
	}

	/// <summary>
	/// The mask rect goes into the mesh's second uv set, in the vertex order of the quad.
	/// </summary>
	public void UpdateImage(Texture image, Texture mask, Texture bevel, MaskMap map)
	{
		Rect r = GetTextureMapForPiece(map);
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.uv2 = new Vector2[]
		{
			new Vector2(r.x, r.y),
			new Vector2(r.x + r.width, r.y + r.height),
			new Vector2(r.x + r.width, r.y),
			new Vector2(r.x, r.y + r.height)
		};

		Material material = GetComponent<MeshRenderer>().material;
		material.SetTexture("_MainTex", image);
		material.SetTexture("_MaskTex", mask);
		material.SetTexture("_BevelTex", bevel);
	}

	public void Deserialize(int hiddenCount, int up, int left, int right, int down, bool locked, float xPosition, float yPosition, float xOffset, float yOffset, int xIndex, int yIndex)
	{
		HiddenCount = hiddenCount;
		Top = (PuzzleSide)up;
		Left = (PuzzleSide)left;
		Right = (PuzzleSide)right;
		Bottom = (PuzzleSide)down;
		Locked = locked;
		XOffset = xOffset;
		YOffset = yOffset;
		XIndex = xIndex;
		YIndex = yIndex;
		transform.localPosition = new Vector3(xPosition, yPosition, 0);
		fitCollider();
	}

	/// <summary>
	/// The saved sides replace the ones the collider was sized for, so it is sized again: an Out
	/// side adds a quarter piece and moves the centre by half of that toward the tab.
	/// </summary>
	void fitCollider()
	{
		PuzzleGroup group = transform.parent.GetComponent<PuzzleGroup>();
		float w = group.widthPerPiece;
		float h = group.heightPerPiece;
		float tabW = w * 0.25f;
		float tabH = h * 0.25f;
		Vector2 size = new Vector2(w, h);
		Vector2 center = Vector2.zero;
		if (Left == PuzzleSide.Out) { size.x += tabW; center.x -= tabW / 2f; }
		if (Right == PuzzleSide.Out) { size.x += tabW; center.x += tabW / 2f; }
		if (Top == PuzzleSide.Out) { size.y += tabH; center.y += tabH / 2f; }
		if (Bottom == PuzzleSide.Out) { size.y += tabH; center.y -= tabH / 2f; }

		BoxCollider box = GetComponent<BoxCollider>();
		box.size = size;
		box.center = center;
	}
}
