/*
 * Plays the computer opponent's turn with purple flags. PutDownTileAndFlag moves the pending tile
 * across every back tile under TileRoot and tries each allowed orientation. For each one it
 * records an IndexData candidate for every usable flag position, plus one for placing no flag.
 * Each candidate is scored by the tile's CalcScoreFromFlagDataIntoList with fixed bonuses and
 * penalties added. The highest total wins, with ties broken at random, and the chosen placement is
 * replayed on the tile through its Net_ calls before the round is closed and the bottom dialog
 * refreshed.
 */
using UnityEngine;
using System.Collections.Generic;

public class AI {

    private static AI instance = null;
    /// <summary>
    /// Creates the shared object on the first call and returns that same object afterwards.
    /// </summary>
    public static AI Instance()
    {
        if (instance == null)
        {
            instance = new AI();
        }
        return instance;
    }

    public AI()
    {

    }

    float GetCompleteWeight(int round, int flagCount, FlagPosType type)
    {
        if (type == FlagPosType.Grass)
        {
            return 0;
        }

        float weight = 0;
        bool bLack = flagCount <= 2;
        if (round <= 20)
        {
            weight = 1.1f;
            if (bLack)
            {
				weight = weight;
            }
        }
        else if (round <= 50)
        {
            weight = 0.1f;
            if (bLack)
            {
                weight += 0.1f;
            }
        }
        else
        {
            weight = 0;
            if (bLack)
            {
                weight += 1.1f;
            }
        }
        return weight;
    }

    float GetUncompleteWeight(int round, FlagPosType type)
    {
        float weight = 1;
        switch (type)
        {
            case FlagPosType.Temple:
                break;
            case FlagPosType.Grass:
                break;
            case FlagPosType.Road:
                break;
            case FlagPosType.City:
                break;
        }
        return weight;
    }

    /// <summary>
    /// Linear scan; an empty array returns false.
    /// </summary>
    private bool IsExist(int[] arr, int value)
    {
        for (int i = 0; i < arr.Length; ++i)
        {
            if (arr[i] == value)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Needs a TileRoot object with TilesMgr and a Canvas/GameBottom object with GameBottomDlg.
    /// Every candidate is scored before anything is placed.
    /// </summary>
    public void PutDownTileAndFlag()
    {
        FlagColor flagColor = FlagColor.Purple;

        GameObject tileRoot = GameObject.Find("TileRoot");
        TilesMgr tilesMgr = tileRoot.GetComponent<TilesMgr>();
        List<GameObject> backTileObjList = tilesMgr.GetBackTileList();
        List<IndexData> indexList = new List<IndexData>();

        // Reused for every orientation and cleared before each fill.
        List<int> suitFlagIndexList = new List<int>();

        // One FlagData is shared by all flag candidates, and only its tileFlagData fields change
        // between them. Each scoring call therefore reads the current candidate before the next
        // one overwrites it.
        FlagData flagData = new FlagData();
        flagData.flagColor = flagColor;
        flagData.tileFlagData = new TileFlagData();

        for (int i = 0; i < backTileObjList.Count; ++i)
        {
            BackTileController backTile = backTileObjList[i].GetComponent<BackTileController>();

            // The placement and scoring below run once for each entry in the back tile's
            // relateTileEdgeList. The candidate is then read from tilesMgr.NewTile.
            for (int j = 0; j < backTile.relateTileEdgeList.Count; ++j)
            {
                backTile.PlaceNewTile();
                TileController newTile = tilesMgr.NewTile.GetComponent<TileController>();

                int nRound = 0;
                // Tile IDs 1, 2 and 23 are tried in one orientation, while any other tile is tried
                // GetRotateCount times. For example, a count of 4 gives four sets of candidates
                // per pass.
                if (newTile.GetTileID() == 1 || newTile.GetTileID() == 2 || newTile.GetTileID() == 23)
                {
                    nRound = 1;
                }
                else
                {
                    nRound = newTile.GetRotateCount();
                }

                for (int k = 0; k < nRound; ++k)
                {
                    suitFlagIndexList.Clear();
                    newTile.GetAllSuitFlagBorderIndex(suitFlagIndexList);

                    // Flag candidates are built only while purple flags remain and the tile
                    // reports at least one suitable position. The no-flag candidate below is added
                    // either way.
                    if (tilesMgr.GetRemainFlagCount(flagColor) > 0 && suitFlagIndexList.Count > 0)
                    {
                        for (int m = 0; m < suitFlagIndexList.Count; ++m)
                        {
                            int index = suitFlagIndexList[m];
                            // Indices past the end of allFlagPosInfoList produce no candidate.
                            if (index < newTile.allFlagPosInfoList.Count)
                            {
                                FlagPosInfo info = newTile.allFlagPosInfoList[index];
                                flagData.tileFlagData.tc = newTile;
                                flagData.tileFlagData.flagPosInfo = info;

                                IndexData indexData = new IndexData();
                                indexData.placeBackTile = backTileObjList[i];
                                indexData.nPlaceTileDir = newTile.GetDirect();
                                indexData.nPlaceFlagIndex = index;
                                int nComplete = 0;
                                int nUncomplete = 0;
                                newTile.CalcScoreFromFlagDataIntoList(flagData, flagColor, tilesMgr.GetFlagDataList(), true, out nComplete, out nUncomplete);
                                // A placement that completes something gets a bonus on its
                                // complete score: +4 for a road and +2 for any other type. For
                                // example, nComplete 3 on a road gives 7. The uncomplete score is
                                // kept as returned.
                                if (nComplete != 0)
                                {
                                    indexData.nUncompleteScore = nUncomplete;
                                    switch ((FlagPosType)info.type)
                                    {
                                        default:
                                            {
                                                indexData.nCompleteScore = nComplete + 2;
                                            }
                                            break;
                                        case FlagPosType.Road:
                                            {
                                                indexData.nCompleteScore = nComplete + 4;
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // With nothing completed, the uncomplete score is adjusted by
                                    // flag type: grass -5, temple and road -2, and city by tile ID
                                    // below. For example, a grass flag with nUncomplete 6 ends at
                                    // 1.
                                    indexData.nCompleteScore = nComplete;
                                    switch ((FlagPosType)info.type)
                                    {
                                        case FlagPosType.Grass:
                                            indexData.nUncompleteScore = nUncomplete - 5;
                                            break;
                                        case FlagPosType.Temple:
                                            indexData.nUncompleteScore = nUncomplete - 2;
                                            break;
                                        case FlagPosType.City:
                                            {
                                                //分别获得过渡城市tileIndex和tileID
                                                int[] tileIndex1 = { 3, 4, 7, 8, 9, 10, 11 };
                                                int[] tileIndex2 = { 5, 6, 12, 13, 14, 15 };
                                                int[] tileIndex3 = { 16, 17, 18, 19 };
                                                // Tile 2 and tileIndex3 members get -2, tileIndex2
                                                // members keep the score, and tileIndex1 members get
                                                // +1. A tile ID in none of these leaves
                                                // nUncompleteScore at its default 0.
                                                if (info.tileID == 2)
                                                {
                                                    indexData.nUncompleteScore = nUncomplete - 2;
                                                }
                                                else if (IsExist(tileIndex3, info.tileID))
                                                {
                                                    indexData.nUncompleteScore = nUncomplete - 2;
                                                }
                                                else if (IsExist(tileIndex2, info.tileID))
                                                {
                                                    indexData.nUncompleteScore = nUncomplete;
                                                }
                                                else if (IsExist(tileIndex1, info.tileID))
                                                {
                                                    indexData.nUncompleteScore = nUncomplete + 1;
                                                }
                                            }
                                            break;
                                        case FlagPosType.Road:
                                            indexData.nUncompleteScore = nUncomplete - 2;
                                            break;
                                    }
                                }
                                indexData.nTotalScore = indexData.nCompleteScore + indexData.nUncompleteScore;
                                indexList.Add(indexData);
                            }
                        }
                    }
                    // Candidate for placing the tile in this orientation with no flag, marked by
                    // flag index -1. Passing null flag data scores the placement alone.
                    IndexData indexData3 = new IndexData();
                    indexData3.placeBackTile = backTileObjList[i];
                    indexData3.nPlaceTileDir = newTile.GetDirect();
                    indexData3.nPlaceFlagIndex = -1;
                    int nComplete3 = 0;
                    int nUncomplete3 = 0;
                    newTile.CalcScoreFromFlagDataIntoList(null, flagColor, tilesMgr.GetFlagDataList(), true, out nComplete3, out nUncomplete3);
                    // A completing placement gets +3 on its complete score; otherwise the
                    // uncomplete score gets +1. For example, nComplete3 0 and nUncomplete3 2 give
                    // a total of 3.
                    if (nComplete3 != 0)
                    {
                        indexData3.nCompleteScore = nComplete3 + 3;
                        indexData3.nUncompleteScore = nUncomplete3;
                    }
                    else
                    {
                        indexData3.nCompleteScore = nComplete3;
                        indexData3.nUncompleteScore = nUncomplete3 + 1;
                    }
                    indexData3.nTotalScore = indexData3.nCompleteScore + indexData3.nUncompleteScore;
                    indexList.Add(indexData3);
                    // Turns the tile so the next pass of the k loop scores the next orientation.
                    newTile.RotateTile();
                }
            }
        }

        // Starting from -999, the first pass finds the best total and the second collects every
        // candidate that reaches it.
        int nMaxScore = -999;
        int nRandomIndex = 0;

        for (int i = 0; i < indexList.Count; ++i)
        {
            if (indexList[i].nTotalScore > nMaxScore)
            {
                nMaxScore = indexList[i].nTotalScore;
            }
        }
        List<int> indexNumbs = new List<int>();
        for (int i = 0; i < indexList.Count; ++i)
        {
            if (indexList[i].nTotalScore == nMaxScore)
            {
                indexNumbs.Add(i);
            }
        }
        bool bRandom = true;
        if (bRandom)
        {
            // The integer Random.Range excludes its upper bound, so any tied index can be drawn.
            // With no candidates at all, Random.Range(0, 0) returns 0.
            if (indexNumbs.Count > 0)
            {
                int indexNumb = Random.Range(0, indexNumbs.Count);
                nRandomIndex = indexNumbs[indexNumb];
            }
            else
            {
                nRandomIndex = Random.Range(0, indexList.Count);
            }
        }
        else
        {
            if (indexNumbs.Count > 0)
            {
                nRandomIndex = indexNumbs[0];
            }
        }
       
        if (tilesMgr.NewTile)
        {
            GameObject go = GameObject.Find("Canvas/GameBottom");
            GameBottomDlg dlg = go.GetComponent<GameBottomDlg>();

            // An empty candidate list leaves nRandomIndex at 0, which is not below Count, so the
            // hint is shown and nothing is placed.
            if (nRandomIndex >= indexList.Count)
            {
                dlg.UpdateHintBG(true, "Leave!");
                return;
            }

            GameObject placeBackTile = indexList[nRandomIndex].placeBackTile;
            BackTileController backTile = placeBackTile.GetComponent<BackTileController>();

            int nPlaceTileDir = indexList[nRandomIndex].nPlaceTileDir;
            TileController newTile = tilesMgr.NewTile.GetComponent<TileController>();

            int nPlaceFlagIndex = -1;
            // The stored index points into allFlagPosInfoList, but Net_PlaceFlag takes the
            // position's sequence value. A -1 is passed through and places no flag.
            if (indexList[nRandomIndex].nPlaceFlagIndex > -1)
            {
                FlagPosInfo info = newTile.allFlagPosInfoList[indexList[nRandomIndex].nPlaceFlagIndex];
                nPlaceFlagIndex = info.sequence;
            }

            // The evaluation left the pending tile on the last back tile and orientation it tried.
            // It is therefore moved to the chosen back tile and its rotation reset before the
            // stored direction is applied.
            tilesMgr.ResetNewTilePos(placeBackTile.transform.position);
            newTile.SetIndex(backTile.GetIndexX(), backTile.GetIndexY());
            newTile.ResetRotate();
            newTile.Net_RotateTile(nPlaceTileDir);
            newTile.Net_PlaceFlag(nPlaceFlagIndex, flagColor);
            newTile.PlaceBorder(1);
            newTile.ConfirmTile();
            tilesMgr.MoveCamera();

            tilesMgr.CalcLastRoundData(false);
            tilesMgr.GameStart();
            dlg.SetBtnsVisible(false, 0);
            dlg.ResetCountdownTime();

            // The count shown is 70 minus one less than the current tile index; for example,
            // GetCurTileIndex 11 shows 60.
            int nCurrentIndex = tilesMgr.GetCurTileIndex() - 1;
            dlg.RefreshTileCount(70 - nCurrentIndex);
        }
    }
}
