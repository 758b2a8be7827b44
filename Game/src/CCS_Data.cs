/*
 * Keeps the state of the current match in one lazily created instance: players, per-type tile use
 * counts, the replay queue, and a reconnect snapshot with its list of recorded moves. Instance
 * builds it once, creating the record folder under persistent data and zeroing the counts. Player
 * setup gives flag colours by list position, and the local user against the computer player in
 * solo mode. PlayRecordData feeds the recorded moves through CCS_TilesMgr to rebuild the board
 * after a reconnect, then resumes the pending turn or sends game end, and clears the record data.
 * Pointer helpers test for a 2D collider or a UI element under the mouse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CCS_Player
{
    public int userid;
    public int score;
    /// <summary>
    /// Red is only the default; InitPlayers overwrites it with the colour for the player's list
    /// position.
    /// </summary>
    public FlagColor flagColor = FlagColor.Red;
}

/// <summary>
/// 存储游戏的所有数据。记录当前所用的瓦片的列表等。
/// 设置断线重连的请求的目标数据等。
/// </summary>
public class CCS_Data
{
    /// <summary>
    /// Destroy sets this back to null, so the next Instance call builds a fresh object and runs
    /// Init again.
    /// </summary>
    private static CCS_Data instance = null;

    public RunMode runMode = RunMode.Online;

    public bool bGameOver;

    public CCS_TileInfoMgr tileInfoMgr;

    public const int maxFlagCount = 7;

    public CCS_Player curPlayer;

    public List<CCS_Player> playerList;

    //聪明的电脑玩家的信息
    public const int AIUserID = -666;
    public const string AIUserNickName = "聪明的电脑";

    public int[] usedTileIDArray;       //24种瓦片的集合和出现的次数
    //以上为当前局通用的数据


    public bool bReplay;
    public List<int> replayNextStepTileID;          //录像重播的时候，下一步的瓦片的队列


    /// <summary>
    /// ResetAllRecordData sets the tile index to -1, and PlayRecordData resumes a turn only when
    /// the index is above -1.
    /// </summary>
    public int recoverCurUserid;        //网络重连 当前正在执行回合的玩家的id
    public int recoverCurTileIndex;     //网络重连 当前正在执行回合的瓦片
    public int recoverCurTileID;        //网络重连 当前正在执行回合的瓦片id

    public List<CCS_RecordData> recordDataList;     //录像记录的数组

    public bool netControllClickable = true;        //未出牌的玩家，无法点击画面和操作按钮。

    private string fileSavePath;

    public static CCS_Data Instance()
    {
        if (instance == null)
        {
            instance = new CCS_Data();
            instance.Init();
        }
        return instance;
    }

    void Init()
    {
        tileInfoMgr = new CCS_TileInfoMgr();

        playerList = new List<CCS_Player>();

        usedTileIDArray = new int[24];

        replayNextStepTileID = new List<int>();

        recordDataList = new List<CCS_RecordData>();

        fileSavePath = Application.persistentDataPath + "//CCS_Record//";
        //保存游戏录像时使用
        if (!System.IO.Directory.Exists(fileSavePath))
        {
            // Folder made once at startup, so later record saves can rely on it existing.
            System.IO.Directory.CreateDirectory(fileSavePath);
        }
        ResetData();
    }

    public void Destroy()
    {
        instance = null;
    }

    //游戏数据重置，每局重开后执行
    public void ResetData()
    {
        bGameOver = false;

        // Zeroes all 24 counts, then counts type 3 once, so the counts already include the
        // starting tile before any draw.
        for (int i = 0; i < usedTileIDArray.Length; i++)
        {
            usedTileIDArray[i] = 0;
        }
        //起始瓦片必须放第一个
        usedTileIDArray[3]++;
    }

    public void ResetAllRecordData()
    {
        recoverCurUserid = 0;
        recoverCurTileIndex = -1;
        recoverCurTileID = 0; 

        recordDataList.Clear();
    }

    //玩家初始化。playerList中，第一个是房主
    public void InitPlayers(int curPlayerUserID, List<int> useidList)
    {
        playerList.Clear();
        curPlayer = null;
        // Flag colour is the enum value equal to the list position. If curPlayerUserID is absent,
        // curPlayer stays null; if it appears twice, the last match wins.
        for (int i = 0; i < useidList.Count; i++)
        {
            CCS_Player player = new CCS_Player();
            player.userid = useidList[i];
            player.flagColor = (FlagColor)i;

            playerList.Add(player);
            if (player.userid == curPlayerUserID)
            {
                curPlayer = player;
            }
        }
    }

    //单机模式，玩家初始化
    public void InitPlayersFromAI()
    {
        List<int> useidList = new List<int>();
        // The local user goes first, so IsHostPlayer reports the local player as host in solo
        // mode.
        useidList.Add(NetManager.Instance().userData.userid);
        useidList.Add(AIUserID);

        Instance().InitPlayers(NetManager.Instance().userData.userid, useidList);
    }

    //联网模式，玩家初始化
    public void InitPlayersFromNet()
    {
        List<RoomMemberData> roomMemberList = NetManager.Instance().userData.roomMemberDataList;
        List<int> useidList = new List<int>();
        // List order follows roomMemberDataList, so its first member becomes the host.
        for (int i = 0; i < roomMemberList.Count; i++)
        {
            useidList.Add(roomMemberList[i].userid);
        }
        Instance().InitPlayers(NetManager.Instance().userData.userid, useidList);
    }

    //本地玩家是否是房主
    public bool IsHostPlayer()
    {
        if (curPlayer == null ||
            playerList.Count == 0)
        {
            return false;
        }
        // Compares references, so only the exact object at slot 0 counts.
        return curPlayer == playerList[0];
    }

    //设置本地玩家的操作按钮和点击画面是否可用
    public void SetClickable(bool able)
    {
        // The stored flag keeps the caller's value. Watch mode only forces the hint off and shows
        // the "Watch" object.
        netControllClickable = able;
        if (runMode == RunMode.Watch)
        {
            able = true;
            GameObject canvas = GameObject.Find("Canvas");
            if (canvas != null)
            {
                Transform watch = canvas.transform.Find("Watch");
                if (watch)
                {
                    watch.gameObject.SetActive(true);
                }
            }
        }
        GameObject objCanvas = GameObject.Find("Canvas");
        if (objCanvas)
        {
            GameObject objGameBottom = GameObject.Find("Canvas/GameBottom");
            if (objGameBottom != null)
            {
                CCS_GameBottomDlg ccBottomDlg = objGameBottom.GetComponent<CCS_GameBottomDlg>();
                // The hint background shows while input is disabled, with empty text.
                ccBottomDlg.UpdateHintBG(!able, string.Empty);
            }
        }
    }

    public void InitNewTilemap(out int[] tileIndexList)
    {
        int[] tCountArray = tileInfoMgr.tileCountArray;
        // Each of the 24 types is written as many times as tileCountArray lists it, into a 71-slot
        // array. For example, if type 0 has count 2, slots 0 and 1 hold 0 before the shuffle. Each
        // slot is then swapped with a random slot.
        tileIndexList = new int[71];
        int index = 0;
        for (int i = 0; i < 24; i++)
        {
            for (int j = 0; j < tCountArray[i]; j++)
            {
                tileIndexList[index] = i;
                index++;
            }
        }


        index = 0;
        int value = 0;
        for (int i = 0; i < tileIndexList.Length; i++)
        {
            // The upper bound is exclusive, so every slot, the last one too, can be a swap target.
            index = Random.Range(0, tileIndexList.Length);
            value = tileIndexList[i];
            tileIndexList[i] = tileIndexList[index];
            tileIndexList[index] = value;
        }

    }


    //鼠标是否在游戏物体上
    public bool IsPointerOverGameObject()
    {

        // Converts the mouse to world space and reports a hit if any 2D collider covers that
        // point.
        Collider2D[] col = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition));
        return col.Length > 0;
    }

    //鼠标是否在UI上
    public bool IsPointerOverUI()
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        // Raycasts only against the GraphicRaycaster on the object named "Canvas".
        GraphicRaycaster uiGraphics = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();

        uiGraphics.Raycast(eventData, results);
        return results.Count > 0;
    }

    //播放每局的录像。联网断线重连的时候播放
    public void PlayRecordData()
    {
        // Input stays off while the recorded moves rebuild the board.
        SetClickable(false);
        NetRecvMsgCarcassonne recvMsgCarcassonne = null;
        if (NetManager.Instance().netRecvMsg.gameRecvMsg is NetRecvMsgCarcassonne)
        {
            recvMsgCarcassonne = (NetRecvMsgCarcassonne)(NetManager.Instance().netRecvMsg.gameRecvMsg);
        }

        GameObject obj = GameObject.Find("TileRoot");
        if (obj != null)
        {
            CCS_TilesMgr tilesMgr = obj.GetComponent<CCS_TilesMgr>();
            for (int i = 0; i < recordDataList.Count; i++)
            {
                CCS_RecordData record = recordDataList[i];

                // Every record opens a round with its tile id; the use count rises only for ids
                // 0–23.
                tilesMgr.Net_GameBeginRound(record.tileID);
                if (record.tileID >= 0 && record.tileID < 24)
                {
                    usedTileIDArray[record.tileID]++;
                }

                if (!tilesMgr.NewTile)
                {
                    CCS_BackTileController backTile = tilesMgr.GetBackTile(record.indexX, record.indexY);
                    if (backTile == null)
                    {
                        // The replay stops at the first record whose back tile cannot be found,
                        // leaving the later records unplayed.
                        break;
                    }
                    // None is used when the record's user is not in playerList.
                    FlagColor flagColor = FlagColor.None;
                    for (int m = 0; m < Instance().playerList.Count; m++)
                    {
                        if (Instance().playerList[m].userid == record.userid)
                        {
                            flagColor = Instance().playerList[m].flagColor;
                            break;
                        }
                    }
                    
                    // The order matters: set the tile id, place the tile on the back tile, then
                    // set its index, rotation, flag and border before moving the tile index on and
                    // scoring the round.
                    tilesMgr.Net_SetCurTileID(record.tileID);
                    tilesMgr.AddTile(backTile.gameObject);


                    CCS_TileController newtile = tilesMgr.NewTile.GetComponent<CCS_TileController>();
                    newtile.SetIndex(record.indexX, record.indexY);

                    newtile.Net_RotateTile(record.direct);
                    newtile.Net_PlaceFlag(record.seq, flagColor);
                    int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(record.userid);
                    newtile.PlaceBorder(index);

                    tilesMgr.Net_PlusCurTileIndex();

                    tilesMgr.CalcLastRoundData(false);
                }
            }

            // The last tile index handled, which is one below the current index, is passed to the
            // network layer.
            recvMsgCarcassonne.SetNetRecvTileIndex(tilesMgr.GetCurTileIndex() - 1);
        }

  
        SetClickable(true);
        if (runMode == RunMode.Online || runMode == RunMode.Watch)
        {
            int userID = recoverCurUserid;
            int tileIndex = recoverCurTileIndex;
            int tileID = recoverCurTileID;
            // With a pending turn, tile id -1 means no tile was left. Only Online mode then sends
            // game end; Watch mode sends nothing.
            if (tileIndex > -1)
            {
                if (tileID != -1)
                {
                    recvMsgCarcassonne.GoGameRoundCard(userID, tileIndex, tileID);
                }
                else
                {
                    if (Instance().runMode == RunMode.Online)
                    {
                        NetManager.Instance().netSendMsg.ccs.Send_GameEnd();
                    }
                }
            }
        }
        // Clears the snapshot so a later call does not replay the same moves again.
        ResetAllRecordData();
    }

}
