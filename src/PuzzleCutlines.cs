using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the cut lines for the puzzle cells. 
/// </summary>
public class PuzzleCutlines : MonoBehaviour
{
    /// <summary>
    /// The Reference Parent.
    /// </summary>
    public RectTransform ReferenceParent;

    /// <summary>
    /// Cut Line Image.
    /// </summary>
    public Image CutlineImage;

    /// <summary>
    /// Number of grids.
    /// </summary>
    public int numGrids;

    /// <summary>
    /// The thin Sprite.
    /// </summary>
    public Sprite SpriteThin;

    /// <summary>
    /// The medium Sprite.
    /// </summary>
    public Sprite SpriteMedium;

    /// <summary>
    /// The thick Sprite.
    /// </summary>
    public Sprite SpriteThick;

    /// <summary>
    /// Repeat size.
    /// </summary>
    public float RepeatSize = 100;

    /// <summary>
    /// Needs Update bool.
    /// </summary>
    public int needUpdate = 0;

    /// <summary>
    /// Start function.
    /// Renders the cut lines, or do it over again. 
    /// </summary>
    public void Start()
    {
        this.CutlineImage.enabled = (this.numGrids > 0);
        if (this.numGrids > 0)
        {
            this.needUpdate = 1;
        }
    }

    /// <summary>
    /// Forces cut lines to update.
    /// </summary>
    public void ForceUpdate()
    {
        if (this.numGrids > 0)
        {
            this.needUpdate = 1;
        }
    }

    /// <summary>
    /// Updates the cut lines.
    /// </summary>
    /// <param name="size">Size.</param>
    public void UpdateCutLines(int size)
    {
        if (size == 0)
        {
            this.numGrids = 0;
            this.CutlineImage.enabled = false;
            return;
        }

        this.needUpdate = 1;
        this.CutlineImage.enabled = true;
        // The size is a total piece count and the grid is its square root. 100 pieces gives 10 per
        // side.
        this.numGrids = Mathf.RoundToInt(Mathf.Sqrt(size));
    }

    /// <summary>
    /// Updates the cut lines grid.
    /// </summary>
    private void UpdateCutLinesGrid()
    {
        // Sprite thickness follows grid density: under 7 uses thin, 7 to 17 uses medium, 18 and up
        // uses thick.
        if (numGrids < 7)
        {
            CutlineImage.sprite = SpriteThin;
        }
        else if (numGrids < 18)
        {
            CutlineImage.sprite = SpriteMedium;
        }
        else
        {
            CutlineImage.sprite = SpriteThick;
        }

        float fullWidth = this.CutlineImage.sprite.texture.width;
        // The repeatable middle of the sprite is its width without the left and right borders.
        this.RepeatSize = fullWidth - this.CutlineImage.sprite.border.x - this.CutlineImage.sprite.border.z; // left right
        this.needUpdate = 0;


        if (this.ReferenceParent == null)
        {
            this.ReferenceParent = this.transform.parent.GetComponent<RectTransform>();
        }

        float width = this.ReferenceParent.rect.width;
        float boardHeight = this.ReferenceParent.rect.height;

        // A side under 10 means layout has not resolved yet. The other side is used instead, so
        // the board is treated as square.
        if (width < 10)
        {
            width = boardHeight;
        }

        if (boardHeight < 10)
        {
            boardHeight = width;
        }

        this.CutlineImage.enabled = true;
        RectTransform realSize = this.GetComponent<RectTransform>();
        // Size is both borders plus (numGrids - 2) repeats. With width 120, borders 10 each and 10
        // grids: 20 + 8 × 100 = 820.
        float finalImageSize = fullWidth - RepeatSize + (this.numGrids - 2) * RepeatSize;
        realSize.sizeDelta = new Vector2(finalImageSize, finalImageSize);
        // Scaling the square image to the parent stretches the grid over the board, even when the
        // board is not square.
        realSize.localScale = new Vector2(width / finalImageSize, boardHeight / finalImageSize);
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
        if (this.needUpdate > 0)
        {
            // needUpdate works as a frame countdown. A value of 1 rebuilds on the next Update,
            // after layout has sized the parent.
            this.needUpdate--;
            if (this.needUpdate == 0 && this.numGrids > 0)
            {
                this.UpdateCutLinesGrid();
            }
        }
    }
}
