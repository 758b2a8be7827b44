/*
 * Controls one tile on a grid board. It turns the tile through a supplied list of edge choices,
 * shows the circle and flag-position markers, places flags, and scores the feature a flag sits on.
 * Feature logic works on sub-edges 0 to 11, three per tile side, and walks outward in rounds. Each
 * sub-edge is mapped to a world side through the tile's direct, and the neighbour on that side is
 * fetched from the parent TilesMgr. The matching position on the neighbour gives the next
 * sub-edges, and a list of visited tile/position pairs stops repeat visits. Placement checks
 * reject a feature that already holds a flag. Scoring applies temple, road, city and grass rules,
 * gives points only to the colours with the most flags, and caches the result in
 * FlagData.scoreStatus and score.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LitJson;
using UnityEngine.UI;

public class TileController : MonoBehaviour
{
    /// <summary>
    /// Grid coordinates used with TilesMgr.GetTile to find neighbours: world sides 0 and 2 change x
    /// by -1 and +1, sides 1 and 3 change y by -1 and +1.
    /// </summary>
    int indexX;
    int indexY;
    int tileID = -1;//-1表示未确定图块

    /// <summary>
    /// Quarter-turn state from 0 to 3; a local side s faces world side (s + direct) % 4 in
    /// GetPairSubEdge and CheckFlagPosPlaceable, so every neighbour lookup depends on it.
    /// </summary>
    int direct;

    /// <summary>
    /// Marker created once by AddCircle; ConfirmTile and RevertToPlaceMode call GetComponent on it,
    /// so AddCircle must run before either.
    /// </summary>
    GameObject circle;
    GameObject flag;
    /// <summary>
    /// Border markers made by AddFlagBorder, kept here so DestroyFlagBorder can remove them all at
    /// once.
    /// </summary>
    List<GameObject> flagBorderList;
    float fRotate;//旋转角度
    List<int> tileEdgeRotateList; // 用于存储每个图块的边上需要连接的边
    /// <summary>
    /// Position in tileEdgeRotateList that the next RotateTile call reads; RotateTile wraps it back
    /// to 0 after the last entry.
    /// </summary>
    int nEdgeRotateIndex;
    /// <summary>
    /// ResetRotate sets this to -100, which tells RotateTile that nothing has been turned since the
    /// list was set; otherwise it holds the last direct, 0 to 3.
    /// </summary>
    int nLastValue;//上一次改变时的tileEdgeRotateList值

    /// <summary>
    /// Used only as (relateTileEdgeID + relateTileDirect) % 4, which picks the lookup table in
    /// GetRotateValue and the target edge value in RotateTile.
    /// </summary>
    int relateTileDirect;
    int relateTileEdgeID;

    public List<FlagPosInfo> allFlagPosInfoList;//该图块上所有可能放旗子的位置信息
    /// <summary>
    /// Other tiles read this through tc.placedFlagData in CalcScoreForAllTileFlagData to count flag
    /// colours on a shared feature.
    /// </summary>
    FlagData placedFlagData;//已放置旗子数据

    /// <summary>
    /// The lists are created here so that SetRelateTileInfo, InitAllFlagPosList and the border code
    /// can append to them straight after instantiation.
    /// </summary>
    void Awake()
    {
        fRotate = 0;
        tileEdgeRotateList = new List<int>();
        flagBorderList = new List<GameObject>();
        allFlagPosInfoList = new List<FlagPosInfo>();
    }

    //重置旋转
    public void ResetRotate()
    {
        // Returning to index 0 with the -100 sentinel makes the next RotateTile search the list
        // again from the start.
        nEdgeRotateIndex = 0;
        nLastValue = -100;
        // fRotate holds the sum of every turn made by RotateTile, so rotating by its negative
        // brings the transform back to where it was before the first turn.
        transform.Rotate(Vector3.forward * -fRotate);
        fRotate = 0;
    }

    void OnMouseUp()
    {
        // Clicks are ignored while input is locked and while the pointer is over UI, so a tap on a
        // panel never turns the tile underneath.
        if (!GameData.Instance().netControllClickable)
        {
            return;
        }

        if (GameData.Instance().IsPointerOverUI())
        {
            return;
        }

        RotateTile();
    }

    public void InitAllFlagPosList()
    {
        // Looks up positions by tileID, so SetTileID or SetRelateTileInfo must run first; while
        // tileID is still -1 there is no real tile to look up.
        GameData.Instance().tileInfoMgr.GetFlagPosByTileID(this.tileID, this.allFlagPosInfoList);
    }


    /// <summary>
    /// Returns the quarter-turns, from -1 to 2, that bring the current entry's local edge ne to
    /// world side (k + 2) % 4, where k is the related edge's side. The value is congruent to k + 2
    /// - ne mod 4. Example: k = 1 and ne = 0 gives direct1[0] = -1, a quarter-turn back, and
    /// RotateTile stores that as direct 3.
    /// </summary>
    int GetRotateValue()
    {
        int rotateValue = 0;
        int[] direct0 = { 2, 1, 0, -1 };
        int[] direct1 = { -1, 2, 1, 0 };
        int[] direct2 = { 0, -1, 2, 1 };
        int[] direct3 = { 1, 0, -1, 2 };

        // Entries must be 0 to 3, because they index four-element arrays.
        int ne = tileEdgeRotateList[nEdgeRotateIndex];
        switch ((relateTileEdgeID + relateTileDirect) % 4)
        {
            case 0: rotateValue = direct0[ne];
                break;
            case 1: rotateValue = direct1[ne];
                break;
            case 2: rotateValue = direct2[ne];
                break;
            case 3: rotateValue = direct3[ne];
                break;
        }
        return rotateValue;
    }

    //旋转图块
    public void RotateTile()
    {
        if (tileEdgeRotateList.Count > 0)
        {
            float fCurRotate = 0;
            // On the first click the code looks for an entry that needs no turning at all. If it
            // finds one, the tile stays put with direct 0, and the index moves past that entry so
            // the next click shows a different choice.
            if (nLastValue == -100)
            {
                bool bFind = false;
                // For k = (relateTileEdgeID + relateTileDirect) % 4, the wanted entry is (k + 2) %
                // 4, the edge that already faces the related side when direct is 0.
                int temp = (this.relateTileEdgeID + relateTileDirect) % 4;
                for (int i=0; i<tileEdgeRotateList.Count; i++)
                {
                    switch (temp)
                    {
                        case 0:
                            bFind = (tileEdgeRotateList[i] == 2);
                            break;
                        case 1:
                            bFind = (tileEdgeRotateList[i] == 3);
                            break;
                        case 2:
                            bFind = (tileEdgeRotateList[i] == 0);
                            break;
                        case 3:
                            bFind = (tileEdgeRotateList[i] == 1);
                            break;
                    }
                    if (bFind)
                    {
                        nEdgeRotateIndex = i;
                        direct = 0;
                        break;
                    }
                }

                // No entry fits unturned, so the tile turns straight to the entry at
                // nEdgeRotateIndex, which ResetRotate left at 0.
                if (!bFind)
                {
                    int rv = GetRotateValue();
                    fCurRotate = rv * 90;
                    // Adding 4 before the modulo turns rv = -1 into direct 3 and leaves 0 to 2
                    // unchanged.
                    direct = (rv + 4) % 4;
                }
            }
            else
            {
                int rv = GetRotateValue();
                // Turns by the difference from the last state; because nLastValue is stored mod 4,
                // the turn can differ from the shortest one by a full circle. Example: last rv =
                // -1, stored as 3, then rv = 0 gives (0 - 3) * 90 = -270 degrees, which ends where
                // +90 would.
                fCurRotate = (rv - nLastValue) * 90;
                direct = (rv + 4) % 4;
            }
            
            transform.Rotate(Vector3.forward * fCurRotate);
            // Keeps the running total so ResetRotate can undo all turns in one step.
            fRotate += fCurRotate;

            // The next click compares against this direct and moves to the next entry, wrapping at
            // the end of the list.
            nLastValue = direct;
            nEdgeRotateIndex++;
            if (nEdgeRotateIndex >= tileEdgeRotateList.Count)
            {
                nEdgeRotateIndex = 0;
            }
        }
    }

    /// <summary>
    /// Number of rotation choices; 0 means RotateTile does nothing.
    /// </summary>
    public int GetRotateCount()
    {
        return tileEdgeRotateList.Count;
    }

    //图块固定之后，图块脚本停止运行
    public void ConfirmTile()
    {
        // Hiding the circle and turning off the collider stops the tile from being picked or
        // clicked again, and disabling the component matches what RevertToPlaceMode turns back on.
        circle.GetComponent<SpriteRenderer>().enabled = false;
        this.gameObject.GetComponent<BoxCollider2D>().enabled = false;

        this.enabled = false;
    }

    //恢复图块可选择状态
    public void RevertToPlaceMode()
    {
        circle.GetComponent<SpriteRenderer>().enabled = true;
        this.gameObject.GetComponent<BoxCollider2D>().enabled = true;

        this.enabled = true;
    }

    public void AddCircle()
    {
        // Makes AddCircle idempotent, so repeated calls keep one marker per tile.
        if (circle != null)
            return;
        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        circle = Instantiate(tilesMgr.circle_Prefab);
        circle.transform.parent = this.gameObject.transform;
        circle.transform.localPosition = Vector3.zero;
    }

    public void DestroyCircle()
    {
        if (circle != null)
        {
            Destroy(circle);
        }
    }

    /// <summary>
    /// Appends to the caller's list, without clearing it, the index of each position in
    /// allFlagPosInfoList whose connected feature is free, and returns the same list.
    /// </summary>
    public List<int> GetAllSuitFlagBorderIndex(List<int> indexList)
    {
        for (int i = 0; i < allFlagPosInfoList.Count; i++)
        {
            FlagData flagData;
            if (IsFlagPlaceable(allFlagPosInfoList[i], out flagData))
            {
                indexList.Add(i);
            }
        }
        return indexList;
    }

    //为该块图块增加所有可选的旗子位置标识
    public bool AddAllFlagBorders()
    {
        FlagData flagData;
        bool ret = false;
        // Adds a border for every placeable position and returns true if at least one was added,
        // so the caller can tell whether this tile offers any flag spot.
        for (int i = 0; i < allFlagPosInfoList.Count; i++)
        {
            if (IsFlagPlaceable(allFlagPosInfoList[i], out flagData))
            {
                AddFlagBorder(allFlagPosInfoList[i], flagData);
                ret = true;
            }
        }
        return ret;
    }

    //为该旗子位置增加旗子位置标识
    void AddFlagBorder(FlagPosInfo flagPos, FlagData flagData)
    {
        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        GameObject flagBorder = Instantiate<GameObject>(tilesMgr.flagBorder_Prefab);
        flagBorder.transform.parent = this.transform;
        // Position data is scaled by 0.01, so pos (50, -30) becomes local (0.5, -0.3); z = -1 and
        // sorting order 2 put the marker in front of the tile sprite.
        flagBorder.transform.localPosition = new Vector3(flagPos.pos.x * 0.01f, flagPos.pos.y * 0.01f, -1);
        SpriteRenderer borderShow = flagBorder.GetComponent<SpriteRenderer>();
        borderShow.sortingOrder = 2;
        FlagBorderController fbc = flagBorder.GetComponent<FlagBorderController>();
        // The border carries the FlagData built by IsFlagPlaceable, and PlaceFlag later reads it
        // back from the clicked border.
        fbc.flagData = flagData;
        flagBorderList.Add(flagBorder);
    }

    public void DestroyFlagBorder()
    {
        foreach (GameObject fb in flagBorderList)
        {
            Destroy(fb);
        }
        // Clearing after destroying keeps destroyed objects out of the list for the next
        // DestroyFlagBorder call.
        flagBorderList.Clear();
    }

    //摧毁旗子
    public void DestroyFlag()
    {
        if (flag != null)
        {
            Destroy(flag);
            // Clearing placedFlagData as well stops a removed flag from still counting in colour
            // majorities.
            flag = null;
            placedFlagData = null;
        }
    }

    //放置旗子
    public void PlaceFlag(Transform flagBorderTranform)
    {
        // A second call while a flag exists creates nothing new; it only moves the existing flag
        // to the new border.
        if (flag == null)
        {
            TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
            if (GameData.Instance().curPlayer != null)
            {
                int index = 0;
                // Maps Blue, Purple, Red, Yellow and Green to prefab slots 0 to 4; any other
                // colour falls back to slot 0.
                switch(GameData.Instance().curPlayer.flagColor)
                {
                    case FlagColor.Blue:
                        index = 0;
                        break;
                    case FlagColor.Purple:
                        index = 1;
                        break;
                    case FlagColor.Red:
                        index = 2;
                        break;
                    case FlagColor.Yellow:
                        index = 3;
                        break;
                    case FlagColor.Green:
                        index = 4;
                        break;
                }
                flag = Instantiate<GameObject>(tilesMgr.flag_Prefab[index]);
            }
        }

        // Copies the border's local position and rotation, which works because both the border and
        // the flag are children of this tile.
        flag.transform.parent = this.transform;
        flag.transform.localPosition = flagBorderTranform.localPosition;
        flag.transform.localRotation = flagBorderTranform.localRotation;
        // The placed data is the same object the border holds, so the colour written to it next is
        // seen by everyone who reads placedFlagData.
        placedFlagData = flagBorderTranform.gameObject.GetComponent<FlagBorderController>().flagData;
        if (GameData.Instance().curPlayer != null)
        {
            placedFlagData.flagColor = GameData.Instance().curPlayer.flagColor;
        }
    }

    public void SetRelateTileInfo(int oTileID, int rTileID, int rTileEdgeID, int rTileDirect, List<int> rTileEdgeList)
    {
        tileID = oTileID;
        relateTileEdgeID = rTileEdgeID;
        relateTileDirect = rTileDirect;
        // The list is copied entry by entry, so later changes to the caller's list do not change
        // the rotation choices.
        tileEdgeRotateList.Clear();
        for (int i=0; i<rTileEdgeList.Count; i++)
        {
            tileEdgeRotateList.Add(rTileEdgeList[i]);
        }

        // Undoes any earlier turns and arms the first-click search for the new list.
        ResetRotate();
    }

    public void SetIndex(int x, int y)
    {
        indexX = x;
        indexY = y;
    }

    public void SetTileID(int nTileID)
    {
        tileID = nTileID;
    }

    public int GetTileID()
    {
        return tileID;
    }

    public int GetIndexX()
    {
        return indexX;
    }

    public int GetIndexY()
    {
        return indexY;
    }

    public int GetDirect()
    {
        return direct;
    }

    public GameObject GetFlag()
    {
        return flag;
    }

    bool IsFlagPlaceable(FlagPosInfo flagPosInfo, out FlagData flagData)
    {
        // Builds the FlagData that a border will carry, then checks that no flag already sits
        // anywhere on the connected feature this position belongs to.
        flagData = new FlagData();

        flagData.tileFlagData = new TileFlagData();
        flagData.tileFlagData.tc = this;
        flagData.tileFlagData.flagPosInfo = flagPosInfo;

        List<TileController> tcList = new List<TileController>();
        List<int> subEdgeList = new List<int>();
        List<int> grassEdgeTypeList = new List<int>();

        // The first round of the walk holds every sub-edge of the chosen position on this tile.
        for (int i=0; i<flagPosInfo.subEdgeList.Count; i++)
        {
            tcList.Add(this);
            subEdgeList.Add(flagPosInfo.subEdgeList[i]);
            if (flagPosInfo.type == (int)FlagPosType.Grass)
            {
                grassEdgeTypeList.Add(flagPosInfo.grassEdgeTypeList[i]);
            }
        }

        List<TileController> nextTCList = new List<TileController>();
        List<int> nextSubEdgeList = new List<int>();
        List<int> nextGrassEdgeTypeList = new List<int>();
        List<TileFlagData> recordAllTileFlagDataList = new List<TileFlagData>();
        // The start position counts as visited, so a feature that loops back to it ends without
        // being checked again.
        recordAllTileFlagDataList.Add(flagData.tileFlagData);

        // Each round checks every frontier entry; the positions found on neighbours make up the
        // next frontier, and the walk ends when a round finds nothing new.
        while (subEdgeList.Count > 0)
        {
            for (int i = 0; i < subEdgeList.Count; i++)
            {
                // Placement fails on the first neighbour whose matching position holds a flag, or
                // that touches the feature but has no matching position of this type.
                if (!CheckFlagPosPlaceable(tcList[i], subEdgeList[i], flagPosInfo.type, recordAllTileFlagDataList, nextTCList, nextSubEdgeList, nextGrassEdgeTypeList))
                {
                    return false;
                }
            }

            tcList.Clear();
            subEdgeList.Clear();
            grassEdgeTypeList.Clear();

            for (int i = 0; i < nextTCList.Count; i++)
            {
                tcList.Add(nextTCList[i]);
                subEdgeList.Add(nextSubEdgeList[i]);
                if (flagPosInfo.type == (int)FlagPosType.Grass)
                {
                    grassEdgeTypeList.Add(nextGrassEdgeTypeList[i]);
                }
            }
            nextTCList.Clear();
            nextSubEdgeList.Clear();
            nextGrassEdgeTypeList.Clear();
        }

        return true;
    }

    bool CheckFlagPosPlaceable(TileController tc, int subEdge, int subEdgeType, List<TileFlagData> recordAllTileFlagDataList, List<TileController> nextTcList, List<int> nextSubEdgeList, List<int> nextGrassEdgeTypeList)
    {
        // Sub-edges 12 and above are not on any of the four sides, so there is no neighbour to
        // check and nothing blocks placement.
        if (subEdge >= 12)
        {
            return true;
        }

        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        // Three sub-edges per side: sub-edge 7 lies on side 2 at place 1 along that side.
        int edgeIndex = subEdge / 3;
        // Uses the direct of tc, the tile holding the sub-edge, not this tile's, because the walk
        // moves across many tiles.
        int nextArroundEdge = (edgeIndex + tc.GetDirect()) % 4;

        int nextIndexX = tc.GetIndexX();
        int nextIndexY = tc.GetIndexY();
        switch (nextArroundEdge)
        {
            case 0:
                --nextIndexX;
                break;
            case 1:
                --nextIndexY;
                break;
            case 2:
                ++nextIndexX;
                break;
            case 3:
                ++nextIndexY;
                break;
        }

        TileController tileController = tilesMgr.GetTile(nextIndexX, nextIndexY);
        // An empty neighbouring cell gives true: an open side does not stop a flag from being
        // placed.
        if (tileController != null)
        {
            int temp = -1;
            switch (nextArroundEdge)
            {
                case 0:
                case 2:
                    // Finds the neighbour's local side facing back, which is the opposite world
                    // side (s + 2) minus the neighbour's direct. Adding 6 or 8 keeps the value
                    // non-negative: for s = 3 and direct 3, 8 - 3 - 3 = 2.
                    temp = (6 - nextArroundEdge - tileController.GetDirect()) % 4;
                    break;
                case 1:
                case 3:
                    temp = (8 - nextArroundEdge - tileController.GetDirect()) % 4;
                    break;
            }
            // Touching sides run in opposite order, so place p matches place 2 - p. Example: this
            // direct 0, sub-edge 7 gives world side 2; with neighbour direct 1, temp = (6 - 2 - 1)
            // % 4 = 3, so the match is 3 * 3 + (2 - 1) = 10.
            int tempSubEdge = temp * 3 + (2 - (subEdge % 3));
            List<int> subEdgeList = new List<int>();
            List<int> grassEdgeTypeList = new List<int>();
            int flagPosIndex = GetFlagPosRemainSubEdgeList(subEdgeType, tempSubEdge, tileController.allFlagPosInfoList, subEdgeList, grassEdgeTypeList);
            if (flagPosIndex >= 0)
            {
                FlagPosInfo flagPosInfo = tileController.allFlagPosInfoList[flagPosIndex];
                for (int i = 0; i < recordAllTileFlagDataList.Count; i++)
                {
                    // A position already visited is accepted without being expanded again, which
                    // keeps looping features from running forever.
                    if (recordAllTileFlagDataList[i].tc == tileController && recordAllTileFlagDataList[i].flagPosInfo == flagPosInfo)
                    {
                        return true;
                    }
                }

                // Any flag on a connected position makes the whole feature taken.
                if (tilesMgr.IsTileFlagOccupied(tileController, flagPosInfo))
                {
                    return false;
                }

                TileFlagData tileFlagData = new TileFlagData();
                tileFlagData.tc = tileController;
                tileFlagData.flagPosInfo = flagPosInfo;
                recordAllTileFlagDataList.Add(tileFlagData);

                // The neighbour's remaining sub-edges join the next round together with the
                // neighbour, so they are mapped through its own direct.
                for (int i = 0; i < subEdgeList.Count; i++)
                {
                    nextTcList.Add(tileController);
                    nextSubEdgeList.Add(subEdgeList[i]);
                    if (subEdgeType == (int)FlagPosType.Grass)
                    {
                        nextGrassEdgeTypeList.Add(grassEdgeTypeList[i]);
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first position of the given type that contains targetSubEdge, or -1 when there
    /// is none.
    /// </summary>
    int GetFlagPosIndex(int type, int targetSubEdge, List<FlagPosInfo> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type == type)
            {
                for (int j=0; j<list[i].subEdgeList.Count; j++)
                {
                    if (list[i].subEdgeList[j] == targetSubEdge)
                    {
                        return i;
                    }
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Finds a position of the given type on a neighbour that contains targetSubEdge, returns its
    /// index or -1, and appends the sub-edges the walk should follow next. The sub-edge it arrived
    /// through is left out, so the walk does not step straight back across the same border.
    /// </summary>
    int GetFlagPosRemainSubEdgeList(int type, int targetSubEdge, List<FlagPosInfo> list, List<int> subEdgeList, List<int> grassEdgeTypeList)
    {
        int index = -1;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].type == type)
            {
                for (int j = 0; j < list[i].subEdgeList.Count; j++)
                {
                    if (list[i].subEdgeList[j] == targetSubEdge)
                    {
                        index = i;
                        // Grass sub-edges carry a kind: kind 0 entries are followed one by one,
                        // while kind 1 entries are followed once per side and never on the arrival
                        // side.
                        if (type == (int)FlagPosType.Grass)	// 放在庄园上
                        {
                            List<int> subEdgeListEx = new List<int>();
                            for (int k = 0; k < list[i].subEdgeList.Count; k++)
                            {
                                // Example: sub-edges {0, 5, 6} with kinds {0, 1, 1} and target 0
                                // leave out 0 and append 5 and 6, both as kind 1.
                                if (list[i].grassEdgeTypeList[k] == 0)	//鸭的边在草地中
                                {
                                    if (k != j)	//鸭对应的边要过滤
                                    {
                                        subEdgeList.Add(list[i].subEdgeList[k]);
                                        grassEdgeTypeList.Add(0);
                                    }
                                }
                                else if (list[i].grassEdgeTypeList[k] == 1)	//砖对应的边在草地中
                                {
                                    // Sub-edge / 3 gives the side; subEdgeListEx records sides
                                    // already taken so that each side adds only its first kind-1
                                    // sub-edge.
                                    if (list[i].subEdgeList[k] / 3 != list[i].subEdgeList[j] / 3)	// 放砖对应边要过滤
                                    {
                                        if (!subEdgeListEx.Contains(list[i].subEdgeList[k] / 3))	// 放砖对应边要去重
                                        {
                                            subEdgeList.Add(list[i].subEdgeList[k]);
                                            grassEdgeTypeList.Add(1);

                                            subEdgeListEx.Add(list[i].subEdgeList[k] / 3);
                                        }
                                    }
                                }
                            }
                        }
                        else if (type == (int)FlagPosType.Road) 	// 放在路上
                        {
                            // Roads follow every other sub-edge of the position, one by one.
                            for (int k = 0; k < list[i].subEdgeList.Count; k++)
                            {
                                if (k != j)
                                {
                                    subEdgeList.Add(list[i].subEdgeList[k]);
                                }
                            }
                        }
                        else if (type == (int)FlagPosType.City) 	// 放在城镇
                        {
                            // Cities follow one sub-edge per side other than the arrival side.
                            // Example: sub-edges {0, 1, 2, 3, 4, 5} with target 1 skip side 0 and
                            // add only 3.
                            List<int> subEdgeListEx = new List<int>();
                            for (int k = 0; k < list[i].subEdgeList.Count; k++)
                            {
                                if (list[i].subEdgeList[k] / 3 != list[i].subEdgeList[j] / 3)
                                {
                                    if (!subEdgeListEx.Contains(list[i].subEdgeList[k] / 3))
                                    {
                                        subEdgeList.Add(list[i].subEdgeList[k]);
                                        subEdgeListEx.Add(list[i].subEdgeList[k] / 3);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Sums, without writing anything into the FlagData objects, what a candidate flag and every
    /// listed flag of colour fc would score, split into complete and incomplete totals. It passes
    /// bInAICalcMode as true, so scores already fixed by scoreStatus are still returned as cached.
    /// </summary>
    public void CalcScoreFromFlagDataIntoList(FlagData preplacedFlagData, FlagColor fc, List<FlagData> flagDataList, bool bFinalRound, out int nCompleteScore, out int nUnCompleteScore)
    {
        nCompleteScore = 0;
        nUnCompleteScore = 0;
        if (preplacedFlagData != null)
        {
            bool bComplete;
            // A null candidate is skipped, so only flags already on the board are totalled.
            int s = GetScoreFromFlagData(preplacedFlagData, bFinalRound, out bComplete, true);
            if (bComplete)
            {
                nCompleteScore += s;
            }
            else
            {
                nUnCompleteScore += s;
            }
        }

        for (int i = flagDataList.Count - 1; i >= 0; i--)
        {
            if (flagDataList[i].flagColor == fc)
            {
                bool bCompleteTmp;
                int s = GetScoreFromFlagData(flagDataList[i], bFinalRound, out bCompleteTmp, true);
                if (bCompleteTmp)
                {
                    nCompleteScore += s;
                }
                else
                {
                    nUnCompleteScore += s;
                }
            }
        }
    }


    /// <summary>
    /// Adds this tile's flag data only while a flag object actually exists, so the list reflects
    /// flags on the board.
    /// </summary>
    public void UpdateFlagDataList(List<FlagData> flagDataList)
    {
        if (flag != null && this.placedFlagData != null)
        {
            flagDataList.Add(this.placedFlagData);
        }
    }

    public void UpdateFlagDataScore(List<FlagData> flagDataList, bool bFinalRound)
    {
        List<int> updatedList = new List<int>();
        // Walking backwards fills updatedList with indices in falling order, so RemoveAt below
        // never shifts an index that is still waiting to be removed.
        for (int i = flagDataList.Count - 1; i >= 0; i--)
        {
            if (UpdateAllFlagScore(flagDataList[i], bFinalRound))
            {
                updatedList.Add(i);
            }
        }
        // A non-empty recordDataList selects the path that scores and removes flags at once, with
        // no fly animation.
        bool bNetPlay = NetManager.Instance().userData.recordDataList.Count > 0;

        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        // Cleared first, so AnimFlagFly animates only the flags resolved by this call.
        tilesMgr.needDelFlagDataList.Clear();
        for (int i = 0; i < updatedList.Count; i++)
        {
            int index = updatedList[i];
            FlagData flagData = flagDataList[index];
            if (!bNetPlay)
            {
                tilesMgr.needDelFlagDataList.Add(flagData);
            }
            else
            {
                tilesMgr.RefreshUIPlayerScore(flagData.flagColor, flagData.score);
                // The flag is removed from the tile that owns it, which can be any tile on the
                // board, not just this one.
                flagData.tileFlagData.tc.DestroyFlag();
            }
            flagDataList.RemoveAt(index);
        }

        if (!bNetPlay)
        {
            // The queued flags are passed on through needDelFlagDataList, and their score and
            // removal are left to AnimFlagFly.
            tilesMgr.AnimFlagFly(bFinalRound);
        }
    }

    bool UpdateAllFlagScore(FlagData flagData, bool bFinalRound)
    {
        if (flagData != null)
        {
            bool bComplete;
            int newScore = GetScoreFromFlagData(flagData, bFinalRound, out bComplete);
            // A flag is settled once it earns points, once its feature is complete even with 0
            // points, or at the final tally.
            if (newScore > 0 || bComplete || bFinalRound)
            {
                return true;
            }
        }
        return false;
    }

    public int GetScoreFromFlagData(FlagData flagData, bool bFinalRound, out bool bComplete, bool bInAICalcMode = false)
    {
        // A non-zero scoreStatus, set by CalcScoreForAllTileFlagData, marks the score as fixed; it
        // is reported as complete so callers count it once.
        if (flagData.scoreStatus != 0)
        {
            // 该旗子得分情况确认后，不需要再计算该旗子的得分
            bComplete = true;
            return flagData.score;
        }

        // Everything is worked out from the flag's own tile, so this method gives the same result
        // whichever TileController it is called on.
        TileController thisTC = flagData.tileFlagData.tc;
        List<TileController> tileList = flagData.tileList;
        // flagData.tileList is reused and refilled on every call; the majority step later copies
        // it into other flags on the same feature.
        tileList.Clear();
        int type = flagData.tileFlagData.flagPosInfo.type;
        bComplete = false;
        switch (type)
        {
            case (int)FlagPosType.Temple: 	// 寺庙
                thisTC.GetScoreFromTemple(tileList);
                // The temple tile plus all 8 surrounding cells makes 9 tiles and a full 9 points;
                // at the final tally an incomplete temple earns its tile count. Example: 6 tiles
                // at the end gives 6.
                bComplete = (tileList.Count == 9);
                int nScore = 0;
                if (bComplete)
                {
                    nScore = 9;
                }
                else if (bFinalRound)
                {
                    nScore = tileList.Count;
                }
                flagData.score = nScore;
                return nScore;
            case (int)FlagPosType.Grass: 	// 庄园
                if (bFinalRound)
                {
                    // Fields are scored only at the final tally and never set bComplete.
                    return thisTC.GetScoreFromGrass(flagData, bInAICalcMode);
                }
                //非最终结算时，庄园得分为0
                else
                {
                    return 0;
                }
            case (int)FlagPosType.Road: 	// 道路
                List<TileFlagData> recordAllTileFlagDataList3 = new List<TileFlagData>();
                bComplete = thisTC.GetCompleteFromRoad(flagData.tileFlagData, tileList, recordAllTileFlagDataList3, bFinalRound);
                int nScore3 = 0;
                if (bComplete)
                {
                    // A road earns one point per distinct tile, but only when it is complete or at
                    // the final tally; otherwise 0 goes to the majority step, which then returns
                    // 0.
                    nScore3 = tileList.Count;
                }
                else if (bFinalRound)
                {
                    nScore3 = tileList.Count;
                }
                nScore3 = CalcScoreForAllTileFlagData(flagData, recordAllTileFlagDataList3, nScore3, bInAICalcMode);
                return nScore3;
            case (int)FlagPosType.City: 	// 城镇
                List<TileFlagData> recordAllTileFlagDataList4 = new List<TileFlagData>();
                bComplete = thisTC.GetCompleteFromCity(flagData.tileFlagData, tileList, recordAllTileFlagDataList4, bFinalRound);
                // Example: a city of 3 tiles, one with a listed tileID, gives 4; complete makes 8,
                // and at the final tally an incomplete one gives 4.
                int tempScore = CalcCityScore(tileList);
                int nScore4 = 0;
                if (bComplete)
                {
                    nScore4 = tempScore * 2;
                }
                else if (bFinalRound)
                {
                    nScore4 = tempScore;
                }

                nScore4 = CalcScoreForAllTileFlagData(flagData, recordAllTileFlagDataList4, nScore4, bInAICalcMode);
                return nScore4;
        }
        return 0;
    }

    int GetScoreFromGrass(FlagData flagData, bool bInAICalcMode)
    {
        List<TileController> tileList = new List<TileController>();
        List<TileFlagData> recordAllTileFlagDataList = new List<TileFlagData>();
        // Walks the field in final mode so that the whole connected area is collected even if it
        // touches open sides.
        flagData.tileFlagData.tc.GetCompleteFromGrass(flagData.tileFlagData, tileList, recordAllTileFlagDataList, true);
        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        int nScore = 0;
        // Each finished city listed in tilesMgr.cityCompleteTileList that touches this field adds
        // 3 points. Example: 2 such cities give 6.
        for (int i = 0, cnt = tilesMgr.cityCompleteTileList.Count; i < cnt; i++)
        {
            List<TileFlagData> cityCompleteData = tilesMgr.cityCompleteTileList[i];
            if (IsCompleteCityTileInList(cityCompleteData, recordAllTileFlagDataList))
            {
                nScore++;
            }
        }

        nScore *= 3;
        nScore = CalcScoreForAllTileFlagData(flagData, recordAllTileFlagDataList, nScore, bInAICalcMode);
        return nScore;
    }
    int CalcScoreForAllTileFlagData(FlagData flagData, List<TileFlagData> recordAllTileFlagDataList, int score, bool bInAICalcMode)
    {
        // Zero or negative points return 0 straight away and leave every FlagData untouched.
        if (score <= 0)
        {
            return 0;
        }

        // Colour values index this array, so only colours below FlagColor.None with a value under
        // 8 can be counted.
        int[] arrayColorNum = new int[8];
        FlagData placedFD = null;
        int nFlagDataColorIndex = 0;
        int nMaxColorNum = 0;
        for (int i = 0; i < recordAllTileFlagDataList.Count; i++)
        {
            placedFD = recordAllTileFlagDataList[i].tc.placedFlagData;
            // A tile's flag counts only if it sits on the very position the walk visited, not just
            // anywhere on that tile.
            if (placedFD != null && placedFD.flagColor < FlagColor.None && recordAllTileFlagDataList[i].flagPosInfo == placedFD.tileFlagData.flagPosInfo)
            {
                nFlagDataColorIndex = (int)placedFD.flagColor;
                arrayColorNum[nFlagDataColorIndex]++;
                if (nMaxColorNum < arrayColorNum[nFlagDataColorIndex])
                {
                    nMaxColorNum = arrayColorNum[nFlagDataColorIndex];
                }
            }
        }

        // Returns the points only if flagData's colour ties the highest flag count on the feature.
        // With no flags at all both counts are 0, so the full score is returned.
        if (bInAICalcMode)
        {
            nFlagDataColorIndex = (int)flagData.flagColor;
            if (nMaxColorNum == arrayColorNum[nFlagDataColorIndex])
            {
                return score;
            }
            else
            {
                return 0;
            }
        }
        else
        {
            nFlagDataColorIndex = (int)flagData.flagColor;
            if (nMaxColorNum == arrayColorNum[nFlagDataColorIndex])
            {
                // Only when flagData's colour has the majority are results written back. Other
                // flags whose colour ties the majority get status 2, and their colour's first flag
                // also receives the points; seeding the array with flagData's colour means
                // flagData alone is paid for its colour.
                int[] arrayTempColorNum = new int[8];
                flagData.scoreStatus = 2; // 表示有效得分
                flagData.score = score;
                arrayTempColorNum[nFlagDataColorIndex]++;
                for (int i = 0; i < recordAllTileFlagDataList.Count; i++)
                {
                    placedFD = recordAllTileFlagDataList[i].tc.placedFlagData;
                    if (placedFD != null && placedFD.flagColor < FlagColor.None && recordAllTileFlagDataList[i].flagPosInfo == placedFD.tileFlagData.flagPosInfo && flagData != placedFD)
                    {
                        nFlagDataColorIndex = (int)placedFD.flagColor;
                        if (nMaxColorNum == arrayColorNum[nFlagDataColorIndex])
                        {
                            placedFD.scoreStatus = 2; // 表示有效得分
                            if (arrayTempColorNum[nFlagDataColorIndex] == 0)
                            {
                                arrayTempColorNum[nFlagDataColorIndex]++;
                                placedFD.score = score;
                            }
                        }
                        else
                        {
                            // Flags of losing colours are fixed at status 1 and 0 points, so later
                            // calls return 0 from the cache.
                            placedFD.scoreStatus = 1; // 表示无效得分
                            placedFD.score = 0;
                        }
                        // Every counted flag gets the feature's tile list, so each one shows the
                        // same area.
                        placedFD.tileList.Clear();
                        for (int j = 0; j < flagData.tileList.Count; j++)
                        {
                            placedFD.tileList.Add(flagData.tileList[j]);
                        }
                    }
                }
            }
            // Returns the stored score, which this call changes only when flagData's colour ties
            // the majority.
            return flagData.score;
        }
    }

    /// <summary>
    /// True when some city record and some field record lie on the same tile and the city position
    /// lists, in cityOwnGrassSubEdgeList, a sub-edge that belongs to that field position.
    /// </summary>
    bool IsCompleteCityTileInList(List<TileFlagData> tfdList, List<TileFlagData> grassTileList)
    {
        for (int i=0; i<tfdList.Count; i++)
        {
            for (int j=0; j<grassTileList.Count; j++)
            {
                if (tfdList[i].tc == grassTileList[j].tc)
                {
                    int cityPosEdgeNum = tfdList[i].flagPosInfo.subEdgeList.Count;
                    // City positions with a single sub-edge never link a field to a city here.
                    if (cityPosEdgeNum > 1)
                    {
                        for (int m = 0; m < tfdList[i].flagPosInfo.cityOwnGrassSubEdgeList.Count; m++)
                        {
                            int temp = tfdList[i].flagPosInfo.cityOwnGrassSubEdgeList[m];
                            for (int k = 0; k < grassTileList[j].flagPosInfo.subEdgeList.Count; k++)
                            {
                                if (temp == grassTileList[j].flagPosInfo.subEdgeList[k])
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    //获取该图块上所有可能的已经完成的城镇标识
    public void UpdateCompleteCityList(List<List<TileFlagData>> cityCompleteTileList)
    {
        for (int i = 0; i < allFlagPosInfoList.Count; i++)
        {
            FlagPosInfo flagPosInfo = allFlagPosInfoList[i];
            if (flagPosInfo.type == (int)FlagPosType.City)//城镇
            {
                List<TileController> tileList = new List<TileController>();
                List<TileFlagData> recordAllTileFlagDataList = new List<TileFlagData>();
                TileFlagData tfd = new TileFlagData();
                tfd.tc = this;
                tfd.flagPosInfo = flagPosInfo;
                // Non-final mode stops at the first open side, so only finished cities are added,
                // each as the list of positions it covers.
                if (this.GetCompleteFromCity(tfd, tileList, recordAllTileFlagDataList, false))
                {
                    cityCompleteTileList.Add(recordAllTileFlagDataList);
                }
            }
        }
    }

    int CalcCityScore(List<TileController> tileList)
    {
        int tileScore = 0;
        for (int i = 0; i < tileList.Count; i++)
        {
            // The listed tile IDs earn 1 extra point per tile on top of the 1 point every tile
            // earns. Example: tiles with IDs 2, 3 and 5 give 3 + 2 = 5.
            if (tileList[i].tileID == 2
                || tileList[i].tileID == 5
                || tileList[i].tileID == 12
                || tileList[i].tileID == 14
                || tileList[i].tileID == 16
                || tileList[i].tileID == 18)
            {
                tileScore++;
            }
        }
        tileScore += tileList.Count;//城镇里的每个tile算1分
        return tileScore;
    }

    void GetScoreFromTemple(List<TileController> tileList)
    {
        // The temple's own tile is counted first, so the full count is 9.
        tileList.Add(this);
        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        // Visits the 8 surrounding cells and adds only those that hold a tile.
        for (int i = 0; i < 8; i++)
        {
            int tileIndexX = this.indexX;
            int tileIndexY = this.indexY;

            switch (i)
            {
                case 0:
                    tileIndexX--;
                    tileIndexY++;
                    break;
                case 1:
                    tileIndexX--;
                    break;
                case 2:
                    tileIndexX--;
                    tileIndexY--;
                    break;
                case 3:
                    tileIndexY--;
                    break;
                case 4:
                    tileIndexX++;
                    tileIndexY--;
                    break;
                case 5:
                    tileIndexX++;
                    break;
                case 6:
                    tileIndexX++;
                    tileIndexY++;
                    break;
                case 7:
                    tileIndexY++;
                    break;
            }

            TileController tc = tilesMgr.GetTile(tileIndexX, tileIndexY);
            if (tc != null)
            {
                tileList.Add(tc);
            }
        }
    }


    /// <summary>
    /// Walks a field in rounds like the road and city walks, but carries each sub-edge's kind
    /// along. It fills tileList with distinct tiles and recordAllTileFlagDataList with visited
    /// positions.
    /// </summary>
    bool GetCompleteFromGrass(TileFlagData tfd, List<TileController> tileList, List<TileFlagData> recordAllTileFlagDataList, bool bFinalRound)
    {
        List<int> subEdgeList = tfd.flagPosInfo.subEdgeList;
        List<int> grassEdgeTypeList = tfd.flagPosInfo.grassEdgeTypeList;
        int type = tfd.flagPosInfo.type;
        TileController otherTC = null;

        List<TileController> tcList = new List<TileController>();
        List<int> subEdgeTypeList = new List<int>();
        List<int> grassEdgeTypeTypeList = new List<int>();
        for (int i = 0; i < subEdgeList.Count; i++)
        {
            tcList.Add(this);
            subEdgeTypeList.Add(subEdgeList[i]);
            grassEdgeTypeTypeList.Add(grassEdgeTypeList[i]);
        }

        bool bIsComplete = true;
        int subEdgeIndex = 0;
        int retIndexSubEdge = 0;
        int grassEdgeType = 0;
        TileController passedTC = null;
        int passedSubEdge = -1;
        List<TileController> nextTCList = new List<TileController>();
        List<int> nextSubEdgeList = new List<int>();
        List<int> nextGrassEdgeTypeList = new List<int>();

        recordAllTileFlagDataList.Add(tfd);
        tileList.Add(this);

        while (subEdgeTypeList.Count > 0)
        {
            for (int i = 0; i < subEdgeTypeList.Count; i++)
            {
                otherTC = tcList[i];
                subEdgeIndex = subEdgeTypeList[i];
                grassEdgeType = grassEdgeTypeTypeList[i];

                // For kind-1 sub-edges, consecutive entries on the same tile and side are handled
                // once; the last tile and side are carried over between rounds.
                if (grassEdgeType == 1)
                {
                    retIndexSubEdge = subEdgeIndex / 3;
                    if (passedTC == otherTC && retIndexSubEdge == passedSubEdge)
                    {
                        continue;
                    }
                    else
                    {
                        passedTC = otherTC;
                        passedSubEdge = retIndexSubEdge;
                    }
                }

                // The lookup is done on the tile that owns the sub-edge, since it uses that tile's
                // direct and grid position.
                if (!otherTC.GetPairSubEdge(subEdgeIndex, type, tileList, recordAllTileFlagDataList, nextTCList, nextSubEdgeList, nextGrassEdgeTypeList))
                {
                    // Outside the final tally the first open side ends the walk with false. At the
                    // final tally the walk goes on so that the whole area is collected, but the
                    // result is still false.
                    if (!bFinalRound)
                    {
                        return false;
                    }
                    else
                    {
                        bIsComplete = false;
                    }
                }
            }

            tcList.Clear();
            subEdgeTypeList.Clear();
            grassEdgeTypeTypeList.Clear();
            // Entries found this round become the next frontier; visited-position checks inside
            // GetPairSubEdge make sure the frontier empties.
            for (int i = 0; i < nextTCList.Count; i++)
            {
                tcList.Add(nextTCList[i]);
                subEdgeTypeList.Add(nextSubEdgeList[i]);
                grassEdgeTypeTypeList.Add(nextGrassEdgeTypeList[i]);
            }
            nextTCList.Clear();
            nextSubEdgeList.Clear();
            nextGrassEdgeTypeList.Clear();
        }

        return bIsComplete;
    }


    /// <summary>
    /// Same round-by-round walk for roads: every sub-edge is followed and there is no per-side
    /// filter.
    /// </summary>
    bool GetCompleteFromRoad(TileFlagData tfd, List<TileController> tileList, List<TileFlagData> recordAllTileFlagDataList, bool bFinalRound)
    {
        List<int> subEdgeList = tfd.flagPosInfo.subEdgeList;
        int type = tfd.flagPosInfo.type;
        TileController otherTC = null;

        List<TileController> tcList = new List<TileController>();
        List<int> subEdgeTypeList = new List<int>();
        for (int i = 0; i < subEdgeList.Count; i++)
        {
            tcList.Add(this);
            subEdgeTypeList.Add(subEdgeList[i]);
        }

        bool bIsComplete = true;
        int subEdgeIndex = 0;
        List<TileController> nextTCList = new List<TileController>();
        List<int> nextSubEdgeList = new List<int>();

        recordAllTileFlagDataList.Add(tfd);
        tileList.Add(this);

        while (subEdgeTypeList.Count > 0)
        {
            for (int i = 0; i < subEdgeTypeList.Count; i++)
            {
                subEdgeIndex = subEdgeTypeList[i];
                otherTC = tcList[i];

                // Road walks pass no kind list; GetPairSubEdge reads it only for fields.
                if (!otherTC.GetPairSubEdge(subEdgeIndex, type, tileList, recordAllTileFlagDataList, nextTCList, nextSubEdgeList))
                {
                    if (!bFinalRound)
                    {
                        return false;
                    }
                    else
                    {
                        bIsComplete = false;
                    }
                }
            }

            tcList.Clear();
            subEdgeTypeList.Clear();
            for (int i = 0; i < nextTCList.Count; i++)
            {
                tcList.Add(nextTCList[i]);
                subEdgeTypeList.Add(nextSubEdgeList[i]);
            }
            nextTCList.Clear();
            nextSubEdgeList.Clear();
        }
        return bIsComplete;
    }

    //检查城镇的边是否都配对
    bool GetCompleteFromCity(TileFlagData tfd, List<TileController> tileList, List<TileFlagData> recordAllTileFlagDataList, bool bFinalRound)
    {
        List<int> subEdgeList = tfd.flagPosInfo.subEdgeList;
        int type = tfd.flagPosInfo.type;
        TileController otherTC = null;
        List<TileController> tcList = new List<TileController>();
        List<int> subEdgeTypeList = new List<int>();
        for (int i = 0; i < subEdgeList.Count; i++)
        {
            tcList.Add(this);
            subEdgeTypeList.Add(subEdgeList[i]);
        }


        bool bIsComplete = true;
        int subEdgeIndex = 0;
        int retIndexSubEdge = 0;
        TileController passedTC = null;
        int passedSubEdge = -1;
        List<TileController> nextTCList = new List<TileController>();
        List<int> nextSubEdgeList = new List<int>();

        recordAllTileFlagDataList.Add(tfd);
        tileList.Add(this);
        while (subEdgeTypeList.Count > 0)
        {
            for (int i = 0; i < subEdgeTypeList.Count; i++)
            {
                otherTC = tcList[i];
                subEdgeIndex = subEdgeTypeList[i];
                // The starting position lists all its sub-edges, for example {0, 1, 2}; only the
                // first of each run on one side is followed, since they all lead to the same
                // neighbour.
                retIndexSubEdge = subEdgeIndex / 3;
                if (passedTC == otherTC && retIndexSubEdge == passedSubEdge)
                {
                    continue;
                }
                else
                {
                    passedTC = otherTC;
                    passedSubEdge = retIndexSubEdge;
                }
                if (!otherTC.GetPairSubEdge(subEdgeIndex, type, tileList, recordAllTileFlagDataList, nextTCList, nextSubEdgeList))
                {
                    if (!bFinalRound)
                    {
                        return false;
                    }
                    else
                    {
                        bIsComplete = false;
                    }
                }
            }

            tcList.Clear();
            subEdgeTypeList.Clear();
            for (int i = 0; i < nextTCList.Count; i++)
            {
                tcList.Add(nextTCList[i]);
                subEdgeTypeList.Add(nextSubEdgeList[i]);
            }
            nextTCList.Clear();
            nextSubEdgeList.Clear();
        }
        return bIsComplete;
    }


    /// <summary>
    /// Finds the neighbour across sub-edge subEdge of this tile and its matching position, then
    /// queues that position's next sub-edges. It returns false for an empty cell or when the
    /// neighbour has no matching position, which is what marks a feature as incomplete.
    /// </summary>
    bool GetPairSubEdge(int subEdge, int subEdgeType, List<TileController> tileList, List<TileFlagData> recordAllTileFlagDataList, List<TileController> nextTcList, List<int> nextSubEdgeList, List<int> nextGrassEdgeTypeList = null)
    {
        int index = subEdge / 3;
        // Uses this tile's own direct to find the world side; the side and offset rules are the
        // same as in CheckFlagPosPlaceable.
        int nextArroundEdge = (index + direct) % 4;

        int nextIndexX = this.indexX;
        int nextIndexY = this.indexY;

        switch (nextArroundEdge)
        {
            case 0:
                --nextIndexX;
                break;
            case 1:
                --nextIndexY;
                break;
            case 2:
                ++nextIndexX;
                break;
            case 3:
                ++nextIndexY;
                break;
        }

        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        TileController tileController = tilesMgr.GetTile(nextIndexX, nextIndexY);

        if (tileController != null)
        {
            int temp = -1;
            switch (nextArroundEdge)
            {
                case 0:
                case 2:
                    // Converts the opposite world side into the neighbour's local side; see
                    // CheckFlagPosPlaceable for the worked example.
                    temp = (6 - nextArroundEdge - tileController.GetDirect()) % 4;
                    break;
                case 1:
                case 3:
                    temp = (8 - nextArroundEdge - tileController.GetDirect()) % 4;
                    break;
            }

            int tempSubEdge = temp * 3 + (2 - (subEdge % 3));
            List<int> subEdgeList = new List<int>();
            List<int> grassEdgeTypeList = new List<int>();
            int flagPosIndex = GetFlagPosRemainSubEdgeList(subEdgeType, tempSubEdge, tileController.allFlagPosInfoList, subEdgeList, grassEdgeTypeList);
            if (flagPosIndex >= 0)
            {
                FlagPosInfo flagPosInfo = tileController.allFlagPosInfoList[flagPosIndex];

                // Already visited gives true without queuing anything, so closed loops end the
                // walk.
                for (int i = 0; i < recordAllTileFlagDataList.Count; i++)
                {
                    if (recordAllTileFlagDataList[i].tc == tileController && recordAllTileFlagDataList[i].flagPosInfo == flagPosInfo)
                    {
                        return true;
                    }
                }

                TileFlagData tileFlagData = new TileFlagData();
                tileFlagData.tc = tileController;
                tileFlagData.flagPosInfo = flagPosInfo;
                recordAllTileFlagDataList.Add(tileFlagData);

                // nextGrassEdgeTypeList is read only for field walks, so road and city callers may
                // leave it null.
                for (int i = 0; i < subEdgeList.Count; i++)
                {
                    nextTcList.Add(tileController);
                    nextSubEdgeList.Add(subEdgeList[i]);
                    if (subEdgeType == (int)FlagPosType.Grass)
                    {
                        nextGrassEdgeTypeList.Add(grassEdgeTypeList[i]);
                    }
                }
                // tileList keeps each tile once, even when a feature crosses the same tile through
                // several positions, so road and city scores count distinct tiles.
                if (!tileList.Contains(tileController))
                {
                    tileList.Add(tileController);
                }
                return true;
            }
        }
        return false;
    }



    /// <summary>
    /// Returns -1 when no flag data is set; otherwise returns the sequence of the placed position,
    /// which Net_PlaceFlag uses as an index into tileInfoMgr.flagPosInfoList.
    /// </summary>
    public int GetPlacedFlagDataSequence()
    {
        if (placedFlagData == null || placedFlagData.tileFlagData == null)
        {
            return -1;
        }

        return placedFlagData.tileFlagData.flagPosInfo.sequence;
    }

    public FlagColor GetPlacedFlagDataFlagColor()
    {
        if (placedFlagData == null)
        {
            return FlagColor.None;
        }
        return placedFlagData.flagColor;
    }



    //网络发来的数据：旋转图块
    public void Net_RotateTile(int dir)
    {
        // Adds dir quarter-turns to the current transform and does not update fRotate, so the tile
        // ends at direct dir only if it starts unturned, and ResetRotate will not undo this turn.
        direct = dir;
        float fCurRotate = direct * 90;
        transform.Rotate(Vector3.forward * fCurRotate);
    }

    //网络发来的数据：放置旗子
    public void Net_PlaceFlag(int seq, FlagColor fc)
    {
        // -1 means no flag and an index past the global list means no valid position; both leave
        // the tile unchanged.
        if (seq == -1 || seq >= GameData.Instance().tileInfoMgr.flagPosInfoList.Count)
        {
            return;
        }

        if (flag == null)
        {
            // Same colour-to-prefab slot mapping as PlaceFlag, but the colour comes from the
            // message rather than the current player.
            TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
            int index = 0;
            switch (fc)
            {
                case FlagColor.Blue:
                    index = 0;
                    break;
                case FlagColor.Purple:
                    index = 1;
                    break;
                case FlagColor.Red:
                    index = 2;
                    break;
                case FlagColor.Yellow:
                    index = 3;
                    break;
                case FlagColor.Green:
                    index = 4;
                    break;
            }
            flag = Instantiate<GameObject>(tilesMgr.flag_Prefab[index]);
        }

        FlagPosInfo flagPos = GameData.Instance().tileInfoMgr.flagPosInfoList[seq];
        flag.transform.parent = this.transform;
        // Same 0.01 scale and z = -1 as AddFlagBorder; the flag's rotation is left unchanged.
        flag.transform.localPosition = new Vector3(flagPos.pos.x * 0.01f, flagPos.pos.y * 0.01f, -1);

        // A fresh FlagData is built with scoreStatus and score at their defaults, so this flag is
        // scored from scratch.
        placedFlagData = new FlagData();
        placedFlagData.flagColor = fc;
        placedFlagData.tileFlagData = new TileFlagData();
        placedFlagData.tileFlagData.tc = this;
        placedFlagData.tileFlagData.flagPosInfo = flagPos;
    }

    public void PlaceBorder(int nIndex)
    {
        TilesMgr tilesMgr = this.gameObject.GetComponentInParent<TilesMgr>();
        // Indices outside lastStep_borders are ignored.
        if (nIndex < 0 || nIndex >= tilesMgr.lastStep_borders.Length)
        {
            return;
        }
        // The marker objects belong to TilesMgr and are reused: activating and reparenting one
        // moves it to the centre of this tile.
        GameObject go = tilesMgr.lastStep_borders[nIndex];
        go.SetActive(true);
        go.transform.SetParent(this.transform);
        go.transform.localPosition = Vector3.zero;
    }

}
