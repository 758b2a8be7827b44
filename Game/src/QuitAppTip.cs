using UnityEngine;

/// <summary>
/// 退出游戏的弹窗
/// </summary>
public class QuitAppTip : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

    //退出事件
    public void OnClick_Confirm() 
	{
        // Quits without the click sound, since the process ends at once.
        Application.Quit(); 
    }
    //取消退出
    public void OnClick_Cancel() 
	{
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);

        // Only hides the popup, so it can be shown again without being recreated.
        gameObject.SetActive(false);
    }
}
