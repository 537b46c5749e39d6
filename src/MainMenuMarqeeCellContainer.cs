/*
 * Shows the banners of one marquee section from JigsawDataManager in a horizontal scroller.
 * Initialize(id) must run before the scroller asks for cells: it looks up the section and caches
 * its marquee ID list. The cell count is the smaller of that list's length and the section's
 * DisplayMax. Each cell looks up store data for its ID and hides itself when none is found.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System;
using System.Collections.Generic;
using Pridedex.Logging;
using IXTADOR.Core.Data;

    public class MainMenuMarqeeCellContainer : PackCellScrollContainer
    {
        public StoreData.MarqueeSection MarqueeSectionObject;

    List<int> marqueeIDList;

        public void Initialize( int id )
        {
            var sections = JigsawDataManager.Instance.marqueeSectionsDictionary();
            // If the id is not in the dictionary, the indexer throws KeyNotFoundException and the
            // section stays as it was.
            MarqueeSectionObject = sections[id];
            marqueeIDList = MarqueeSectionObject.GetMarqueeIDs();
        }

        public override int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
        {
            if (MarqueeSectionObject != null)
            {
                // The count is capped at DisplayMax: 8 IDs with DisplayMax 5 give 5 cells, and 3
                // IDs with DisplayMax 5 give 3.
                if( marqueeIDList.Count < MarqueeSectionObject.DisplayMax )
                    return marqueeIDList.Count;

                return MarqueeSectionObject.DisplayMax;
            }
            
            // Until Initialize has set the section, the count is zero, so the ID list is never
            // read while it is null.
            Journal.LogWarning(this, "GetNumberOfCells Called too early");
            return 0;
        }

        public override EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            StoreMarqueeCell cellView = scroller.GetCellView(CellPrefab) as StoreMarqueeCell;

            int marqueeId = 0;

            if( dataIndex < marqueeIDList.Count )
            {
                marqueeId = marqueeIDList[dataIndex];
                // The location records the marquee ID and the cell's position in the row.
                cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuMarquee, string.Empty, marqueeId, dataIndex);

                StoreData.Marquee marqueeData = JigsawDataManager.Instance.GetMarqueeStoreDataForId(marqueeId);
                if (marqueeData != null)
                {
                    // A recycled view may have been hidden for a missing banner before.
                    cellView.gameObject.SetActive(true);
                    cellView.SetData(marqueeData, imageCache);
                }
                else
                {
                    Journal.LogWarning(this, "GetCellView  marquee not found, ID = " + marqueeId);
                    // The cell count is not reduced here, so this index stays in the scroller with
                    // an inactive view.
                    cellView.gameObject.SetActive(false);
                }
            }
            else
            {
                Journal.LogWarning(this, "GetCellView  dataIndex =" + dataIndex + " count = " + marqueeIDList.Count);
                cellView.gameObject.SetActive(false);
            }
            return cellView;
        }
 }
