/*
 * Fills the player info panel from a UserData record and shows it. The close button hides the
 * panel again by finding it by name under the scene's Canvas.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerInfoDlg : MonoBehaviour {
	/// <summary>
	/// ShowUserInfo writes to indexes 0 to 5, so at least six Text entries must be assigned.
	/// </summary>
	[SerializeField] private Text[] textes;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    /// <summary>
    /// ShowUserInfo's parameter has the same name and hides this field, so the method reads only
    /// its argument.
    /// </summary>
    public static UserData defaultUserData = null;

    public void OnClick_Close() {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);
        Transform tran = GameObject.Find("Canvas").transform.Find("PlayerInfo");
        tran.gameObject.SetActive(false);
    }

    internal void ShowUserInfo(UserData defaultUserData)
    {
        Debug.Log(defaultUserData.nickname);
        Debug.Log(defaultUserData.level);
        Debug.Log(defaultUserData.userid);
        Debug.Log(defaultUserData.username);
        Debug.Log(defaultUserData.win_game_num);
        Debug.Log(defaultUserData.lose_game_num);
        Debug.Log(defaultUserData.leave_game_num);

        textes[0].text = defaultUserData.nickname;
        textes[1].text = "Lv."+ defaultUserData.level;
        textes[2].text = defaultUserData.userid;
        textes[3].text = defaultUserData.win_game_num.ToString();
        // The total counts wins, losses and left games together.
        int total = defaultUserData.win_game_num + defaultUserData.lose_game_num + defaultUserData.leave_game_num;
        textes[4].text = total.ToString();
        // Integer division truncates, so 1 left game out of 3 gives 100/3 = 33%. A zero total
        // shows 0% instead of dividing by zero.
        textes[5].text = (total == 0 ? 0 : (defaultUserData.leave_game_num*100 / total)) + "%";

        this.gameObject.SetActive(true);
    }
}
