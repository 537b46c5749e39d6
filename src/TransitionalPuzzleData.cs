/*
 * Converts a puzzle save held as an Apple property list into a PuzzleData record and appends it to
 * the saved list of puzzles in progress. All the work runs in the constructor. It first sorts the
 * plist's dict elements into groups, pieces and the top-level settings. It then creates a
 * PuzzlePiece object per piece, placed by its grid index. Last, it builds a PuzzleGroup per group
 * and positions it from the recorded screen coordinates, tab-shape offsets and rotation. Screen
 * size, DPI, piece counts and the derived piece sizes are computed once and shared by every step,
 * so they must be read before groups are placed.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;
using IXTADOR.Core.Data;
using Newtonsoft.Json;
using Pridedex.Logging;

[Serializable]
public class TransitionalPuzzleData : MonoBehaviour {
    #region Structs
    /// <summary>
    /// One group dict as read from the plist. X and Y are stored after being shifted by half the
    /// canvas, and AssociatedPuzzlePieces holds piece IDs that must match PieceID values of parsed
    /// pieces.
    /// </summary>
    private struct TransitionalPuzzleGroup {
        public int Orientation;
        public bool Locked;
        public int ZOrder;
        public double Y;
        public double X;
        public List<string> AssociatedPuzzlePieces;
    }
    /// <summary>
    /// One piece dict as read from the plist, with raw values. ShapeID is later decoded one
    /// character per side by sideForChar.
    /// </summary>
    private struct TransitionalPuzzlePiece {
        public double ClipHeight;
        public double ClipWidth;
        public double ClipY;
        public double Y;
        public string PieceID;
        public double X;
        public string ShapeID;
        public double ClipX;
    }
    #endregion

    #region Properties
    public bool RotatePieces;
    public int PiecesDown;
    public int PiecesAcross;
    public int NumPeeks;
    public bool IsCustomPic;
    public int PackID;
    public Dictionary<string, object>[] Groups;
    public Dictionary<string, object>[] Pieces;
    public string FinalImageID;
    public string ImageName;
    public bool IsDownloadedPack;
    #endregion

    #region Constructor
    /// <summary>
    /// data must be the plist text. timeLastPlayed and secondsElapsed are copied onto the resulting
    /// PuzzleData unchanged. Besides building scene objects, the constructor writes the converted
    /// puzzle into the PUZZLES_INPROGRESS game global.
    /// </summary>
    public TransitionalPuzzleData(string data, long timeLastPlayed = 0, float secondsElapsed = 0) {
        string xmlData = data;
        // Replacing "DOCTYPE" turns "<!DOCTYPE" into "<!--", and replacing the ".dtd\"" ending
        // supplies the closing "--" before ">". The doctype line therefore becomes an XML comment,
        // and the plist root is renamed to array.
        xmlData = xmlData.Replace("DOCTYPE", "--");
        xmlData = xmlData.Replace(".dtd\"", "--");
        xmlData = xmlData.Replace("<plist version=\"1.0\">", "<array>");
        xmlData = xmlData.Replace("</plist>", "</array>");


        XmlDocument xmlDocument = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities.
        xmlDocument.XmlResolver = null;
        xmlDocument.LoadXml(xmlData);
        // GetElementsByTagName returns every dict descendant in document order, so an outer dict
        // is visited before the dicts nested inside it.
        XmlNodeList nodeList = xmlDocument.DocumentElement.GetElementsByTagName("dict");
        PuzzleData puzzleData;

        List<TransitionalPuzzlePiece> tPieces = new List<TransitionalPuzzlePiece>();
        List<TransitionalPuzzleGroup> tGroups = new List<TransitionalPuzzleGroup>();
        List<PuzzleGroup> pGroupList = new List<PuzzleGroup>();
        Dictionary<string, PuzzlePiece> pieces = new Dictionary<string, PuzzlePiece>();


        // The puzzle is mapped onto a span of 100 units on each axis; defaultPieceSize is used
        // only in the screen scale below.
        float scaleFactorX = 100;
        float scaleFactorY = 100;
        float defaultPieceSize = 768;

        string xmlPieceGroupsString = null;

        // Usable height is the screen height minus 48 units scaled by DPI/160. For example, at 320
        // DPI on a 1920-pixel screen this is 1920 - 96 = 1824.
        float screenCanvasY = Screen.height;
        float gameDPI = DPIManager.GetDPI();
        float unityCanvasHeight = (gameDPI/160f) * 48f;
        screenCanvasY -= unityCanvasHeight;

        #region Pieces and Groups
        for(int i = 0; i < nodeList.Count; i++) {
            XmlNode node = nodeList[i];

            // A dict counts as a group or a piece only when exactly one marker key appears in its
            // text. A dict with both markers, such as the outer one that contains everything, or
            // with neither marker falls to the else branch.
            bool isGroup = node.InnerText.Contains("AssociatedPieces");
            bool isPiece = node.InnerText.Contains("ShapeID");

            if(isGroup != isPiece) {
                if(!string.IsNullOrEmpty(xmlPieceGroupsString)) {
                    // Each group or piece dict is cut out of the captured outer dict's XML, so
                    // only the top-level settings remain for the second parse.
                    xmlPieceGroupsString = xmlPieceGroupsString.Replace(node.OuterXml, string.Empty);
                }

                if(isGroup) {
                    TransitionalPuzzleGroup group = new TransitionalPuzzleGroup();

                    // Children alternate key, value; the j + 1 bound skips a trailing key that has
                    // no value.
                    for(int j = 0; j + 1 < node.ChildNodes.Count; j += 2) {
                        string keyValue = node.ChildNodes[j].InnerText;
                        if(keyValue.Equals("Orientation")) {
                            string rotation = node.ChildNodes[j + 1].InnerText;
                            // TryParse leaves the field at 0 when the text is not a number.
                            int.TryParse(rotation, out group.Orientation);
                        } else if(keyValue.Equals("Locked")) {
                            XmlNode lockedNode = node.ChildNodes[j + 1];
                            // Plist booleans are the empty elements true or false, so the element
                            // name, not its text, carries the value.
                            group.Locked = lockedNode.LocalName.Equals("true");
                        } else if(keyValue.Equals("Z-Order")) {
                            string zOrder = node.ChildNodes[j + 1].InnerText;
                            int.TryParse(zOrder, out group.ZOrder);
                        } else if(keyValue.Equals("Y")) {
                            string y = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(y, out group.Y);
                            // Converts the group's Y to be relative to the vertical middle of the
                            // usable canvas, for example Y 1000 with a canvas of 1824 gives 88.
                            group.Y = (group.Y - (screenCanvasY / 2f));
                        } else if(keyValue.Equals("X")) {
                            string x = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(x, out group.X);
                            // Screen.width / 2 is integer division, so an odd width such as 1081
                            // shifts by 540.
                            group.X = (group.X - (Screen.width / 2));
                        } else if(keyValue.Equals("AssociatedPieces")) {
                            XmlNode associatedNode = node.ChildNodes[j + 1];
                            List<string> nodeStrings = new List<string>();

                            // Each child of the AssociatedPieces array is one piece ID string.
                            for(int k = 0; k < associatedNode.ChildNodes.Count; k++) {
                                nodeStrings.Add(associatedNode.ChildNodes[k].InnerText);
                            }
                            group.AssociatedPuzzlePieces = nodeStrings;
                        }
                    }
                    tGroups.Add(group);
                } else {
                    TransitionalPuzzlePiece piece = new TransitionalPuzzlePiece();
                    for(int j = 0; j + 1 < node.ChildNodes.Count; j += 2) {
                        string keyValue = node.ChildNodes[j].InnerText;
                        if(keyValue.Equals("ClipHeight")) {
                            string clipHeight = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(clipHeight, out piece.ClipHeight);
                        } else if(keyValue.Equals("ClipWidth")) {
                            string clipWidth = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(clipWidth, out piece.ClipWidth);
                        } else if(keyValue.Equals("ClipY")) {
                            string clipY = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(clipY, out piece.ClipY);
                        } else if(keyValue.Equals("Y")) {
                            string y = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(y, out piece.Y);
                        } else if(keyValue.Equals("PieceID")) {
                            piece.PieceID = node.ChildNodes[j + 1].InnerText;
                        } else if(keyValue.Equals("X")) {
                            string x = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(x, out piece.X);
                        } else if(keyValue.Equals("ShapeID")) {
                            piece.ShapeID = node.ChildNodes[j + 1].InnerText;
                        } else if(keyValue.Equals("ClipX")) {
                            string clipX = node.ChildNodes[j + 1].InnerText;
                            double.TryParse(clipX, out piece.ClipX);
                        }
                    }
                    tPieces.Add(piece);
                }
            } else {
                // Keeps the inner XML of the enclosing dict. Later group and piece dicts are
                // removed from it, and a later dict with neither marker would replace it.
                xmlPieceGroupsString = node.InnerXml;
            }
        }
        #endregion

        #region Data stuff
        string imageName = string.Empty;
        string imageID = string.Empty;
        int piecesAcross = 0;
        int piecesDown = 0;
        bool rotatePieces = false;
        int packID = -1;
        bool isDownloaded = false;

        // Wrapping the leftover key/value pairs in a root element makes them parseable again. If
        // no enclosing dict was found, the string is just an empty root.
        xmlPieceGroupsString = string.Format("{0}{1}{2}", "<root>", xmlPieceGroupsString, "</root>");
        xmlDocument.LoadXml(xmlPieceGroupsString);
        XmlNode rootNode = xmlDocument.FirstChild;
        // The same key, value stepping is used as for groups, over the top-level pairs only.
        for(int i = 0; i + 1 < rootNode.ChildNodes.Count; i += 2) {
            XmlNode node = rootNode.ChildNodes[i];
            string keyValue = node.InnerText;

            if(keyValue.Equals("RotatePieces")) {
                XmlNode rotateNode = rootNode.ChildNodes[i + 1];
                rotatePieces = rotateNode.LocalName.Equals("true");
            } else if(keyValue.Equals("PiecesDown")) {
                string pDown = rootNode.ChildNodes[i + 1].InnerText;
                int.TryParse(pDown, out piecesDown);
            } else if(keyValue.Equals("PiecesAcross")) {
                string pAcross = rootNode.ChildNodes[i + 1].InnerText;
                int.TryParse(pAcross, out piecesAcross);
            } else if(keyValue.Equals("PackID")) {
                string pID = rootNode.ChildNodes[i + 1].InnerText;
                int.TryParse(pID, out packID);

                // A PackID of -1 is logged in debug builds and replaced with 0.
                if(packID == -1) {
                    if(Debug.isDebugBuild) { Journal.LogWarning(this, "Failed to translate game data. Bad PackID: " + pID); }
                    packID = 0;
                }
            } else if(keyValue.Equals("ImageName")) {
                imageName = rootNode.ChildNodes[i + 1].InnerText;
            } else if(keyValue.Equals("IsDownloadedPack")) {
                XmlNode downloadNode = rootNode.ChildNodes[i + 1];
                isDownloaded = downloadNode.LocalName.Equals("true");

                // Keys are handled in document order, so this reset only affects a PackID read
                // before this key. A PackID that appears later overwrites it.
                if(!isDownloaded) {
                    packID = 0; // if it isn't downloaded it can't be from any other pack
                }
            }
        }

        // For example, 10 across by 8 down gives 80 pieces.
        int numPieces = piecesAcross * piecesDown;

        puzzleData = new PuzzleData(imageName, numPieces, imageID, rotatePieces);

        // Custom pictures are recognised by a GUID image name and only logged here.
        if(Tools.IsGuid(imageName)) {
            Journal.LogInfo(this, "Found custom ");
            Journal.LogInfo(this, JsonConvert.SerializeObject(puzzleData));
        }

        if(!isDownloaded) {
            // Pack names are only assigned for non-downloaded packs with IDs 0, 1, 2, 4 or 5; any
            // other ID leaves PuzzlePackName as the constructor set it.
            switch(packID) {
                case 0:
                    puzzleData.PuzzlePackName = JigsawConstants.SpecialPackNames.SAMPLE_PACK;
                    break;
                case 1:
                    puzzleData.PuzzlePackName = JigsawConstants.SpecialPackNames.PUZZLE_PACK;
                    break;
                case 2:
                    puzzleData.PuzzlePackName = JigsawConstants.SpecialPackNames.TOURNAMENT;
                    break;
                case 4:
                    puzzleData.PuzzlePackName = JigsawConstants.SpecialPackNames.FREE_ANIMAL;
                    break;
                case 5:
                    puzzleData.PuzzlePackName = JigsawConstants.SpecialPackNames.FREE_POPULAR;
                    break;
            }
        }
        puzzleData.PuzzlePackID = packID;


        #endregion

        #region Puzzle Pieces
        // Each piece's share of the 100-unit span, for example 100 / 10 = 10 across and 100 / 8 =
        // 12.5 down. piecesAcross and piecesDown must be non-zero, or the index modulo below
        // throws.
        float assumedPieceWidth = scaleFactorX / piecesAcross;
        float assumedPieceHeight = scaleFactorY / piecesDown;

        PuzzleGroup groupSource = Resources.Load<PuzzleGroup>("PuzzleGroup");
        PuzzlePiece pieceSource = Resources.Load<PuzzlePiece>("PuzzlePiece");

        // Ratio of screen width to the full puzzle width at the default piece size, for example
        // 1080 / (10 * 768) = 0.140625. It scales the tab offsets used for groups.
        float scale = Screen.width / (piecesAcross * defaultPieceSize);
        for(int i = 0; i < tPieces.Count; i++) {
            PuzzlePiece newPiece = Instantiate(pieceSource);
            TransitionalPuzzlePiece tPuzzlePiece = tPieces[i];

            // The characters map in order to left, top, right and bottom; characters after the
            // fourth are ignored, and sides without a character keep the prefab's value.
            for(int j = 0; j < tPuzzlePiece.ShapeID.Length; j++) {
                switch(j) {
                    case 0:
                        newPiece.Left = sideForChar(tPuzzlePiece.ShapeID[j]);
                        break;
                    case 1:
                        newPiece.Top = sideForChar(tPuzzlePiece.ShapeID[j]);
                        break;
                    case 2:
                        newPiece.Right = sideForChar(tPuzzlePiece.ShapeID[j]);
                        break;
                    case 3:
                        newPiece.Bottom = sideForChar(tPuzzlePiece.ShapeID[j]);
                        break;
                    default:
                        break;
                }
            }

            int index = 0;
            int.TryParse(tPuzzlePiece.PieceID, out index);
            // PieceID is the row-major index, with rows flipped so row 0 is at the bottom. With 10
            // across and 8 down, index 23 gives XIndex 3 and YIndex 8 - 1 - 2 = 5, so the offsets
            // are 30 and 62.5.
            newPiece.XIndex = index % piecesAcross;
            newPiece.YIndex = piecesDown - 1 - (index / piecesAcross);

            newPiece.XOffset = newPiece.XIndex * assumedPieceWidth;
            newPiece.YOffset = newPiece.YIndex * assumedPieceHeight;

            float xOffset = 0;
            float yOffset = 0;

            if(newPiece.Left != PuzzlePiece.PuzzleSide.Edge) {
                int offset = newPiece.Left == PuzzlePiece.PuzzleSide.In ? 30 : 191;
                xOffset += offset * scale;
            }

            if(newPiece.Top != PuzzlePiece.PuzzleSide.Edge) {
                int offset = newPiece.Top == PuzzlePiece.PuzzleSide.In ? 29 : 190;
                yOffset += offset * scale;
            }

            // Positions the piece at the centre of its recorded clip rectangle.
            float x = (float)(tPuzzlePiece.X + (tPuzzlePiece.ClipWidth / 2f));
            float y = (float)(tPuzzlePiece.Y + (tPuzzlePiece.ClipHeight / 2f));
            newPiece.transform.localPosition = new Vector2(x, y);
            // Dictionary.Add throws on a repeated PieceID, so the IDs in the save must be unique.
            pieces.Add(tPuzzlePiece.PieceID, newPiece);
        }
        #endregion

        #region Groups and Groups
        // The first locked group becomes the single inset group, and pieces of later locked groups
        // are merged into it.
        PuzzleGroup insetGroup = null;
        for(int i = 0; i < tGroups.Count; i++) {
            TransitionalPuzzleGroup transitionalGroup = tGroups[i];
            PuzzleGroup newGroup = Instantiate(groupSource);
            newGroup.transform.localPosition = new Vector2((float)transitionalGroup.X, (float)transitionalGroup.Y);
            // Orientation is cast directly, so the saved integer must match the enum's numbering.
            newGroup.rotation = (PuzzleGroup.Orientation)transitionalGroup.Orientation;

            newGroup.widthPerPiece = assumedPieceWidth;
            newGroup.heightPerPiece = assumedPieceHeight;

            newGroup.GroupSelected(false, transitionalGroup.ZOrder);

            List<string> pieceList = transitionalGroup.AssociatedPuzzlePieces;
            Vector2 diff = Vector2.zero;
            // Every group needs at least one associated piece that was parsed; its first piece is
            // the reference for the others' offsets.
            PuzzlePiece firstPiece = pieces[pieceList[0]];

            // widthBuffer is a quarter of the span (25). heightBuffer is a quarter of the canvas
            // height in units of screen width: with a 1824 canvas and a 1080 width, 456 * 100 /
            // 1080 is about 42.2.
            float widthBuffer = scaleFactorX / 4;
            float heightBuffer = (((screenCanvasY * 1.5f) - screenCanvasY) / 2) * scaleFactorX / Screen.width;

            for(int j = 0; j < pieceList.Count; j++) {
                PuzzlePiece piece = pieces[pieceList[j]];
                // diff stays zero for the first piece, so it sits at the group's origin.
                if(j == 0) {
                    if(pieceList.Count == 1) {
                        Vector2 offset = Vector2.zero;

                        // Tab correction for a single piece: a protruding (Out) or recessed (In)
                        // tab shifts the centre. The shift applies only when the opposite sides
                        // differ. For example, Top Out with Bottom Edge gives y = -190, and equal
                        // left and right sides leave x at 0.
                        if(piece.Top != piece.Bottom) {
                            if(piece.Top != PuzzlePiece.PuzzleSide.Edge) { offset.y -= piece.Top == PuzzlePiece.PuzzleSide.Out ? 190 : 29; }
                            if(piece.Bottom != PuzzlePiece.PuzzleSide.Edge) { offset.y += piece.Bottom == PuzzlePiece.PuzzleSide.Out ? 192 : 34; }
                        }
                        if(piece.Left != piece.Right) {
                            if(piece.Left != PuzzlePiece.PuzzleSide.Edge) { offset.x += piece.Left == PuzzlePiece.PuzzleSide.Out ? 191 : 30; }
                            if(piece.Right != PuzzlePiece.PuzzleSide.Edge) { offset.x -= piece.Right == PuzzlePiece.PuzzleSide.Out ? 191 : 33; }
                        }
                        // Scaling and halving moves the group by half the tab width. Continuing
                        // the example, -190 * 0.140625 / 2 gives about -13.4.
                        offset *= scale;

                        offset /= 2;

                        Vector2 diffOffset = Vector2.zero;

                        // Rotates the correction into the group's orientation: Up keeps it, Down
                        // negates both axes, and Left and Right swap the axes with a sign change.
                        switch(newGroup.rotation) {
                            case PuzzleGroup.Orientation.Left:
                                diffOffset.x = -offset.y;
                                diffOffset.y = offset.x;
                                break;
                            case PuzzleGroup.Orientation.Up:
                                diffOffset = offset;
                                break;
                            case PuzzleGroup.Orientation.Right:
                                diffOffset.x = offset.y;
                                diffOffset.y = -offset.x;
                                break;
                            case PuzzleGroup.Orientation.Down:
                                diffOffset.x = -offset.x;
                                diffOffset.y = -offset.y;
                                break;
                        }
                        // Converts pixels to the 100-unit span and subtracts the buffers. Both
                        // axes divide by screen width, keeping the units square.
                        newGroup.transform.localPosition = new Vector2((newGroup.transform.localPosition.x + diffOffset.x) * (scaleFactorX / Screen.width) - widthBuffer,
                                                             (newGroup.transform.localPosition.y + diffOffset.y) * (scaleFactorY / Screen.width) - heightBuffer);
                    }
                } else {
                    // Later pieces sit at their grid distance from the first piece. For example,
                    // XIndex 5 against 3 with a width of 10 gives x = 20.
                    float xOffset = (piece.XIndex - firstPiece.XIndex) * assumedPieceWidth;
                    float yOffset = (piece.YIndex - firstPiece.YIndex) * assumedPieceHeight;
                    diff = new Vector2(xOffset, yOffset);
                }

                // The local position is assigned after the piece is added to the group, so it
                // holds the offset just computed.
                newGroup.AddPieceToGroup(piece, true);
                piece.transform.localPosition = diff;
            }
            // Groups with more than one piece get the same correction, taken from the group's
            // outer sides rather than a single piece.
            if(newGroup.piecesInGroup.Count > 1) {

                Vector2 swap = Vector2.zero;
                Vector2 diffOffset = Vector2.zero;

                // Recentres the group on its pieces before the side-most pieces are examined.
                adjustGroup(newGroup);

                PuzzlePiece.PuzzleSide left = PuzzlePiece.PuzzleSide.Edge;
                PuzzlePiece.PuzzleSide up = PuzzlePiece.PuzzleSide.Edge;
                PuzzlePiece.PuzzleSide right = PuzzlePiece.PuzzleSide.Edge;
                PuzzlePiece.PuzzleSide down = PuzzlePiece.PuzzleSide.Edge;

                // Each outer side takes the first Edge or Out found among the pieces on that side,
                // otherwise In.
                left = modForGroup(PuzzleGroup.PuzzleGroupSide.Left, newGroup.PiecesAtSideMostIndex(PuzzleGroup.PuzzleGroupSide.Left));
                up = modForGroup(PuzzleGroup.PuzzleGroupSide.Top, newGroup.PiecesAtSideMostIndex(PuzzleGroup.PuzzleGroupSide.Top));
                right = modForGroup(PuzzleGroup.PuzzleGroupSide.Right, newGroup.PiecesAtSideMostIndex(PuzzleGroup.PuzzleGroupSide.Right));
                down = modForGroup(PuzzleGroup.PuzzleGroupSide.Bottom, newGroup.PiecesAtSideMostIndex(PuzzleGroup.PuzzleGroupSide.Bottom));

                // Same tab-offset table as for a single piece, applied to the group's outer sides.
                if(up != down) {
                    if(up != PuzzlePiece.PuzzleSide.Edge) { diffOffset.y -= up == PuzzlePiece.PuzzleSide.Out ? 190 : 29; }
                    if(down != PuzzlePiece.PuzzleSide.Edge) { diffOffset.y += down == PuzzlePiece.PuzzleSide.Out ? 192 : 34; }
                }
                if(left != right) {
                    if(left != PuzzlePiece.PuzzleSide.Edge) { diffOffset.x += left == PuzzlePiece.PuzzleSide.Out ? 191 : 30; }
                    if(right != PuzzlePiece.PuzzleSide.Edge) { diffOffset.x -= right == PuzzlePiece.PuzzleSide.Out ? 191 : 33; }
                }
                diffOffset *= scale;

                diffOffset /= 2;

                Vector2 rotatedOffset = Vector2.zero;

                switch(newGroup.rotation) {
                    case PuzzleGroup.Orientation.Left:
                        rotatedOffset.x = -diffOffset.y;
                        rotatedOffset.y = diffOffset.x;
                        break;
                    case PuzzleGroup.Orientation.Up:
                        rotatedOffset = diffOffset;
                        break;
                    case PuzzleGroup.Orientation.Right:
                        rotatedOffset.x = diffOffset.y;
                        rotatedOffset.y = -diffOffset.x;
                        break;
                    case PuzzleGroup.Orientation.Down:
                        rotatedOffset.x = -diffOffset.x;
                        rotatedOffset.y = -diffOffset.y;
                        break;
                }

                // swap is never changed, so this matches the single-piece conversion with the same
                // two buffers.
                newGroup.transform.localPosition = new Vector2((newGroup.transform.localPosition.x + rotatedOffset.x) * (scaleFactorX / Screen.width) - widthBuffer + swap.x,
                                                               (newGroup.transform.localPosition.y + rotatedOffset.y) * (scaleFactorX / Screen.width) - heightBuffer + swap.y);

            }

            // A locked group is laid out as the finished puzzle centred on the origin. For
            // example, with 10 across and a width of 10, XIndex 3 gives 30 - 45 = -15.
            if(transitionalGroup.Locked) {
                newGroup.Lock();
                for(int j = 0; j < newGroup.piecesInGroup.Count; j++) {
                    PuzzlePiece piece = newGroup.piecesInGroup[j];
                    Vector2 offset = new Vector2(piece.XIndex * assumedPieceWidth, piece.YIndex * assumedPieceHeight);
                    offset.x -= (piecesAcross - 1) * .5f * assumedPieceWidth;
                    offset.y -= (piecesDown - 1) * .5f * assumedPieceHeight;
                    piece.transform.localPosition = offset;
                }
                newGroup.transform.localPosition = Vector2.zero;

                // Only the inset group enters pGroupList; each later locked group is merged into
                // it and destroyed.
                if(insetGroup == null) {
                    newGroup.name = "Inset Group";
                    insetGroup = newGroup;
                    pGroupList.Add(newGroup);
                } else {
                    addGroupToGroup(newGroup, insetGroup);
                }
            } else {
                // Unlocked groups are named from their originalOffset so each name reflects its
                // position in the grid.
                newGroup.name = string.Format("PuzzleGroup_{0}_{1}", newGroup.originalOffset().x, newGroup.originalOffset().y);
                pGroupList.Add(newGroup);
            }
        }

        // The puzzle is marked Legacy and carries the caller's elapsed time and last-played ticks.
        puzzleData.SerializePuzzleGroups(pGroupList);
        puzzleData.Legacy = true;
        puzzleData.TimeElapsed = secondsElapsed;
        puzzleData.LastPlayedTicks = timeLastPlayed;

        // The in-progress list is read as JSON from the game globals. A null result starts a new
        // list, so the converted puzzle is always appended.
        var saveData = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.PUZZLES_INPROGRESS, true);
        var puzzleList = JsonConvert.DeserializeObject<List<PuzzleData>>(saveData.Value);

        if(puzzleList == null) {
            puzzleList = new List<PuzzleData>();
        }

        puzzleList.Add(puzzleData);
        // The whole list is serialised back into the same entry's Value.
        saveData.Value = JsonConvert.SerializeObject(puzzleList);
        #endregion
    }
    #endregion

    /// <summary>
    /// Decodes one ShapeID character: '0' is In, '1' is Out, and any other character is Edge.
    /// </summary>
    private PuzzlePiece.PuzzleSide sideForChar(char c) {
        if(c.Equals('0')) {
            return PuzzlePiece.PuzzleSide.In;
        }
        if(c.Equals('1')) {
            return PuzzlePiece.PuzzleSide.Out;
        }
        return PuzzlePiece.PuzzleSide.Edge;
    }

    /// <summary>
    /// Moves the group so that its origin lands on the centre of its piece block, then moves every
    /// piece the opposite way in local space. For example, a relative offset of (0,0), 2 pieces
    /// wide and 1 high, with sizes 10 by 12.5 gives diff x = -5 + 10 = 5 and y = 6.25 - 6.25 = 0.
    /// </summary>
    private void adjustGroup(PuzzleGroup group) {
        Vector2 diff = Vector2.zero;

        diff.x -= (group.originalOffsetRelativeToGroup().x + .5f) * group.widthPerPiece;
        diff.y += (group.originalOffsetRelativeToGroup().y + .5f) * group.heightPerPiece;

        diff.x += group.PiecesWide() / 2f * group.widthPerPiece;
        diff.y -= group.PiecesHigh() / 2f * group.heightPerPiece;

        Vector2 diffNegative = Vector2.zero;
        diffNegative = diff;

        group.transform.localPosition = new Vector2(group.transform.localPosition.x + diffNegative.x, group.transform.localPosition.y + diffNegative.y);
        diffNegative *= -1;
        for(int i = 0; i < group.piecesInGroup.Count; i++) {
            PuzzlePiece piece = group.piecesInGroup[i];
            piece.transform.localPosition = new Vector2(piece.transform.localPosition.x + diffNegative.x, piece.transform.localPosition.y + diffNegative.y);
        }
    }

    /// <summary>
    /// Scans the given pieces and returns the first Edge or Out found on the requested side. If all
    /// of them are In, it returns In, and an empty list gives Edge. For example, the sides In, Out,
    /// In give Out.
    /// </summary>
    private PuzzlePiece.PuzzleSide modForGroup(PuzzleGroup.PuzzleGroupSide side, List<PuzzlePiece> piecesInGroup) {
        PuzzlePiece.PuzzleSide pieceSide = PuzzlePiece.PuzzleSide.Edge;
        for(int i = 0; i < piecesInGroup.Count; i++) {
            switch(side) {
                case PuzzleGroup.PuzzleGroupSide.Left:
                    pieceSide = piecesInGroup[i].Left;
                    break;
                case PuzzleGroup.PuzzleGroupSide.Top:
                    pieceSide = piecesInGroup[i].Top;
                    break;
                case PuzzleGroup.PuzzleGroupSide.Right:
                    pieceSide = piecesInGroup[i].Right;
                    break;
                case PuzzleGroup.PuzzleGroupSide.Bottom:
                    pieceSide = piecesInGroup[i].Bottom;
                    break;
                default:
                    break;
            }
            if(pieceSide == PuzzlePiece.PuzzleSide.Edge) {
                return pieceSide;
            }
            if(pieceSide == PuzzlePiece.PuzzleSide.Out) {
                return pieceSide;
            }
        }
        return pieceSide;
    }

    /// <summary>
    /// Moves every piece of sourceGroup into destinationGroup, then destroys the source group's
    /// GameObject, so the source must not be used afterwards.
    /// </summary>
    private void addGroupToGroup(PuzzleGroup sourceGroup, PuzzleGroup destinationGroup) {
        foreach(PuzzlePiece piece in sourceGroup.piecesInGroup) {
            destinationGroup.AddPieceToGroup(piece, true);
        }
        Destroy(sourceGroup.gameObject);
    }
}
