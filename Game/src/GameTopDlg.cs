/*
 * Runs the top bar of the game screen, with eight player slots (PlayerInfo0 to PlayerInfo7) under
 * ImageBg/Player. Start picks the layout by run mode. AI mode fills slot 0 with the local player
 * and slot 1 with "AI". Other modes fill slots from roomMemberDataList in list order, blank the
 * empty seats up to the room's limit, hide the rest, load avatars and mark offline members. Later
 * calls reach a slot by its member-list index, either directly or by looking up a userid.
 * lastRoundIndex remembers the highlighted slot between turn updates. Rejoining sets the room
 * callbacks before joining, and a successful join sends the recovery request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//显示玩家

public class GameTopDlg : MonoBehaviour
{
    //记录上一次谁了出牌，取消高亮
    private int lastRoundIndex = -1;

    private void Start()
    {
        // Watch mode takes the same room-based path as network play.
        if (GameData.Instance().runMode == RunMode.AI)
        {
            //显示玩家list
            RefreshTitle_AI();
            RefreshMembers_AI();
        }
        else
        {
            //显示玩家list
            RefreshTitle();
            // This runs before the offline marks so that the marks go onto slots that are already
            // active.
            RefreshMembers();

            //rejoin room
            RefreshAllMembersOffLine();
        }

        //button return //watch mode can return
        Transform returnBtn = transform.Find("ImageBg/ButtonReturn");
        // Only AI and watch modes may leave mid-game.
        returnBtn.gameObject.SetActive(GameData.Instance().runMode == RunMode.AI || GameData.Instance().runMode == RunMode.Watch);
    }

    //Return
    public void OnClick_Return()
    {
        // Watch mode leaves the room first. Whatever the mode, runMode is then set back to Net
        // before the Hall scene loads.
        if (GameData.Instance().runMode == RunMode.Watch)
        {
            NetManager.Instance().RequestLeaveRoom();
        }
            //to hall
            GameData.Instance().runMode = RunMode.Net;
            SceneManager.LoadScene("Hall");
    }

    public void OnClick_PlayerInfo(int playerTag)
    {
        // AI mode ignores clicks on player info.
        if(GameData.Instance().runMode == RunMode.AI)
        {
            return;
        }

        Debug.Log("OnClick_PlayerInfo : " + playerTag);

        //Tag 坐标
        var list = NetManager.Instance().userData.roomMemberDataList;
        // The tag is a slot index into the member list; slots without a member do nothing.
        if (list.Count <= playerTag)
        {
            return;
        }
        RoomMemberData data = list[playerTag];
        // Only the userid is passed on, and RequestUserInfo then chooses between the local
        // profile, the cached profile and a web request.
        RequestUserInfo(data.userid);
    }

    //AI模式
    //标题
    private void RefreshTitle_AI()
    {
        // The title is found by an absolute scene path, not relative to this transform, so it
        // depends on the Canvas/GameTop hierarchy.
        GameObject go = GameObject.Find("Canvas/GameTop/ImageBg/Title");
        Text text = go.GetComponent<Text>();
        text.text = "人机对战";
    }

    //AI mode
    private void RefreshMembers_AI()
    {
        // Both AI slots show the head, sword and flag icons, but only slot 0 gets an avatar
        // download in RefreshHead_AI.
        Transform trans = transform.Find("ImageBg/Player/PlayerInfo0");
        trans.gameObject.SetActive(true);
        trans.Find("ImageHead").gameObject.SetActive(true);
        trans.Find("ImageSword").gameObject.SetActive(true);
        trans.Find("ImageFlagNum").gameObject.SetActive(true);
        Text text = trans.Find("TextName").GetComponent<Text>();
        text.text = NetManager.Instance().userData.nickname;

        trans = transform.Find("ImageBg/Player/PlayerInfo1");
        trans.gameObject.SetActive(true);
        trans.Find("ImageHead").gameObject.SetActive(true);
        trans.Find("ImageSword").gameObject.SetActive(true);
        trans.Find("ImageFlagNum").gameObject.SetActive(true);
        text = trans.Find("TextName").GetComponent<Text>();
        text.text = "AI";

        // The AI screen uses slots 0 and 1 only; slots 2 to 7 are hidden.
        for (int i = 2; i < 8; i++)
        {
            trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", i));
            trans.gameObject.SetActive(false);
        }

        RefreshHead_AI();
    }

    //标题
    private void RefreshTitle()
    {
        // The title comes from the room list entry whose roomid matches the current room. With no
        // match, the label keeps the text it already had.
        int roomid = NetManager.Instance().userData.curInRoomID;
        List<RoomItemData> list = NetManager.Instance().userData.roomItemDataList;
        for (int i = 0; i < list.Count; ++i)
        {
            if (roomid == list[i].roomid)
            {
                GameObject go = GameObject.Find("Canvas/GameTop/ImageBg/Title");
                Text text = go.GetComponent<Text>();
                text.text = list[i].roomTitle;
                break;
            }
        }
    }
    
    //刷新玩家列表
    private void RefreshMembers()
    {
        List<RoomMemberData> list = NetManager.Instance().userData.roomMemberDataList;
        RoomMemberData data = null;
        Text text = null;
        //现有玩家
        for (int i = 0; i < list.Count; ++i)
        {
            // Slot i shows member i, so the order of roomMemberDataList sets which seat each
            // player appears in.
            Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", i));
            trans.gameObject.SetActive(true);

            data = list[i];
            //名字
            text = trans.Find("TextName").GetComponent<Text>();
            text.text = data.nickName;

            //激活头像
            trans.Find("ImageHead").gameObject.SetActive(true);
            trans.Find("ImageSword").gameObject.SetActive(true);
            trans.Find("ImageFlagNum").gameObject.SetActive(true);
        }

        //需要增加多个空行
        int index = NetManager.Instance().userData.GetIndexOfCurRoomItemData();
        // If the current room entry is missing, the seat limit is unknown. The method then returns
        // before the placeholders, the hidden slots and the avatar downloads.
        if (index < 0)
        {
            return;
        }
        RoomItemData curRoomItemData = NetManager.Instance().userData.roomItemDataList[index];

        //[list.Count - 1]
        //字符串置空
        for (int row = list.Count; row < curRoomItemData.limitNum; ++row)
        {
            Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", row));
            trans.gameObject.SetActive(true);

            //名字
            text = trans.Find("TextName").GetComponent<Text>();
            text.text = string.Empty;
            //等级
            text = trans.Find("TextLv").GetComponent<Text>();
            text.text = string.Empty;
            //剩余旗子
            text = trans.Find("TextFlagNum").GetComponent<Text>();
            text.text = string.Empty;

            //隐藏头像
            trans.Find("ImageHead").gameObject.SetActive(false);
            trans.Find("ImageSword").gameObject.SetActive(true);
            trans.Find("ImageFlagNum").gameObject.SetActive(true);
        }

        //隐藏
        for (int row = curRoomItemData.limitNum; row < 8; ++row)
        {
            Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", row));
            trans.gameObject.SetActive(false);
        }

        //refresh head
        RefreshHead();
    }

    //refresh
    private void RefreshHead()
    {
        List<RoomMemberData> list = NetManager.Instance().userData.roomMemberDataList;
        RoomMemberData data = null;
        for (int i = 0; i < list.Count; ++i)
        {
            Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", i));
            // Skips slots that are inactive so no avatar is loaded for a hidden row.
            if (!trans.gameObject.activeSelf)
                continue;

            data = list[i];
            CircleImage img = trans.Find("ImageHead").GetComponent<CircleImage>();
            AsyncImageDownload asyncImageDownload = trans.GetComponent<AsyncImageDownload>();
            // The avatar is downloaded from the member's avatarurl into the circle image on that
            // slot.
            asyncImageDownload.SetAsyncCircleImage(data.avatarurl, img);
        }
    }

    //refresh
    private void RefreshHead_AI()
    {
        //self head
        Transform trans = transform.Find("ImageBg/Player/PlayerInfo0");
        // Slot 0 is activated by RefreshMembers_AI just before this call, so the check normally
        // passes.
        if (!trans.gameObject.activeSelf)
            return;

        CircleImage img = trans.Find("ImageHead").GetComponent<CircleImage>();
        AsyncImageDownload asyncImageDownload = trans.GetComponent<AsyncImageDownload>();

        asyncImageDownload.SetAsyncCircleImage(NetManager.Instance().userData.avatarurl, img);
        //不需要AI头像
    }

    //刷新离线
    private void RefreshAllMembersOffLine()
    {
        //先初始化所有显示不在线
        List<RoomMemberData> list = NetManager.Instance().userData.roomMemberDataList;
        RoomMemberData data = null;

        for (int i = 0; i < list.Count; ++i)
        {
            data = list[i];
            // Marks members flagged offline, e.g. after rejoining a game that was already running.
            if (data.offLine != false)
            {
                // Marking goes through the userid so that it uses the same index lookup as live
                // offline notices.
                RefreshMemberOffLine(data.userid);
            }
        }
    }

    //被人离线
    public void RefreshMemberOffLine(string userid)
    {
        // The slot index is the member's position in the list. A missing member gives a negative
        // index, and positions past 7 have no slot, so both are ignored.
        int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(userid);
        //world rank 不应该匹配到index nagtive
        if (index < 0 || index > 7)
        {
            return;
        }

        //骨子显示账号离线
        Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}/TextOffLine", index));
        trans.gameObject.SetActive(true);
    }

    //被人重连
    public void RefreshMemberRejoin(string userid)
    {
        int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(userid);
        if (index < 0 || index > 7)
        {
            return;
        }

        //骨子显示账号在线
        Transform trans = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}/TextOffLine", index));
        // Checks before hiding, so a rejoin for a slot that was never marked offline does nothing.
        if (trans && trans.gameObject.activeSelf)
        {
            trans.gameObject.SetActive(false);
        }
    }

    //更新index中指定userid的剩余旗子
    public void UpdateFlagCount(int nIndex, int count)
    {
        // nIndex is used directly as the slot number, with no range check, so the caller must pass
        // an index from 0 to 7.
        Transform text = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}/TextFlagNum", nIndex));
        Text txtFlagNum = text.GetComponent<Text>();
        txtFlagNum.text = count.ToString();
    }

    //更新剑
    public void UpdateScore(int nIndex, int score)
    {
        // Writes the score into the slot's TextScore label.
        Transform text = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}/TextScore", nIndex));
        Text txtScore = text.GetComponent<Text>();
        txtScore.text = score.ToString();
    }

    #region Watch
    // 高亮下一个玩家
    public void UpdateWhoAct(string userid)
    {
        // Highlight moves by member order, so it needs the member list index, not a seat from the
        // server.
        int index = NetManager.Instance().userData.GetIndexOfRoomMemberDataByUserID(userid);

        // The same range guard as the offline handlers keeps the lookup inside the eight slots.
        if (index < 0 || index > 7)
        {
            return;
        }

        //取消上一个玩家的选中状态
        if (lastRoundIndex != -1)
        {
            Transform lastRoundPlayer = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", lastRoundIndex));
            Transform trans = lastRoundPlayer.Find("ImageSelect");
            trans.gameObject.SetActive(false);
        }

        // Storing the index before highlighting means the next call clears exactly this slot.
        // Calling twice for the same user clears and then re-lights the same slot.
        lastRoundIndex = index;
        //高亮当前玩家
        Transform child = transform.Find(string.Format("ImageBg/Player/PlayerInfo{0}", index));
        Transform select = child.Find("ImageSelect");
        select.gameObject.SetActive(true);
    }
    #endregion

    //send rejoin room message
    public void SendRejoinRoom()
    {
        // Rejoin is delayed 1.5s rather than sent at once.
        Invoke("RejoinRoom", 1.5f);
    }

    //join or create room, logic in RoomCreated
    void RejoinRoom()
    {

        Debug.Log("xp:RejoinRoom roomname = " + NetManager.Instance().room.config.roomname);
        // Both callbacks are set before join is called, so whichever result the join reports goes
        // to this dialog.
        NetManager.Instance().room.joinCallback = RoomRejoinCallback;
        NetManager.Instance().room.joinFailCallback = RoomRejoinFailCallback;
        //如果在场内持续离线，则join会创建房间
        NetManager.Instance().room.join(NetManager.Instance().client);
    }

    //client 有发送消息的功能
    void RoomRejoinCallback(XMPP.XMPPRoom room, XMPP.protocol.x.muc.Affiliation affiliation, XMPP.protocol.x.muc.Role role)
    {
        // The recovery request is sent only once per request flag; clearing it first stops a
        // repeated join callback from sending it again.
        if (NetManager.Instance().userData.bRequestRecover)
        {
            NetManager.Instance().userData.bRequestRecover = false;
            NetManager.Instance().netSendMsg.Send_RequestRecover();
        }
    }

    void RoomRejoinFailCallback(XMPP.XMPPRoom room, XMPP.protocol.client.ErrorType type, XMPP.protocol.client.ErrorCode code)
    {
        Debug.LogFormat("roomJoinFailCallback: " + type.ToString() + "code: " + code.ToString());

        // A failed rejoin only shows a message. Nothing here schedules another attempt.
        CommonFunc.ShowMessage("加入房间失败", 0.0f);
    }

    internal void RequestUserInfo(string userid)
    {
        var pt = UnityEngine.GameObject.Find("Canvas").transform.Find("PlayerInfo");
        Debug.Log(pt);
        // With no PlayerInfo panel present, nothing is shown or requested.
        if (!pt)
        {
            return;
        }

        Debug.Log(pt);

        //default
        if (userid == NetManager.Instance().userData.userid)
        {
            // The local user's own profile is shown from userData already in memory, without a web
            // request.
            if (pt)
            {
                pt.GetComponent<PlayerInfoDlg>().ShowUserInfo(NetManager.Instance().userData);
            }
            return;
        }

        Debug.Log(userid);
        // If the same user's data is already loaded, the panel is reopened without another web
        // request.
        if (PlayerInfoDlg.defaultUserData != null && PlayerInfoDlg.defaultUserData.userid.Equals(userid))
        {
            Debug.Log(PlayerInfoDlg.defaultUserData);
            // Reopening relies on the panel still holding this user's data from the earlier
            // request.
            pt.gameObject.SetActive(true);
        }
        else
        {
            Debug.Log("send message");
            // Sends both the target userid and the local userid. This method only starts the
            // request coroutine on this component and does not activate the panel itself.
            WWWForm form = new WWWForm();
            form.AddField("userid", userid);
            form.AddField("currentuserid", NetManager.Instance().userData.userid);
            StartCoroutine(WebManager.Instance().SendWebRequst(form, "/GetUserInfoService"));
        }
    }
}
