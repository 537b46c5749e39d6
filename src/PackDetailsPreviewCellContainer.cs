/*
 * A PuzzleCellContainer subtype with no members of its own.
 */
using EnhancedUI.EnhancedScroller;

public class PackDetailsPreviewCellContainer : PuzzleCellContainer
{
}
