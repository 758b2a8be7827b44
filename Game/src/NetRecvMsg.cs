/*
 * Parses the game server's JSON, drops any message whose msgType is not gameCtrl, and dispatches
 * the rest on "action". A game start or recovery writes the room, members, records and current
 * round into NetManager's UserData, then loads the Game scene. A round card is stored in fields
 * and either applied at once or deferred through TilesMgr.Invoke until the flag-fly animations
 * end. A placement either confirms the user's own tile or replays another player's tile on the
 * board. Handlers reach the scene by object name and return quietly when TileRoot is missing.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Messages from the game server, JSON with msgType and an action: the game's state (start or
/// recovery), round cards, placements, the game's end and members going offline or coming back.
/// </summary>
public class NetRecvMsg
{
	//当前回合的牌的序号
	private int netRecvTileIndex = -1;

	//当前回合
	private string roundUserid;
	/// <summary>
	/// GoGameRoundCard reads the round from these fields rather than from arguments, so the same
	/// values can be applied after a delay.
	/// </summary>
	private int roundTileIndex;
	private int roundTileID;

	public int GetNetRecvTileIndex()
	{
		return netRecvTileIndex;
	}

	public void SetNetRecvTileIndex(int index)
	{
		netRecvTileIndex = index;
	}

	public void OnRecvMessage(string text)
	{
		JsonData msg = JsonMapper.ToObject(text);
		// Control messages of any other type are ignored.
		if ((int)msg["msgType"] != (int)MsgType.gameCtrl)
		{
			return;
		}
		string action = (string)msg["action"];
		Debug.Log("recv " + action);
		switch (action)
		{
			case "GameStart":
			case "RequestRecover":
				Recv_GameStart(msg);
				break;
			case "GameRoundCard":
				Recv_GameRoundCard((string)msg["userid"], (int)msg["tileIndex"], (int)msg["tileID"]);
				break;
			case "GameRoundPrepareEnd":
				// Placement and game-end messages are mapped from the whole text into typed
				// classes, not from the parsed tree.
				Recv_GameRoundPrepareEnd(JsonMapper.ToObject<RecordData>(text));
				break;
			case "GameEnd":
				Recv_GameEnd(JsonMapper.ToObject<MsgGameEnd>(text));
				break;
			// Going offline and coming back share one handler, which differs only in the flag it
			// sets.
			case "RefreshMemberOffLine":
				Recv_MemberOffLine((string)msg["userid"], true);
				break;
			case "RefreshMemberRejoin":
				Recv_MemberOffLine((string)msg["userid"], false);
				break;
		}
	}

	//游戏开始或断线恢复：房间、玩家、录像、当前回合，然后进入游戏
	void Recv_GameStart(JsonData msg)
	{
		UserData userData = NetManager.Instance().userData;
		RoomItemData item = JsonMapper.ToObject<RoomItemData>(msg["room"].ToJson());
		// Any entry with the same roomid is dropped first, so the list keeps one entry per room.
		userData.roomItemDataList.RemoveAll(r => r.roomid == item.roomid);
		userData.roomItemDataList.Add(item);
		userData.curInRoomID = item.roomid;
		userData.countdownInGame = (int)msg["countdown"];

		userData.roomMemberDataList = JsonMapper.ToObject<List<RoomMemberData>>(msg["members"].ToJson());
		userData.recordDataList = JsonMapper.ToObject<List<RecordData>>(msg["records"].ToJson());
		userData.recoverCurUserid = (string)msg["curUserid"];
		userData.recoverCurTileIndex = (int)msg["curTileIndex"];
		userData.recoverCurTileID = (int)msg["curTileID"];

		// The user counts as a player only when listed among the members; otherwise the scene runs
		// as a spectator in Watch mode.
		bool bPlayer = userData.GetIndexOfRoomMemberDataByUserID(userData.userid) >= 0;
		GameData.Instance().runMode = bPlayer ? RunMode.Net : RunMode.Watch;
		// The scene is loaded last, after all the data it reads has been set.
		SceneManager.LoadScene("Game");
	}

	TilesMgr GetTilesMgr()
	{
		GameObject obj = GameObject.Find("TileRoot");
		return obj != null ? obj.GetComponent<TilesMgr>() : null;
	}

	//发牌：轮到谁，哪块地块；-1 表示牌已发完
	public void Recv_GameRoundCard(string userid, int tileIndex, int tileID)
	{
		roundUserid = userid;
		roundTileIndex = tileIndex;
		roundTileID = tileID;

		TilesMgr tm = GetTilesMgr();
		if (tm == null)
		{
			return;
		}

		//wait for the running score animations
		float delayTime = 0f;
		if (tm.m_nAnimFlagFly > 0)
		{
			// For example, 3 flying flags give 0.5 + 3/10 = 0.8 s; the counter is cleared so a
			// later card does not wait for the same animations again.
			delayTime = 0.5f + tm.m_nAnimFlagFly / 10.0f;
			tm.m_nAnimFlagFly = 0;
		}

		// A tileID of -1 ends the game: bGameOver and the tile index are set before the end runs,
		// now or after the delay.
		if (tileID == -1)
		{
			GameData.Instance().bGameOver = true;
			SetNetRecvTileIndex(tileIndex);
			if (delayTime > 0f)
			{
				tm.Invoke("GameEndAfterAnim", delayTime);
			}
			else
			{
				tm.GameEndAfterAnim();
			}
			return;
		}

		if (delayTime > 0f)
		{
			tm.Invoke("GameRoundCardAfterAnim", delayTime);
		}
		else
		{
			GoGameRoundCard();
		}
	}

	public void GoGameRoundCard()
	{
		TilesMgr tm = GetTilesMgr();
		if (tm == null)
		{
			return;
		}

		SetNetRecvTileIndex(roundTileIndex);
		tm.Net_GameBeginRound(roundTileID);
		// IDs outside 0..23, including -1, are not counted.
		if (roundTileID >= 0 && roundTileID < 24)
		{
			GameData.Instance().usedTileIDArray[roundTileID]++;
		}

		GameObject top = GameObject.Find("Canvas/GameTop");
		if (top != null)
		{
			top.GetComponent<GameTopDlg>().UpdateWhoAct(roundUserid);
		}

		//只有出牌的玩家可以操作
		bool bMyRound = GameData.Instance().runMode == RunMode.Net && roundUserid == NetManager.Instance().userData.userid;
		GameData.Instance().SetClickable(bMyRound);

		GameObject bottom = GameObject.Find("Canvas/GameBottom");
		if (bottom != null)
		{
			GameBottomDlg dlg = bottom.GetComponent<GameBottomDlg>();
			dlg.ResetCountdownTime();
			// For example, a roundTileIndex of 10 shows 60.
			dlg.RefreshTileCount(70 - roundTileIndex);
		}
	}

	//出牌：自己的确认，或者别人的放到棋盘上
	void Recv_GameRoundPrepareEnd(RecordData record)
	{
		TilesMgr tm = GetTilesMgr();
		if (tm == null)
		{
			return;
		}
		int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(record.userid);

		// The user's own tile is already on the board as NewTile, so only its border, the tile
		// index and the buttons change; if NewTile is null, the tile is replayed like anyone
		// else's.
		if (record.userid == NetManager.Instance().userData.userid && tm.NewTile != null)
		{
			TileController tc = tm.NewTile.GetComponent<TileController>();
			tc.PlaceBorder(index);
			tm.Net_PlusCurTileIndex();
			tm.CalcLastRoundData(false);

			GameObject bottom = GameObject.Find("Canvas/GameBottom");
			if (bottom != null)
			{
				GameBottomDlg dlg = bottom.GetComponent<GameBottomDlg>();
				dlg.SetBtnsVisible(false, 1);
				dlg.SetBtnsGrey(true);
			}
			return;
		}

		//as GameData.PlayRecordData puts a record
		BackTileController backTile = tm.GetBackTile(record.indexX, record.indexY);
		if (backTile == null)
		{
			Debug.LogWarning(">> Recv_GameRoundPrepareEnd");
			return;
		}
		// Stays None when no player's name equals the record's userid.
		FlagColor curColor = FlagColor.None;
		List<Player> playerList = GameData.Instance().playerList;
		for (int j = 0; j < playerList.Count; ++j)
		{
			if (playerList[j].name == record.userid)
			{
				curColor = playerList[j].flagColor;
				break;
			}
		}

		// The replay sets the tile ID, adds the tile at the back tile, and only then reads NewTile
		// to apply position, rotation, flag and border.
		tm.Net_SetCurTileID(record.tileID);
		tm.AddTile(backTile.gameObject);

		TileController newTc = tm.NewTile.GetComponent<TileController>();
		newTc.SetIndex(record.indexX, record.indexY);
		newTc.Net_RotateTile(record.direct);
		newTc.Net_PlaceFlag(record.seq, curColor);
		newTc.PlaceBorder(index);

		tm.Net_PlusCurTileIndex();
		tm.CalcLastRoundData(false);
	}

	//游戏结束：排名
	void Recv_GameEnd(MsgGameEnd msgVo)
	{
		GameData.Instance().bGameOver = true;
		// Sorted first, so the name, url and score lists are filled in the same ranked order and
		// share indices.
		msgVo.SortList();

		// winner holds comma-separated userids; for example, "u1,u3" marks both as winners, listed
		// by nickname.
		List<string> winnerIDs = new List<string>(msgVo.winner.Split(','));
		List<string> listwinner = new List<string>();
		List<string> listname = new List<string>();
		List<string> listurl = new List<string>();
		List<int> listscore = new List<int>();
		for (int i = 0; i < msgVo.data.Count; i++)
		{
			string name = GetNickName(msgVo.data[i].userid);
			if (winnerIDs.Contains(msgVo.data[i].userid))
			{
				listwinner.Add(name);
			}
			listname.Add(name);
			listurl.Add(msgVo.data[i].url);
			listscore.Add(msgVo.data[i].score);
		}

		GameObject canvas = GameObject.Find("Canvas");
		Transform child = canvas != null ? canvas.transform.Find("GameEnd") : null;
		if (child != null)
		{
			child.gameObject.SetActive(true);
			GameEndDlg dlg = child.GetComponent<GameEndDlg>();
			dlg.RefreshScore(listwinner, listname, listurl, listscore);
			dlg.MoveInsideAnim();
		}
	}

	string GetNickName(string userid)
	{
		UserData userData = NetManager.Instance().userData;
		int index = userData.GetIndexOfRoomMemberDataByUserID(userid);
		// Falls back to the userid itself when that user is not a room member.
		return index < 0 ? userid : userData.roomMemberDataList[index].nickName;
	}

	//掉线、重连
	void Recv_MemberOffLine(string userid, bool offLine)
	{
		UserData userData = NetManager.Instance().userData;
		int index = userData.GetIndexOfRoomMemberDataByUserID(userid);
		// Users not in the member list are ignored.
		if (index < 0)
		{
			return;
		}
		userData.roomMemberDataList[index].offLine = offLine;

		GameObject top = GameObject.Find("Canvas/GameTop");
		if (top != null)
		{
			GameTopDlg dlg = top.GetComponent<GameTopDlg>();
			if (offLine)
			{
				dlg.RefreshMemberOffLine(userid);
			}
			else
			{
				dlg.RefreshMemberRejoin(userid);
			}
		}
	}
}
