using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One member of the game room, in the order the server deals the seats (that order gives each
/// player its flag colour).
/// </summary>
public class RoomMemberData
{
	public string userid = string.Empty;
	public string nickName = string.Empty;
	public string avatarurl = string.Empty;
	public int level;
	//掉线
	public bool offLine;
}

/// <summary>
/// One game room: its id, title and player count.
/// </summary>
public class RoomItemData
{
	public int roomid;
	public string roomname = string.Empty;
	public string roomTitle = string.Empty;
	public int limitNum;
}

/// <summary>
/// The logged-in user (from GetUserInfoService) and the state of the online game it is in.
/// </summary>
public class UserData
{
	public string userid = string.Empty;
	public string username = string.Empty;
	public string nickname = string.Empty;
	public string avatarurl = string.Empty;
	public int level;
	public int win_game_num;
	public int lose_game_num;
	public int leave_game_num;

	//设置
	public bool audioSwitcher = true;
	public bool musicSwitcher = true;

	//每轮倒计时
	public float countdownInGame = 30;

	//房间
	public int curInRoomID = -1;
	public List<RoomItemData> roomItemDataList = new List<RoomItemData>();
	public List<RoomMemberData> roomMemberDataList = new List<RoomMemberData>();

	//断线重连：录像记录和当前回合
	public List<RecordData> recordDataList = new List<RecordData>();
	public string recoverCurUserid = string.Empty;
	public int recoverCurTileIndex = -1;
	public int recoverCurTileID = -1;
	public bool bRequestRecover;

	public int GetIndexOfRoomMemberDataByUserID(string userid)
	{
		for (int i = 0; i < roomMemberDataList.Count; ++i)
		{
			if (roomMemberDataList[i].userid == userid)
			{
				return i;
			}
		}
		return -1;
	}

	public int GetIndexOfCurRoomItemData()
	{
		for (int i = 0; i < roomItemDataList.Count; ++i)
		{
			if (roomItemDataList[i].roomid == curInRoomID)
			{
				return i;
			}
		}
		return -1;
	}

	public void ResetAllRecordData()
	{
		recoverCurUserid = string.Empty;
		recoverCurTileIndex = -1;
		recoverCurTileID = -1;

		recordDataList.Clear();
	}
}
