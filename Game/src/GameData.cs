/*
 * Holds process-wide game state in a lazily created GameData singleton: players and the local
 * player, the tile info manager, per-ID counts of used tiles, the run mode and the click gate that
 * input handlers check. It builds player lists for AI or room games, deals a shuffled tile
 * sequence and tests the pointer against colliders or UI. It also replays a stored game record
 * through TilesMgr before resuming or ending a reconnected game.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;


public class Player
{
	public int score = 0;
    public string name = string.Empty;
    public FlagColor flagColor = FlagColor.Red;
}


public class GameData
{
	private static GameData instance = null;
	public static GameData Instance()
	{
		if(instance == null)
		{
			// Init runs right after construction, so its fields exist before any caller sees the
			// instance.
			instance = new GameData();
			instance.Init();
		}
		
		return instance;
	}
	
	private void Init()
	{
		tileInfoMgr = new TileInfoMgr();
		
		playerList = new List<Player>();
		
		usedTileIDArray = new int[24];
		
		replayNextStepTileID = new List<int>();
		
		ResetData();
	}

	public bool bGameOver;
	public void ResetData()
	{
		bGameOver = false;
		
		// After zeroing, entry 3 is set to 1, so that tile ID starts counted as used once.
		for(int i=0; i<usedTileIDArray.Length; ++i)
		{
			usedTileIDArray[i] = 0;
		}
		//已使用部分
		usedTileIDArray[3] = 1;

	}
	
	public TileInfoMgr tileInfoMgr;	
	
	public const int maxFlagCount = 7;
	public Player curPlayer;
	public List<Player> playerList;
	public const string strAIName = "AI";
	
	public bool bReplay;
	public List<int> replayNextStepTileID;
	public RunMode runMode = RunMode.Net;
	
	/// <summary>
	/// Colours follow list order, so the first name gets FlagColor value 0. curPlayer stays null
	/// when no name matches, and with duplicate names it is the last match.
	/// </summary>
	public void InitPlayers(string curPlayerName, List<string> nameList)
	{
		playerList.Clear();
		curPlayer = null;
		
		for (int i = 0; i < nameList.Count; i++)
		{
			Player p = new Player();
			p.name = nameList[i];
			p.flagColor = (FlagColor)i;
			
			playerList.Add(p);
			
			if(p.name == curPlayerName)
			{
				curPlayer = p;
			}
		}
	}
	
	//初始化玩家
	public void InitPlayersFromAI()
	{
		List<string> tempList = new List<string>();
		tempList.Add(NetManager.Instance().userData.nickname);
		tempList.Add(strAIName);

		GameData.Instance().InitPlayers(NetManager.Instance().userData.nickname, tempList);
	}
	
	public void InitPlayersFromNet()
	{
		List<RoomMemberData> tempMemList = NetManager.Instance().userData.roomMemberDataList;
		List<string> tempList = new List<string>();
		for(int i=0; i<tempMemList.Count; ++i)
		{
			tempList.Add(tempMemList[i].userid);
		}
		
		// Here player names are user IDs, which PlayRecordData matches record user IDs against.
		GameData.Instance().InitPlayers(NetManager.Instance().userData.userid, tempList);
	}
	
	public bool IsHostPlayer()
	{
		if(curPlayer == null || playerList.Count == 0)
		{
			return false;
		}
		// The host is whichever player came first in the list passed to InitPlayers.
		return curPlayer == playerList[0];
	}
	
	public bool netControllClickable = true;
	
	public void SetClickable(bool able)
	{
		netControllClickable = able;
		
		// In watch mode the stored flag keeps the passed value, but the local able is forced true,
		// so the hint background is hidden and the Watch panel is shown.
		if(runMode == RunMode.Watch)
		{
			//当旁观的时候,允许镜头放大缩小
			able = true;
			
			GameObject obj0 = GameObject.Find("Canvas");
			if(obj0 != null)
			{
				Transform trans = obj0.transform.Find("Watch");
				if(trans)
				{
					trans.gameObject.SetActive(true);
				}
			}
		}
		
		GameObject obj = GameObject.Find("Canvas");
		if(obj)
		{
			GameObject obj2 = GameObject.Find("Canvas/GameBottom");
			if(obj2 != null)
			{
				GameBottomDlg dlg = obj2.GetComponent<GameBottomDlg>();
				dlg.UpdateHintBG(!able, "");
			}
		}
	}
	
	public int[] usedTileIDArray;
	
	public void InitNewTilemap(out int[] tileIndexList)
	{
		int[] tileCountArray = tileInfoMgr.tileCountArray;
		
		// The first 24 counts of tileCountArray must sum to at most 71. A smaller sum leaves
		// trailing zeros, which are shuffled in as tile ID 0.
		tileIndexList = new int[71];
		//初始化list
		int num = 0;
		for(int i=0; i<24; ++i)
		{
			for(int j=0; j<tileCountArray[i]; ++j)
			{
				tileIndexList[num] = i;
				num = num + 1;
			}
		}

		//洗牌
        num = 0;
        int index = 0;
        for (int i = 0; i < tileIndexList.Length; i++)
        {
			// Random.Range with ints excludes the max, so every slot, the last one too, can be a
			// swap target.
			num = UnityEngine.Random.Range(0, tileIndexList.Length);
			index = tileIndexList[i];
			tileIndexList[i] = tileIndexList[num];
			tileIndexList[num] = index;
        }
	}
	
	public bool IsPointerOverGameObject()
	{	
		// Any 2D collider under the mouse's world point counts.
		Vector2 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Collider2D[] tempTB = Physics2D.OverlapPointAll(pos);
		return tempTB.Length > 0;
	}
	
	
	public bool IsPointerOverUI()
	{
		PointerEventData pointerData = new PointerEventData(EventSystem.current);
		pointerData.position = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
		
		List<RaycastResult> results = new List<RaycastResult>();
		// Only the GraphicRaycaster on the object named Canvas is tested, so that object must
		// exist.
		var temp = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
		temp.Raycast(pointerData, results);
		return results.Count > 0;
	}
	
	//-------------------------------------------------------------------
	public void PlayRecordData()
	{
		// Clicks stay disabled during the replay. Afterwards the receiver is told the last
		// replayed tile index, which is one less than TilesMgr's current index.
		SetClickable(false);

		GameObject obj0 = GameObject.Find("TileRoot");
		if(obj0 != null)
		{
			List<RecordData> tempList = NetManager.Instance().userData.recordDataList;
			
			//首先处理World
			TilesMgr tm = obj0.GetComponent<TilesMgr>();
			for(int i=0; i<tempList.Count; ++i)
			{
				RecordData curData = tempList[i];
				
				tm.Net_GameBeginRound(curData.tileID);
				
				//更新服务器本地tile数据
				{
					//更新服务器记录
					if(curData.tileID >= 0 && curData.tileID < 24)
					{
						// Only IDs 0 to 23 are counted; other IDs still start a round.
						usedTileIDArray[curData.tileID] ++;
					}
				}
				
				//WorldNext------------
				if(!tm.NewTile)
				{
					// A record is placed only when no tile is pending. A missing back tile stops
					// the whole replay, so later records are not played.
					BackTileController tempBVC = tm.GetBackTile(curData.indexX, curData.indexY);
					if(tempBVC == null)
					{
						Debug.LogWarning(">> PlayRecordData");
						break;
					}
					//找到旗子颜色
					FlagColor curColor = FlagColor.None;
					for(int j=0; j<GameData.Instance().playerList.Count; ++j)
					{
						if(GameData.Instance().playerList[j].name == curData.userid)
						{
							curColor = GameData.Instance().playerList[j].flagColor;
							break;
						}
					}
					
					tm.Net_SetCurTileID(curData.tileID);
					tm.AddTile(tempBVC.gameObject);
					
					TileController tc = tm.NewTile.GetComponent<TileController>();
					tc.SetIndex(curData.indexX, curData.indexY);
					
					tc.Net_RotateTile(curData.direct);
					tc.Net_PlaceFlag(curData.seq, curColor);
					// The border uses the player's index in the room member list, not the flag
					// colour.
					int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(curData.userid);
					tc.PlaceBorder(index);

					tm.Net_PlusCurTileIndex();
					tm.CalcLastRoundData(false);				
				}
				
			}
			
			//WorldEnd
			NetManager.Instance().netRecvMsg.SetNetRecvTileIndex(tm.GetCurTileIndex() - 1);
		}
		
		SetClickable(true);

		//如果游戏还没有结束，说明是掉线游戏
		//观看游戏或者继续消耗
		if(runMode == RunMode.Net || runMode == RunMode.Watch)
		{
			//继续游戏
			string userID = NetManager.Instance().userData.recoverCurUserid;
			int tileIndex = NetManager.Instance().userData.recoverCurTileIndex;
			int tileID = NetManager.Instance().userData.recoverCurTileID;
			// A recover tile index of -1 means there is nothing to resume. Otherwise, a tile ID of
			// -1 ends the game, which only Net mode sends, and any other ID restarts that user's
			// round as if it had just been received.
			if(tileIndex > -1)
			{
				if(tileID != -1)
				{
					NetManager.Instance().netRecvMsg.Recv_GameRoundCard(userID, tileIndex, tileID);
				}
				else
				{
					//游戏结束
					if(GameData.Instance().runMode == RunMode.Net){
						NetManager.Instance().netSendMsg.Send_GameEnd();
					}
				}
			}
		}
				
		//注释会导致观看重连时无画面
		NetManager.Instance().userData.ResetAllRecordData();
	}
}
