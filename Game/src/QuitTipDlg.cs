/*
 * Handles the quit-confirm dialog. Cancel hides the QuitTip panel under Canvas. Confirm runs a
 * shared routine that clears saved login keys, disconnects from the server, destroys the
 * ResourceManager and GlobalListener objects and loads the Login scene.
 */
using UnityEngine;
using SG;
using UnityEngine.SceneManagement;

public class QuitTipDlg : MonoBehaviour {

    public void OnClick_Confirm() {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);
        QuitGameCommonFunc();
    }

    public void OnClick_Cancel() {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);
        Hide();
    }

    void Hide() {
        Transform canvas = GameObject.Find("Canvas").transform;
        Transform qt = canvas.Find("QuitTip");
        qt.gameObject.SetActive(false);
    }

    /// <summary>
    /// 退出游戏通用逻辑
    /// </summary>
    public static void QuitGameCommonFunc() {

        // 清除登录账号和密码
        PlayerPrefs.DeleteKey("account");
        PlayerPrefs.DeleteKey("password");
        PlayerPrefs.DeleteKey("logintype");

        // 断开服务器连接
        if (NetManager.Instance().client != null) 
		{
            NetManager.Instance().client.disConnect();
        }

        CanvasController.DestoryObjImmediate(ResourceManager.Instance.gameObject);

        // 销毁GlobalListener对象，确保重新登录能重新创建visitor
        GameObject lis = GameObject.Find("GlobalListener");
        // Skipped when no object named GlobalListener is found in the scene.
        if (lis != null) {
            CanvasController.DestoryObjImmediate(lis);
        }

        // The Login scene loads only in play mode, so outside play mode the current scene stays.
        if (Application.isPlaying) {
            // 切换场景到登陆场景
            SceneManager.LoadScene("Login");
        }


    }
}
