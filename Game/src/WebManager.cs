using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Web requests to the game's web server (settings.json "weburl"): a POST with a WWWForm; the
/// reply is JSON with a "result" code (WebResult) and "data", handled by the request's path.
/// </summary>
public class WebManager : MonoBehaviour
{
	private static WebManager instance = null;

	public static WebManager Instance()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("WebManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<WebManager>();
		}
		return instance;
	}

	//runs a request outside of any dialog
	public void Run(IEnumerator request)
	{
		StartCoroutine(request);
	}

	public IEnumerator SendWebRequst(WWWForm form, string path)
	{
		WWW www = new WWW(NetManager.Instance().settings.weburl + path, form);
		yield return www;

		WebResult result = WebResult.NetError;
		JsonData data = null;
		if (string.IsNullOrEmpty(www.error))
		{
			try
			{
				JsonData reply = JsonMapper.ToObject(www.text);
				result = (WebResult)(int)reply["result"];
				data = reply["data"];
			}
			catch (JsonException)
			{
				result = WebResult.ServerError;
			}
		}
		else
		{
			Debug.LogWarning(path + ": " + www.error);
		}

		if (result != WebResult.Success)
		{
			Debug.LogWarning(path + ": " + result);
			CommonFunc.ShowMessage("网络请求失败", 0.0f);
			yield break;
		}

		switch (path)
		{
			case "/GetUserInfoService":
				OnGetUserInfo(JsonMapper.ToObject<UserData>(data.ToJson()));
				break;
			case "/CanJoinService":
				NetManager.Instance().OnCanJoin(JsonMapper.ToObject<RoomItemData>(data.ToJson()));
				break;
		}
	}

	void OnGetUserInfo(UserData info)
	{
		UserData userData = NetManager.Instance().userData;
		if (info.userid != userData.userid)
		{
			//another player: the player info panel
			PlayerInfoDlg.defaultUserData = info;
			GameObject canvas = GameObject.Find("Canvas");
			Transform pt = canvas != null ? canvas.transform.Find("PlayerInfo") : null;
			if (pt)
			{
				pt.GetComponent<PlayerInfoDlg>().ShowUserInfo(info);
			}
			return;
		}

		userData.username = info.username;
		userData.nickname = info.nickname;
		userData.avatarurl = info.avatarurl;
		userData.level = info.level;
		userData.win_game_num = info.win_game_num;
		userData.lose_game_num = info.lose_game_num;
		userData.leave_game_num = info.leave_game_num;
		NetManager.Instance().OnSelfUserInfo();
	}
}
