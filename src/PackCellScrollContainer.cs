/*
 * Base for the main menu pack rows. It holds PuzzlePackList, reports one cell per pack, and gives
 * subclasses empty Initialize and OpenSeeAllView methods to override. On Start it pushes the cells
 * off view with a large left padding, and the first Update after that removes the padding.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System.Collections.Generic;
using Pridedex.Logging;
using IXTADOR.Core.Data;

public class PackCellScrollContainer : ScrollCellContainer
{
    public List<PuzzlePack> PuzzlePackList = new List<PuzzlePack>();
    private bool moveBack = false;

    public virtual void MoveOutOfScreen(bool moveOut)
    {
        HorizontalLayoutGroup layout = ScrollerView.GetComponentInChildren<HorizontalLayoutGroup>();
        //hotfix... this breaks when moving to secondary controller...  
        if (layout.transform.parent == this.ScrollerView.transform)
        {
            if (moveOut == true)
            {
                // A 5000-unit left padding moves every cell to the right, out of view.
                layout.padding = new RectOffset(5000, 0, 0, 0);
            }
            else
            {
                layout.padding = new RectOffset(0, 0, 0, 0);
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        MoveOutOfScreen(true);
        // This flag makes Update remove the padding once and then clear the flag.
        moveBack = true;
    }

    void Update()
    {
        if (moveBack)
        {
            moveBack = false;
            MoveOutOfScreen(false);
        }
    }

    public virtual void Initialize()
    {
        
    }

    public virtual void OpenSeeAllView()
    {

    }

    public override int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
    {
        return PuzzlePackList.Count;
    }

}
