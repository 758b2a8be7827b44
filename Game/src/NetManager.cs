using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using XMPP;

/// <summary>
/// The online part of the game: settings (StreamingAssets/settings.json), the user's data, the
/// chat client and the game room. Instance() only reads the settings; nothing connects until
/// StartOnline.
/// </summary>
public class NetManager
{
	/// <summary>
	/// settings.json: chat server, room server (MUC domain), resource, the game server's user,
	/// the web server's URL, the turn countdown and the system config.
	/// </summary>
	public class Settings
	{
		public string chathost = "localhost";
		public int chatport = 15222;
		public string roomserver = "conference.localhost";
		public string resource = "game";
		public string serveruser = "gameserver";
		public string weburl = "http://127.0.0.1:18080";
		public int countdown = 30;
		public SystemConfigData systemconfig = new SystemConfigData();
	}

	//登录流程
	enum OnlineState
	{
		None,
		Login,
		Joining,
		InRoom,
	}

	private static NetManager instance = null;

	public static NetManager Instance()
	{
		if (instance == null)
		{
			instance = new NetManager();
			instance.Init();
		}
		return instance;
	}

	public Settings settings;
	public UserData userData;
	public SystemConfigData systemConfigData;
	public NetSendMsg netSendMsg;
	public NetRecvMsg netRecvMsg;
	public XMPPClient client;
	public XMPPRoom room;

	private OnlineState state = OnlineState.None;
	private string password;
	private string roomName;
	private bool bWatch;

	private void Init()
	{
		settings = LoadSettings(Path.Combine(Application.streamingAssetsPath, "settings.json"));
		systemConfigData = settings.systemconfig;
		userData = new UserData();
		userData.countdownInGame = settings.countdown;
		netSendMsg = new NetSendMsg();
		netRecvMsg = new NetRecvMsg();
	}

	public static Settings LoadSettings(string path)
	{
		if (!File.Exists(path))
		{
			Debug.LogWarning("settings not found: " + path);
			return new Settings();
		}
		return JsonMapper.ToObject<Settings>(File.ReadAllText(path));
	}

	/// <summary>
	/// Online entry point (call it on the frame loop's thread): fetches the user's data
	/// (GetUserInfoService), asks the web server for the room (CanJoinService), logs in to the
	/// chat server and joins the room; the game server's game state then loads the Game scene in
	/// RunMode.Net, or RunMode.Watch for a spectator.
	/// </summary>
	public void StartOnline(string user, string password, string roomName, bool bWatch)
	{
		if (client != null)
		{
			client.disConnect();
			client = null;
		}
		room = null;
		this.password = password;
		this.roomName = roomName.ToLower();
		this.bWatch = bWatch;
		state = OnlineState.Login;
		userData.userid = user.ToLower();

		WWWForm form = new WWWForm();
		form.AddField("userid", userData.userid);
		WebManager.Instance().Run(WebManager.Instance().SendWebRequst(form, "/GetUserInfoService"));
	}

	//GetUserInfoService: own data
	public void OnSelfUserInfo()
	{
		if (state == OnlineState.Login)
		{
			WWWForm form = new WWWForm();
			form.AddField("userid", userData.userid);
			form.AddField("roomname", roomName);
			form.AddField("watch", bWatch ? 1 : 0);
			WebManager.Instance().Run(WebManager.Instance().SendWebRequst(form, "/CanJoinService"));
			return;
		}

		//game end: back to hall
		RequestLeaveRoom();
		GameObject canvas = GameObject.Find("Canvas");
		Transform gameEnd = canvas != null ? canvas.transform.Find("GameEnd") : null;
		if (gameEnd != null)
		{
			gameEnd.GetComponent<GameEndDlg>().ResetData();
		}
		else
		{
			SceneManager.LoadScene("Hall");
		}
	}

	//CanJoinService: the room
	public void OnCanJoin(RoomItemData item)
	{
		if (state != OnlineState.Login)
		{
			return;
		}
		userData.roomItemDataList.RemoveAll(r => r.roomid == item.roomid);
		userData.roomItemDataList.Add(item);
		userData.curInRoomID = item.roomid;
		state = OnlineState.Joining;

		XMPPClient.Config config = new XMPPClient.Config();
		config.host = settings.chathost;
		config.port = settings.chatport;
		config.username = userData.userid;
		config.password = password;
		config.resource = settings.resource;
		client = new XMPPClient(config);
		client.connectCallback = OnConnect;
		client.disConnectCallback = OnDisConnect;
		client.reConnectingCallback = OnReConnecting;
		client.receivedMessageCallback = OnReceivedMessage;
		client.connect();
	}

	void OnConnect(XMPPClient c)
	{
		Debug.Log("xmpp connected: " + userData.userid);
		if (state == OnlineState.Joining)
		{
			JoinRoom();
			return;
		}
		if (state != OnlineState.InRoom)
		{
			return;
		}

		//reconnected: rejoin the room and ask for the game
		userData.bRequestRecover = true;
		GameObject top = GameObject.Find("Canvas/GameTop");
		if (top != null)
		{
			top.GetComponent<GameTopDlg>().SendRejoinRoom();
		}
		else
		{
			state = OnlineState.Joining;
			JoinRoom();
		}
	}

	void OnDisConnect(XMPPClient c, XMPPClient.DisConnType type)
	{
		Debug.Log("xmpp disconnected: " + type);
	}

	void OnReConnecting(XMPPClient c)
	{
		Debug.Log("xmpp reconnecting");
	}

	void OnReceivedMessage(XMPPClient c, string message, string username, XMPPClient.MessageType type)
	{
		if (username == settings.serveruser)
		{
			netRecvMsg.OnRecvMessage(message);
		}
	}

	void JoinRoom()
	{
		if (room == null)
		{
			room = CreateRoom(roomName);
		}
		room.joinCallback = OnRoomJoin;
		room.joinFailCallback = OnRoomJoinFail;
		room.leaveCallback = OnRoomLeave;
		room.receivedMessageCallback = OnRoomMessage;
		room.join(client);
	}

	XMPPRoom CreateRoom(string name)
	{
		XMPPRoom.Config config = new XMPPRoom.Config();
		config.roomname = name;
		config.roomserver = settings.roomserver;
		return new XMPPRoom(config);
	}

	void OnRoomJoin(XMPPRoom r, XMPP.protocol.x.muc.Affiliation affiliation, XMPP.protocol.x.muc.Role role)
	{
		if (state != OnlineState.Joining)
		{
			return;
		}
		state = OnlineState.InRoom;
		//the server answers with the game if it runs, else starts it when the room is full
		netSendMsg.Send_RequestRecover();
	}

	void OnRoomJoinFail(XMPPRoom r, XMPP.protocol.client.ErrorType type, XMPP.protocol.client.ErrorCode code)
	{
		Debug.LogWarning("room join failed: " + type + " " + code);
		CommonFunc.ShowMessage("加入房间失败", 0.0f);
	}

	void OnRoomLeave(XMPPRoom r)
	{
		Debug.Log("room left: " + r.config.roomname);
	}

	void OnRoomMessage(XMPPRoom r, string nickname, string body)
	{
		if (nickname == settings.serveruser)
		{
			netRecvMsg.OnRecvMessage(body);
		}
	}

	//send to the game server
	public void SendToServer(string text)
	{
		if (client != null)
		{
			client.sendMessage(settings.serveruser, text);
		}
	}

	public void RequestLeaveRoom()
	{
		if (room != null && client != null)
		{
			room.leave();
		}
		room = null;
		state = OnlineState.None;
	}
}
