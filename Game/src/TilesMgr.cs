/*
 * Runs the board of a tile-laying game: it draws tile IDs from a deck that GameData fills, shows
 * the drawn tile as a preview, and spawns placement markers ("back tiles") on empty cells where
 * the tile fits. Start calls PrepareToStart to reset state and seed the board with the scene's
 * starting tile. The game then begins locally through GameStart or, in Net and Watch modes,
 * through replayed data. Each round runs in this order: AddTile puts the tile on a marker,
 * FinishNewTile confirms it, GoNextStepFlag offers flag spots, and CalcLastRoundData commits flags
 * and scores, clears the markers and prunes the frontier list. Shared state is newTile, curTileID,
 * nCurTileIndex, the deck array and the tile, marker and flag lists, and AnimFlagFly drives the
 * scoring animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class TilesMgr : MonoBehaviour
{
    /// <summary>
    /// Prefabs indexed by tile ID; entry 24 is always used as the placement-marker prefab in
    /// AddBackTile.
    /// </summary>
    public GameObject[] tiles;
    /// <summary>
    /// Preview prefabs, indexed by the same tile ID as tiles.
    /// </summary>
    public GameObject[] imageTiles_Prefab;
    public GameObject flagBorder_Prefab;
    public GameObject circle_Prefab;
    public GameObject completeTileBorder_Prefab;
    public GameObject[] flag_Prefab;

    /// <summary>
    /// Tile placed this round: AddTile sets it and CalcLastRoundData sets it back to null.
    /// RevertToPlaceNewTile, GoNextStepFlag, MoveCamera and ZoomInCamera read it without a null
    /// check, so they need it set.
    /// </summary>
    GameObject newTile;

    /// <summary>
    /// Preview instance under the bottom UI slot; it is destroyed before each new preview is made.
    /// </summary>
    GameObject curArrangeImg = null;
    /// <summary>
    /// ID of the tile drawn now; moveToNextTileIndex sets it to -1 once the deck is used up.
    /// </summary>
    int curTileID;
    /// <summary>
    /// Count of tiles drawn so far, which is also the index of the next deck entry.
    /// </summary>
    int nCurTileIndex;
    /// <summary>
    /// Deck order filled by InitNewTilemap; GameStart may swap entries when the drawn tile has
    /// nowhere to go.
    /// </summary>
    int[] tileIndexList;

    //建筑物
    List<GameObject> backTileList;
    /// <summary>
    /// Every placed tile, including the starting tile; GetTile and IsExistTile search it by grid
    /// index.
    /// </summary>
    List<GameObject> allTileList;
    /// <summary>
    /// Frontier of placed tiles that may still have an empty neighbour; RemoveTileInCheckTileList
    /// drops a tile once all four sides are filled.
    /// </summary>
    List<TileController> checkTileList;
    /// <summary>
    /// Flags on the board; GetRemainFlagCount counts entries per colour.
    /// </summary>
    List<FlagData> flagDataList;

    //完成城市的地块
    List<GameObject> completeBorderList;
    public List<List<TileFlagData>> cityCompleteTileList;
    public GameObject[] lastStep_borders;
    /// <summary>
    /// Border sprites indexed by the integer value of FlagColor.
    /// </summary>
    public Sprite[] sprCompleteBorders;

    [HideInInspector]
    public List<FlagData> needDelFlagDataList;
    /// <summary>
    /// Entry the current animation loop works on; AnimDestroyFlag advances it at the end of each
    /// loop.
    /// </summary>
    int m_needDelFlagDataIndex;

    /// <summary>
    /// Length of the pending scoring animation in tenths of a second. GameStart adds it to the AI
    /// delay and then resets it; for example, 2 flags in a normal round give 32, so 3.2 s on top of
    /// the 0.5 s base.
    /// </summary>
    [HideInInspector] public int m_nAnimFlagFly = 0;

    /// <summary>
    /// World-space bounds of placed tiles and markers; CalcMapRange resets them to the origin
    /// first, so they always include (0,0).
    /// </summary>
    Vector2 mapRangeMax;
    Vector2 mapRangeMin;

    // Use this for initialization
    void PrepareData()
    {
        // Resets every per-game list and counter before GameData rebuilds the deck and the
        // players, so a restart starts from empty state.
        nCurTileIndex = 0;
        backTileList = new List<GameObject>();
        allTileList = new List<GameObject>();
        checkTileList = new List<TileController>();

        flagDataList = new List<FlagData>();
        completeBorderList = new List<GameObject>();
        cityCompleteTileList = new List<List<TileFlagData>>();

        mapRangeMin = new Vector2(0, 0);
        mapRangeMax = new Vector2(0, 0);

        m_nAnimFlagFly = 0;
        needDelFlagDataList = new List<FlagData>();

        //数据准备
        GameData.Instance().ResetData();
        // Fills tileIndexList with the draw order for the whole game.
        GameData.Instance().InitNewTilemap(out tileIndexList);
        // The run mode decides where the players come from; Watch also turns clicking off, and AI
        // turns it on.
        switch (GameData.Instance().runMode) {
        case RunMode.Net:
            GameData.Instance().InitPlayersFromNet();
            break;
        case RunMode.Watch:
            GameData.Instance().InitPlayersFromNet();
            GameData.Instance().SetClickable(false);
            break;
        case RunMode.AI:
            GameData.Instance().InitPlayersFromAI();
            GameData.Instance().SetClickable(true);
            break;
        // Standalone mode plays with a single local player.
        case RunMode.Standalone:
            {
                string name = "Carc";
                List<string> list = new List<string>();
                list.Add(name);
                GameData.Instance().InitPlayers(name, list);
            }
            break;
        }
    }
    /// <summary>
    /// Seeds the board with the existing scene child "Tile3" as tile ID 3. Adding it to both
    /// checkTileList and allTileList lets the first GoNextStepBackTile grow markers around it.
    /// </summary>
    public void PrepareToStart()
    {
        PrepareData();

        int cindex = 3;

        //第一个方块，设置为起始方块
        GameObject firstTile = transform.Find("Tile3").gameObject;
        TileController firstTileCtrler = firstTile.GetComponent<TileController>();
        firstTileCtrler.SetTileID(cindex);
        firstTileCtrler.InitAllFlagPosList();

        checkTileList.Add(firstTileCtrler);
        allTileList.Add(firstTile);

        GameObject gameBottom = GameObject.Find("Canvas/GameBottom");
        GameBottomDlg gameBottomDlg = gameBottom.GetComponent<GameBottomDlg>();
        // The bottom buttons stay hidden until a tile has been placed.
        gameBottomDlg.SetBtnsVisible(false, 0);
    }

    // Use this for initialization
    void Start()
    {
        // Board state has to be ready before either the local or the network flow starts.
        PrepareToStart();

        // Net and Watch wait for recorded data to drive the rounds; AI and Standalone draw the
        // first tile themselves.
        switch (GameData.Instance().runMode) {
        case RunMode.Net:
        case RunMode.Watch:
            Net_GameDispatchTile();
            break;
        case RunMode.AI:
            GameStart();
            break;
        case RunMode.Standalone:
            GameStart();
            break;
        }

        AudioManager.Instance.StopBackgroundMusic();
        CanvasController.ResetAudioSettings();
    }

    /// <summary>
    /// Replaces the preview with the prefab for curTileID, so curTileID must be a valid index and
    /// not -1.
    /// </summary>
    void ShowNextTileImg()
    {
        if (curArrangeImg != null) {
            Destroy(curArrangeImg);
        }

        GameObject imageTileSlot = GameObject.Find("Canvas/GameBottom/ImageTile");

        curArrangeImg = Instantiate(imageTiles_Prefab[curTileID], Vector3.zero, Quaternion.identity, imageTileSlot.transform);
        curArrangeImg.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Linear search of the markers by grid index; it keeps the same cell from getting two markers.
    /// </summary>
    bool IsBackTileAdded(int indexX, int indexY)
    {
        for (int i = 0; i < backTileList.Count; i++) {
            BackTileController backTileCtrler = backTileList[i].GetComponent<BackTileController>();
            if (backTileCtrler.GetIndexX() == indexX && backTileCtrler.GetIndexY() == indexY) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts the grid cell to world space at 1.36 units per cell, so cell (2,-1) lands at
    /// (2.72,-1.36). It uses z 1, while placed tiles use z 0. The marker records the neighbour
    /// tile's ID, rotation and edge, plus the list of edges the current tile may present.
    /// </summary>
    void AddBackTile(int indexX, int indexY, TileController tc, int relateTileEdgeID, List<int> relateTileEdgeList)
    {
        if (!IsBackTileAdded(indexX, indexY)) {
            //没有添加，则新建
            float posX = indexX * 1.36f;
            float posY = indexY * 1.36f;

            GameObject newTile = Instantiate(tiles[24], new Vector3(posX, posY, 1), Quaternion.identity, transform);
            backTileList.Add(newTile);

            BackTileController backTileCtrler = newTile.GetComponent<BackTileController>();

            if (backTileCtrler) {
                backTileCtrler.SetRelateTileInfo(tc.GetTileID(), relateTileEdgeID, tc.GetDirect(), relateTileEdgeList);
                backTileCtrler.SetIndex(indexX, indexY);
            }
        }
    }

    /// <summary>
    /// Drops the current tile at the marker's x/y with z 0. Registering it in allTileList and
    /// checkTileList right away makes GetTile see it before it is confirmed.
    /// </summary>
    public void AddTile(GameObject backTile)
    {
        Vector3 pos = new Vector3(backTile.transform.position.x, backTile.transform.position.y, 0);
        newTile = Instantiate(tiles[curTileID], pos, Quaternion.identity, transform);

        TileController tc = newTile.GetComponent<TileController>();
        tc.SetTileID(curTileID);
        tc.AddCircle();
        tc.InitAllFlagPosList();

        allTileList.Add(newTile);
        checkTileList.Add(tc);
    }

    /// <summary>
    /// Moves the already-registered new tile to another marker without creating or re-registering
    /// anything.
    /// </summary>
    public void ResetNewTilePos(Vector3 backTilePos)
    {
        newTile.transform.position = new Vector3(backTilePos.x, backTilePos.y, 0);
    }

    public GameObject NewTile
    {
        get { return newTile; }
        set { newTile = value; }
    }

    public int GetCurTileID() { return this.curTileID; }
    public int GetCurTileIndex() { return this.nCurTileIndex; }

    public List<GameObject> GetBackTileList() { return this.backTileList; }
    public List<FlagData> GetFlagDataList() { return this.flagDataList; }
    public List<GameObject> GetCompleteBorderList() { return this.completeBorderList; }

    public Vector2 GetMapRangeMax() { return this.mapRangeMax; }
    public Vector2 GetMapRangeMin() { return this.mapRangeMin; }

    /// <summary>
    /// Returns the placed tile at a grid cell by linear search, or null when the cell is empty.
    /// </summary>
    public TileController GetTile(int indexX, int indexY)
    {
        for (int i = 0; i < allTileList.Count; i++) {
            TileController tc = allTileList[i].GetComponent<TileController>();
            if (indexX == tc.GetIndexX() && indexY == tc.GetIndexY()) {
                return tc;
            }
        }
        return null;
    }

    public BackTileController GetBackTile(int indexX, int indexY)
    {
        for (int i = 0; i < backTileList.Count; i++) {
            BackTileController backTileCtrler = backTileList[i].GetComponent<BackTileController>();
            if (indexX == backTileCtrler.GetIndexX() && indexY == backTileCtrler.GetIndexY()) {
                return backTileCtrler;
            }
        }
        return null;
    }

    private bool IsExistTile(int indexX, int indexY)
    {
        for (int i = 0; i < allTileList.Count; i++) {
            TileController tile = allTileList[i].GetComponent<TileController>();
            if (indexX == tile.GetIndexX() && indexY == tile.GetIndexY()) {
                return true;
            }
        }
        return false;
    }

    private bool IsExistBackTile(int indexX, int indexY)
    {
        for (int i = 0; i < backTileList.Count; i++) {
            BackTileController backTileCtrler = backTileList[i].GetComponent<BackTileController>();
            if (indexX == backTileCtrler.GetIndexX() && indexY == backTileCtrler.GetIndexY()) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps a board side to the tile's own edge after rotation: edge 1 with direct 3 gives
    /// (1+4-3)%4 = 2. Sides follow the switches below: 0 is -x, 1 is -y, 2 is +x, 3 is +y.
    /// </summary>
    public int ModifyEdgeByDirect(int edge, int direct)
    {
        return (edge + 4 - direct) % 4;
    }

    /// <summary>
    /// Asks tileInfoMgr which edges of the drawn tile can face the given side of neighbour tc,
    /// after undoing tc's rotation.
    /// </summary>
    void GetNeighbourTileEdgeList(TileController tc, int edgeOrder, ref List<int> tileEdgeList)
    {
        int edge = ModifyEdgeByDirect(edgeOrder, tc.GetDirect());
        GameData.Instance().tileInfoMgr.GetTileEdgeList(tc.GetTileID(), edge, curTileID, ref tileEdgeList);
    }

    /// <summary>
    /// Finds the edges of the drawn tile that fit the empty cell next to tc on side edgeOrder, by
    /// checking all four neighbours of that cell. Each existing neighbour gives its list of fitting
    /// edges, read from the side that faces the cell (the -x neighbour faces with its side 2, and
    /// so on). tcOrder records which of the four neighbours tc is. If every list comes back empty,
    /// through no tile or no match, the result stays empty.
    /// </summary>
    void GenFinalTileEdgeList(TileController tc, int edgeOrder, ref List<int> tileEdgeList)
    {
        tileEdgeList.Clear();

        List<bool> tileExistList = new List<bool>();
        List<int> allEdgeList1 = new List<int>();
        List<int> allEdgeList2 = new List<int>();
        List<int> allEdgeList3 = new List<int>();
        List<int> allEdgeList4 = new List<int>();

        int posX = tc.GetIndexX();
        int posY = tc.GetIndexY();

        switch (edgeOrder) {
        case 0:
            posX--;
            break;
        case 1:
            posY--;
            break;
        case 2:
            posX++;
            break;
        case 3:
            posY++;
            break;
        }

        // tc is always a neighbour of the target cell, so tcOrder always gets set during the loop.
        int tcOrder = 0;
        int noTileCount = 0;

        for (int i = 0; i < 4; i++) {
            int newPosX = posX;
            int newPosY = posY;
            int tileEdgeOrder = 0;
            List<int> list = allEdgeList1;
            switch (i) {
            case 0:
                newPosX--;
                tileEdgeOrder = 2;
                list = allEdgeList1;
                break;
            case 1:
                newPosY--;
                tileEdgeOrder = 3;
                list = allEdgeList2;
                break;
            case 2:
                newPosX++;
                tileEdgeOrder = 0;
                list = allEdgeList3;
                break;
            case 3:
                newPosY++;
                tileEdgeOrder = 1;
                list = allEdgeList4;
                break;
            }

            TileController newTile = GetTile(newPosX, newPosY);
            if (newTile != null) {
                GetNeighbourTileEdgeList(newTile, tileEdgeOrder, ref list);
                if (newTile == tc) {
                    tcOrder = i;
                }
                tileExistList.Add(true);
            }
            else {
                tileExistList.Add(false);
            }

            if (list.Count == 0) {
                noTileCount++;
            }
        }

        //四个方向都无瓷块
        if (noTileCount == 4) {
            return;
        }

        List<List<int>> allList = new List<List<int>>();
        allList.Add(allEdgeList1);
        allList.Add(allEdgeList2);
        allList.Add(allEdgeList3);
        allList.Add(allEdgeList4);
        // Combines the per-neighbour lists into rotations that satisfy every existing neighbour at
        // once.
        AddEdge(allList, tileExistList, 0, tcOrder, ref tileEdgeList);
    }

    /// <summary>
    /// Starts at the first existing neighbour, skipping missing ones by recursion. For each
    /// candidate edge e there, FindEdge must confirm the rest of the neighbours in order. The value
    /// added is re-expressed relative to tc: with index 0, e=2 and tcOrder=2 it is (2-0+2+4)%4 = 0.
    /// If that first existing neighbour has no candidates, nothing is added.
    /// </summary>
    void AddEdge(List<List<int>> allList, List<bool> tileExistList, int index, int tcOrder, ref List<int> edgeList)
    {
        if (index >= allList.Count) {
            return;
        }

        if (tileExistList[index]) {
            List<int> tileEdgeList = allList[index];
            if (tileEdgeList.Count > 0) {
                // Reaching index 3 as the first existing neighbour means tc is that neighbour, so
                // tcOrder is 3 and the shift (e-3+3)%4 would leave e unchanged.
                if (index == 3) {
                    //最后一个
                    for (int i = 0; i < tileEdgeList.Count; i++) {
                        edgeList.Add(tileEdgeList[i]);
                    }
                }
                else {
                    for (int i = 0; i < tileEdgeList.Count; i++) {
                        if (FindEdge(allList, tileExistList, index + 1, tileEdgeList[i] + 1)) {
                            edgeList.Add((tileEdgeList[i] - index + tcOrder + 4) % 4);
                        }
                    }
                }
            }
            else {
                return;
            }
        }
        else {
            if (index != 3) {
                AddEdge(allList, tileExistList, index + 1, tcOrder, ref edgeList);
            }
        }
    }

    /// <summary>
    /// Checks that the candidate continues around the cell: neighbour index must list nValue, the
    /// next must list nValue+1, and so on, wrapping mod 4. A missing neighbour accepts anything but
    /// still advances the offset. A present neighbour with an empty list rejects the candidate.
    /// </summary>
    bool FindEdge(List<List<int>> allList, List<bool> tileExistList, int index, int nValue)
    {
        nValue = nValue % 4;
        if (tileExistList[index]) {
            List<int> tileEdgeList = allList[index];
            if (tileEdgeList.Count > 0) {
                if (tileEdgeList.Contains(nValue)) {
                    //找到
                    if (index == 3) {
                        return true;
                    }
                    return FindEdge(allList, tileExistList, index + 1, nValue + 1);
                }
                else {
                    return false;
                }
            }
            else {
                //不匹配
                return false;
            }
        }
        else {
            if (index == 3) {
                return true;
            }
            return FindEdge(allList, tileExistList, index + 1, nValue + 1);
        }
    }

    /// <summary>
    /// Places a marker on side edgeOrder only when at least one edge fits, and passes it tc's edge
    /// in tc's own frame. The map range is recomputed even when no marker is added.
    /// </summary>
    void GenNextBackTile(TileController tc, int edgeOrder)
    {
        List<int> tileEdgeList = new List<int>();
        GenFinalTileEdgeList(tc, edgeOrder, ref tileEdgeList);

        //返回为0，代表这个方向不会更新背景块
        if (tileEdgeList.Count > 0) {
            int posX = tc.GetIndexX();
            int posY = tc.GetIndexY();
            int tileEdge = ModifyEdgeByDirect(edgeOrder, tc.GetDirect());

            switch (edgeOrder) {
            case 0:
                AddBackTile(posX - 1, posY, tc, tileEdge, tileEdgeList);
                break;
            case 1:
                AddBackTile(posX, posY - 1, tc, tileEdge, tileEdgeList);
                break;
            case 2:
                AddBackTile(posX + 1, posY, tc, tileEdge, tileEdgeList);
                break;
            case 3:
                AddBackTile(posX, posY + 1, tc, tileEdge, tileEdgeList);
                break;
            }
        }

        CalcMapRange();
    }

    /// <summary>
    /// For every frontier tile, each side whose cell holds neither a marker nor a tile is tested
    /// for a marker. Nothing is generated after game over, so GameStart's retry loop stops growing
    /// the board.
    /// </summary>
    private void GoNextStepBackTile()
    {
        if (GameData.Instance().bGameOver) {
            return;
        }

        for (int j = 0; j < checkTileList.Count; j++) {
            TileController tc = checkTileList[j];
            for (int i = 0; i < 4; i++) {
                int posX = tc.GetIndexX();
                int posY = tc.GetIndexY();

                switch (i) {
                case 0:
                    posX--;
                    break;
                case 1:
                    posY--;
                    break;
                case 2:
                    posX++;
                    break;
                case 3:
                    posY++;
                    break;
                }

                if (!IsExistBackTile(posX, posY)) {
                    if (!IsExistTile(posX, posY)) {
                        GenNextBackTile(tc, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called after tc is placed. Each neighbour of tc is checked, and the neighbour leaves the
    /// frontier list once all four of its surrounding cells are filled, with tc's own cell counted
    /// as filled. tc itself is not checked here and stays until a later placement surrounds it.
    /// </summary>
    void RemoveTileInCheckTileList(TileController tc)
    {
        for (int i = 0; i < 4; i++) {
            int posX = tc.GetIndexX();
            int posY = tc.GetIndexY();

            switch (i) {
            case 0:
                posX--;
                break;
            case 1:
                posY--;
                break;
            case 2:
                posX++;
                break;
            case 3:
                posY++;
                break;
            }

            TileController newTile = GetTile(posX, posY);
            if (newTile != null) {
                int convexCount = 0;
                for (int j = 0; j < 4; j++) {
                    int newPosX = posX;
                    int newPosY = posY;
                    switch (j) {
                    case 0:
                        newPosX--;
                        break;
                    case 1:
                        newPosY--;
                        break;
                    case 2:
                        newPosX++;
                        break;
                    case 3:
                        newPosY++;
                        break;
                    }
                    if (tc.GetIndexX() == newPosX && tc.GetIndexY() == newPosY) {
                        convexCount++;
                    }
                    else {
                        TileController ntc = GetTile(newPosX, newPosY);
                        if (ntc != null) {
                            convexCount++;
                        }
                    }
                }
                if (convexCount == 4) {
                    for (int j = checkTileList.Count - 1; j >= 0; j--) {
                        if (checkTileList[j].GetIndexX() == newTile.GetIndexX()
                            && checkTileList[j].GetIndexY() == newTile.GetIndexY())
                            checkTileList.RemoveAt(j);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Markers only live for one placement, so they are destroyed each round and the range shrinks
    /// back to the placed tiles.
    /// </summary>
    void DestroyBackTile()
    {
        foreach (GameObject gameObj in backTileList) {
            Destroy(gameObj);
        }
        backTileList.Clear();

        CalcMapRange();
    }

    /// <summary>
    /// Markers are hidden while flags are being chosen and shown again on RevertToPlaceNewTile.
    /// </summary>
    void SetBackTileVisible(bool visible)
    {
        foreach (GameObject gameObj in backTileList) {
            gameObj.SetActive(visible);
        }
    }

    /// <summary>
    /// A flag spot is taken when any flag on the board, of any player, matches both this tile and
    /// this position.
    /// </summary>
    public bool IsTileFlagOccupied(TileController tc, FlagPosInfo flagPos)
    {
        for (int i = 0; i < flagDataList.Count; i++) {
            //this and others
            if (flagDataList[i].tileFlagData.tc == tc && flagDataList[i].tileFlagData.flagPosInfo == flagPos) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Undoes FinishNewTile: the tile goes back to place mode, its flag borders and flag are
    /// removed, and the markers and buttons come back.
    /// </summary>
    public void RevertToPlaceNewTile()
    {
        TileController tc = newTile.GetComponent<TileController>();
        tc.RevertToPlaceMode();
        tc.DestroyFlagBorder();
        tc.DestroyFlag();
        SetBackTileVisible(true);

        GameObject gameBottom = GameObject.Find("Canvas/GameBottom");
        GameBottomDlg gameBottomDlg = gameBottom.GetComponent<GameBottomDlg>();
        gameBottomDlg.SetBtnsVisible(true, 0);
    }

    /// <summary>
    /// Remaining flags are GameData.maxFlagCount minus the flags of that colour on the board, never
    /// below 0.
    /// </summary>
    public int GetRemainFlagCount(FlagColor fc)
    {
        int num = 0;
        for (int i = 0; i < flagDataList.Count; i++) {
            if (flagDataList[i].flagColor == fc) {
                num++;
            }
        }
        int result = GameData.maxFlagCount - num;
        if (result < 0) {
            result = 0;
        }
        return result;
    }

    /// <summary>
    /// Commits the round. The order matters: flags must be in flagDataList before the count
    /// refresh, and completed cities must be updated before scoring. Cleanup comes last and clears
    /// newTile, so a second call does nothing. The last round is when every deck entry has been
    /// drawn.
    /// </summary>
    public void CalcLastRoundData(bool bFinalRound = false)
    {
        if (newTile == null) {
            return;
        }

        if (nCurTileIndex == tileIndexList.Length) {
            bFinalRound = true;
        }

        HideHintBG(bFinalRound);

        TileController tc = newTile.GetComponent<TileController>();
        tc.UpdateFlagDataList(flagDataList);
        RefreshFlagCount();
        tc.UpdateCompleteCityList(cityCompleteTileList);
        tc.UpdateFlagDataScore(flagDataList, bFinalRound);

        //不需要再放置，砍掉没用的元素
        tc.DestroyCircle();
        tc.DestroyFlagBorder();
        DestroyBackTile();
        RemoveTileInCheckTileList(tc);
        newTile = null;
    }

    /// <summary>
    /// Only in the final round: it blocks network clicks and clears the hint text.
    /// </summary>
    void HideHintBG(bool bFinalRound)
    {
        if (bFinalRound == true) {
            GameData.Instance().netControllClickable = false;
            GameObject gameBottom = GameObject.Find("Canvas/GameBottom");
            if (gameBottom != null) {
                GameBottomDlg gameBottomDlg = gameBottom.GetComponent<GameBottomDlg>();
                gameBottomDlg.UpdateHintBG(false, string.Empty);
            }
        }
    }

    /// <summary>
    /// AI mode always fills top slot 0 with the current player's count and slot 1 with the Purple
    /// count. Other modes fill one slot per player in playerList order.
    /// </summary>
    public void RefreshFlagCount()
    {
        GameObject gameBottom = GameObject.Find("Canvas/GameBottom");
        GameBottomDlg gameBottomDlg = gameBottom.GetComponent<GameBottomDlg>();
        int count = 0;
        if (GameData.Instance().curPlayer != null) {
            count = GetRemainFlagCount(GameData.Instance().curPlayer.flagColor);
        }
        gameBottomDlg.UpdateFlagCount(count);

        GameObject topDlgObj = GameObject.Find("Canvas/GameTop");
        GameTopDlg gameTopDlg = topDlgObj.GetComponent<GameTopDlg>();
        if (GameData.Instance().runMode == RunMode.AI) {
            gameTopDlg.UpdateFlagCount(0, count);
            gameTopDlg.UpdateFlagCount(1, GetRemainFlagCount(FlagColor.Purple));
        }
        else {
            List<Player> playerList = GameData.Instance().playerList;
            for (int i = 0; i < playerList.Count; i++) {
                int remainder = GetRemainFlagCount(playerList[i].flagColor);
                gameTopDlg.UpdateFlagCount(i, remainder);
            }
        }
    }

    /// <summary>
    /// Draws the next deck entry. With a deck of length 3, the fourth call finds nCurTileIndex 3
    /// and sets curTileID to -1 without advancing.
    /// </summary>
    public void moveToNextTileIndex()
    {
        if (nCurTileIndex >= tileIndexList.Length) {
            curTileID = -1;
            return;
        }
        curTileID = tileIndexList[nCurTileIndex];
        nCurTileIndex++;
    }

    /// <summary>
    /// Draws a tile and builds its markers, and ends the game when the deck is empty. In AI mode it
    /// also schedules the AI's turn and the end screen after any pending flag animation.
    /// </summary>
    public void GameStart()
    {
        moveToNextTileIndex();

        if (curTileID > -1) {
            ShowNextTileImg();
            GoNextStepBackTile();
            // The retry only runs while undrawn tiles remain; the last tile gets no substitute.
            if (nCurTileIndex < tileIndexList.Length) {
                //防止没有可放置位置。这块代码导致无法稳定测试AI和网络对战。位置在tileIndexList里是稳定的。
                int checkIndex = nCurTileIndex;
                int lastTileIndex = nCurTileIndex - 1;
                // While no marker exists, the next undrawn tile is swapped into the just-drawn
                // slot and tried. For example, with deck[4]=A unfit, deck[5]=B and deck[6]=C:
                // first B moves to slot 4 and A to slot 5. If B also fails, C moves to slot 4 and
                // B to slot 6. The game ends once every remaining tile has been tried.
                while (backTileList.Count == 0) {
                    //防止错位计算出负数，导致崩溃
                    curTileID = tileIndexList[checkIndex];
                    tileIndexList[checkIndex] = tileIndexList[lastTileIndex];
                    tileIndexList[lastTileIndex] = curTileID;
                    ShowNextTileImg();
                    GoNextStepBackTile();
                    checkIndex++;
                    if ((tileIndexList.Length == checkIndex) && (backTileList.Count == 0)) {
                        GameData.Instance().bGameOver = true;
                        break;
                    }
                }
            }

            if (GameData.Instance().runMode == RunMode.AI) {
                // Counts how often each tile ID has been used in AI games.
                GameData.Instance().usedTileIDArray[curTileID]++;
                // The AI moves when the draw count is even; clicking stays off until AI_Go
                // finishes. The delay waits for any scoring animation to end.
                if ((nCurTileIndex % 2) == 0) {
                    GameData.Instance().netControllClickable = false;
                    float delayTime = 0.5f;
                    if (m_nAnimFlagFly > 0) {
                        delayTime += m_nAnimFlagFly / 10.0f;
                        m_nAnimFlagFly = 0;
                    }
                    Debug.Log("AI_Go " + delayTime);
                    Invoke("AI_Go", delayTime);
                }
                else {
                    // On the human's turn the pending animation length is only cleared.
                    if (m_nAnimFlagFly > 0) {
                        m_nAnimFlagFly = 0;
                    }
                }
            }
        }
        else {
            GameData.Instance().bGameOver = true;
        }

        // The AI game-over screen waits for the same animation delay as an AI move.
        if ((GameData.Instance().bGameOver == true) && (GameData.Instance().runMode == RunMode.AI)) {
            float delayTime = 0.5f;
            if (m_nAnimFlagFly > 0) {
                delayTime += m_nAnimFlagFly / 10.0f;
                m_nAnimFlagFly = 0;
            }
            Debug.Log("AI_GameOver " + delayTime);
            Invoke("AI_GameOver", delayTime);
        }
    }

    /// <summary>
    /// Called by name through Invoke, so the method name and the strings in GameStart must match.
    /// Clicking is turned back on once the AI has placed.
    /// </summary>
    void AI_Go()
    {
        AI.Instance().PutDownTileAndFlag();
        GameData.Instance().netControllClickable = true;
    }

    /// <summary>
    /// Builds the final score list; only the first player gets the local user's avatar URL.
    /// maxScore starts at 0, so every player who scores exactly the maximum is listed as a winner,
    /// and when all score 0 all of them win. The GameEnd dialog is shown only if it exists under
    /// Canvas.
    /// </summary>
    public void AI_GameOver()
    {
        List<string> listname = new List<string>();
        List<string> listurl = new List<string>();
        List<int> listscore = new List<int>();
        List<string> listwinner = new List<string>();

        int playerCount = GameData.Instance().playerList.Count;
        int maxScore = 0;
        //计算赢家
        MsgGameEnd msgVo = new MsgGameEnd();
        for (int i = 0; i < playerCount; i++) {
            string userName = GameData.Instance().playerList[i].name;
            int score = GameData.Instance().playerList[i].score;
            MsgGameEnd.ScoreData data = new MsgGameEnd.ScoreData();
            data.userid = userName;
            if (i == 0) {
                //当前玩家
                data.url = NetManager.Instance().userData.avatarurl;
            }
            else {
                data.url = string.Empty;
            }
            data.score = score;
            msgVo.data.Add(data);
            if (score > maxScore) {
                maxScore = score;
            }
        }

        msgVo.SortList();

        for (int i = 0; i < msgVo.data.Count; i++) {
            string userName = msgVo.data[i].userid;
            int score = msgVo.data[i].score;
            if (score == maxScore) {
                listwinner.Add(userName);
            }

            listname.Add(userName);
            listurl.Add(msgVo.data[i].url);
            listscore.Add(score);
        }

        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null) {
            Transform child = canvas.transform.Find("GameEnd");
            if (child != null) {
                child.gameObject.SetActive(true);
                GameEndDlg dlg = child.GetComponent<GameEndDlg>();
                dlg.RefreshScore(listwinner, listname, listurl, listscore);
                dlg.MoveInsideAnim();
            }
        }
    }

    /// <summary>
    /// Locks the tile in place and hides the markers so flag placement can follow; it does nothing
    /// when no tile is placed.
    /// </summary>
    public void FinishNewTile()
    {
        if (newTile) {
            TileController ctrler = newTile.GetComponent<TileController>();
            ctrler.ConfirmTile();

            SetBackTileVisible(false);
        }
    }

    /// <summary>
    /// Returns false when the current player has no flags left or no flag spot is offered. With no
    /// current player, the flag count is not checked.
    /// </summary>
    public bool GoNextStepFlag()
    {
        if (GameData.Instance().curPlayer != null) {
            if (GetRemainFlagCount(GameData.Instance().curPlayer.flagColor) <= 0) {
                return false;
            }
        }

        TileController tc = newTile.GetComponent<TileController>();
        if (tc.AddAllFlagBorders()) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the extremes of all marker and tile positions. With tiles at x -1.36 and 2.72, min.x
    /// is -1.36 and max.x is 2.72.
    /// </summary>
    private void CalcMapRange()
    {
        mapRangeMin.Set(0, 0);
        mapRangeMax.Set(0, 0);
        for (int i = 0; i < backTileList.Count; i++) {
            if (backTileList[i].transform.position.x > mapRangeMax.x) {
                mapRangeMax.x = backTileList[i].transform.position.x;
            }
            if (backTileList[i].transform.position.y > mapRangeMax.y) {
                mapRangeMax.y = backTileList[i].transform.position.y;
            }
            if (backTileList[i].transform.position.x < mapRangeMin.x) {
                mapRangeMin.x = backTileList[i].transform.position.x;
            }
            if (backTileList[i].transform.position.y < mapRangeMin.y) {
                mapRangeMin.y = backTileList[i].transform.position.y;
            }
        }
        for (int i = 0; i < allTileList.Count; i++) {
            if (allTileList[i].transform.position.x > mapRangeMax.x) {
                mapRangeMax.x = allTileList[i].transform.position.x;
            }
            if (allTileList[i].transform.position.y > mapRangeMax.y) {
                mapRangeMax.y = allTileList[i].transform.position.y;
            }
            if (allTileList[i].transform.position.x < mapRangeMin.x) {
                mapRangeMin.x = allTileList[i].transform.position.x;
            }
            if (allTileList[i].transform.position.y < mapRangeMin.y) {
                mapRangeMin.y = allTileList[i].transform.position.y;
            }
        }
    }

    /// <summary>
    /// Centres the camera on the tile placed this round.
    /// </summary>
    public void MoveCamera()
    {
        GameObject mainCamera = GameObject.Find("Main Camera");
        CameraController ctrl = mainCamera.GetComponent<CameraController>();
        TileController tc = newTile.GetComponent<TileController>();
        ctrl.MoveToTile(tc);
    }

    public void ZoomInCamera()
    {
        GameObject mainCamera = GameObject.Find("Main Camera");
        CameraController ctrl = mainCamera.GetComponent<CameraController>();
        TileController tc = newTile.GetComponent<TileController>();
        ctrl.ZoomInTile(tc);
    }

    /// <summary>
    /// Zooming out needs no tile, so it does not read newTile.
    /// </summary>
    public void ZoomOutCamera()
    {
        GameObject mainCamera = GameObject.Find("Main Camera");
        CameraController ctrl = mainCamera.GetComponent<CameraController>();
        ctrl.ZoomOutTile();
    }

    //备忘 AI模式
    public void RefreshUIPlayerScore(FlagColor color, int addValue)
    {
        // Adds the points to the first player with that flag colour and updates that player's
        // top-bar slot; an unknown colour changes nothing.
        int playerCount = GameData.Instance().playerList.Count;
        for (int i = 0; i < playerCount; i++) {
            if (GameData.Instance().playerList[i].flagColor == color) {
                GameData.Instance().playerList[i].score += addValue;
                GameObject topDlgObj = GameObject.Find("Canvas/GameTop");
                GameTopDlg gameTopDlg = topDlgObj.GetComponent<GameTopDlg>();
                gameTopDlg.UpdateScore(i, GameData.Instance().playerList[i].score);
                break;
            }
        }
    }

    /// <summary>
    /// First step of each animation loop: it moves the camera to the flag's tile and shows the
    /// points gained. Each step returns early once the index passes the end of the list.
    /// </summary>
    void FocusOnTile()
    {
        if (m_needDelFlagDataIndex >= needDelFlagDataList.Count) {
            return;
        }

        FlagData flagData = needDelFlagDataList[m_needDelFlagDataIndex];
        GameObject mainCamera = GameObject.Find("Main Camera");
        CameraController ctrl = mainCamera.GetComponent<CameraController>();
        ctrl.MoveToTile(flagData.tileFlagData.tc);

        //显示加分情况
        GameObject dlgObj = GameObject.Find("Canvas/GainScore");
        GainScoreDlg dlg = dlgObj.GetComponent<GainScoreDlg>();
        dlg.ShowScore(flagData.flagColor, flagData.tileFlagData.flagPosInfo.type, flagData.tileList.Count, flagData.score);
    }

    /// <summary>
    /// Grows the pool only by the shortfall: a pool of 3 and a feature of 5 tiles creates 2. Then
    /// it puts one border, tinted by flag colour, over each tile of the feature.
    /// </summary>
    void ShowAllCompleteTileBorder()
    {
        if (m_needDelFlagDataIndex >= needDelFlagDataList.Count) {
            return;
        }

        FlagData flagData = needDelFlagDataList[m_needDelFlagDataIndex];
        GameObject tileBackground = GameObject.Find("TileRoot/Background");

        int createCount = flagData.tileList.Count - completeBorderList.Count;
        for (int i = 0; i < createCount; i++) {
            GameObject tileborder = GameObject.Instantiate(completeTileBorder_Prefab);
            tileborder.transform.SetParent(tileBackground.transform);
            completeBorderList.Add(tileborder);
        }

        int fci = (int)flagData.flagColor;
        for (int i = 0; i < flagData.tileList.Count; i++) {
            completeBorderList[i].SetActive(true);
            completeBorderList[i].transform.position = flagData.tileList[i].transform.position;
            completeBorderList[i].GetComponent<SpriteRenderer>().sprite = sprCompleteBorders[fci];
        }
    }

    void HideAllCompleteTileBorder()
    {
        for (int i = 0; i < completeBorderList.Count; i++) {
            completeBorderList[i].SetActive(false);
        }
    }

    /// <summary>
    /// Scales the flag to 3x and back over 0.4 s, then raises it 10 units over 0.4 s, which fills
    /// the 0.8 s gap before AnimDestroyFlag.
    /// </summary>
    void GoFlagFly()
    {
        if (m_needDelFlagDataIndex >= needDelFlagDataList.Count) {
            return;
        }

        FlagData flagData = needDelFlagDataList[m_needDelFlagDataIndex];
        GameObject go = flagData.tileFlagData.tc.GetFlag();

        Sequence sequence = DOTween.Sequence();
        sequence.OnStart(delegate () {
            AudioManager.Instance.PlayEfxSound(AudioType.settle_account);
        });
        sequence.Append(go.transform.DOScale(3.0f, 0.2f));
        sequence.Append(go.transform.DOScale(1.0f, 0.2f));
        sequence.Append(go.transform.DOMoveY(10.0f + go.transform.position.y, 0.4f));
    }

    /// <summary>
    /// Last step of each loop: it removes the flag and its borders and adds the score. Flag counts
    /// refresh only after the final flag, then the index moves on for the next loop.
    /// </summary>
    void AnimDestroyFlag()
    {
        if (m_needDelFlagDataIndex >= needDelFlagDataList.Count) {
            return;
        }

        FlagData flagData = needDelFlagDataList[m_needDelFlagDataIndex];

        flagData.tileFlagData.tc.DestroyFlag();
        HideAllCompleteTileBorder();

        //实时显示玩家分数
        RefreshUIPlayerScore(flagData.flagColor, flagData.score);
        if (m_needDelFlagDataIndex == needDelFlagDataList.Count - 1) {
            //最后一次飞旗子时刷新玩家的剩余旗子
            RefreshFlagCount();
        }
        m_needDelFlagDataIndex++;
    }

    /// <summary>
    /// Runs one loop per flag: focus, wait 0.2 s, borders, wait baseDelay, fly, wait 0.8 s,
    /// destroy. A loop lasts 0.2+0.6+0.8 = 1.6 s, or 1.8 s in the final round, which is where the
    /// 16 and 18 tenths per flag come from.
    /// </summary>
    public void AnimFlagFly(bool bFinalRound)
    {
        m_needDelFlagDataIndex = 0;
        if (m_needDelFlagDataIndex >= needDelFlagDataList.Count) {
            return;
        }

        float baseDelay = 0.6f;
        if (bFinalRound) {
            baseDelay = 0.8f;
            m_nAnimFlagFly = 18 * needDelFlagDataList.Count;
        }
        else {
            m_nAnimFlagFly = 16 * needDelFlagDataList.Count;
        }

        Sequence sequence = DOTween.Sequence();
        sequence.AppendCallback(FocusOnTile);
        sequence.AppendInterval(0.2f);
        sequence.AppendCallback(ShowAllCompleteTileBorder);
        sequence.AppendInterval(baseDelay);
        sequence.AppendCallback(GoFlagFly);
        sequence.AppendInterval(0.8f);
        sequence.AppendCallback(AnimDestroyFlag);
        sequence.SetLoops(needDelFlagDataList.Count);
    }

    /// <summary>
    /// In Net and Watch modes the rounds are driven by data that GameData replays.
    /// </summary>
    public void Net_GameDispatchTile()
    {
        GameData.Instance().PlayRecordData();
    }

    /// <summary>
    /// The network supplies the tile ID. nCurTileIndex is advanced separately through
    /// Net_PlusCurTileIndex, which CalcLastRoundData's final-round check depends on.
    /// </summary>
    public void Net_GameBeginRound(int nCurTileID)
    {
        curTileID = nCurTileID;
        ShowNextTileImg();
        GoNextStepBackTile();
    }

    public void Net_SetCurTileID(int tileID)
    {
        curTileID = tileID;
    }

    public void Net_PlusCurTileIndex()
    {
        nCurTileIndex++;
    }

    static TweenCallback ac;

    /// <summary>
    /// Hands control back to the network message handler once the round animation is done.
    /// </summary>
    public void GameRoundCardAfterAnim()
    {
        NetManager.Instance().netRecvMsg.GoGameRoundCard();
    }

    /// <summary>
    /// Only Net mode reports the game end to the server; other modes return without sending.
    /// </summary>
    public void GameEndAfterAnim()
    {
        if (GameData.Instance().runMode == RunMode.Net) {
            NetManager.Instance().netSendMsg.Send_GameEnd();
        }
    }

    public void prepareReplayTileIDList()
    {
    }
}
