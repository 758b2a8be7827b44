/*
 * Builds JSON messages for the game server and passes them to NetManager.SendToServer, which drops
 * them while no chat client exists. NewMsg stamps msgType gameCtrl, the action and the user's id;
 * Send_GameEnd instead serializes a MsgGameEnd object.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Messages to the game server (chat messages to the server user), JSON with msgType and an
/// action named after the call that sends them.
/// </summary>
public class NetSendMsg
{
	JsonData NewMsg(string action)
	{
		JsonData msg = new JsonData();
		msg["msgType"] = (int)MsgType.gameCtrl;
		msg["action"] = action;
		msg["userid"] = NetManager.Instance().userData.userid;
		return msg;
	}

	//本轮出牌：地块、坐标、方向、旗子
	public void Send_GameRoundPrepareEnd(TileController tc)
	{
		JsonData msg = NewMsg("GameRoundPrepareEnd");
		msg["tileID"] = tc.GetTileID();
		msg["indexX"] = tc.GetIndexX();
		msg["indexY"] = tc.GetIndexY();
		msg["direct"] = tc.GetDirect();
		msg["seq"] = tc.GetPlacedFlagDataSequence();
		NetManager.Instance().SendToServer(msg.ToJson());
	}

	//游戏结束：各玩家分数
	public void Send_GameEnd()
	{
		MsgGameEnd msgVo = new MsgGameEnd();
		msgVo.msgType = (int)MsgType.gameCtrl;
		msgVo.action = "GameEnd";
		msgVo.winner = string.Empty;
		List<Player> playerList = GameData.Instance().playerList;
		List<RoomMemberData> memberList = NetManager.Instance().userData.roomMemberDataList;
		for (int i = 0; i < playerList.Count; i++)
		{
			// Players and room members are paired by index; a player past the end of the member
			// list gets an empty avatar URL.
			string url = i < memberList.Count ? memberList[i].avatarurl : string.Empty;
			msgVo.data.Add(new MsgGameEnd.ScoreData(playerList[i].name, url, playerList[i].score));
		}
		// Count equals the number of players, one score entry each.
		msgVo.count = msgVo.data.Count;
		NetManager.Instance().SendToServer(JsonMapper.ToJson(msgVo));
	}

	//断线重连：请求录像和当前回合
	public void Send_RequestRecover()
	{
		NetManager.Instance().SendToServer(NewMsg("RequestRecover").ToJson());
	}
}
