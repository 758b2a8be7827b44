/*
 * Shows the server-supplied update notes; when ismust is 1, the later and close buttons are hidden
 * so only updating remains. Updating opens the download URL, or shows a message when none is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateDlg : MonoBehaviour
{
    public Text updateMessage;

	void Start ()
    {
        updateMessage.text = NetManager.Instance().systemConfigData.updateInfo.updateinfo;

        if (NetManager.Instance().systemConfigData.updateInfo.ismust == 1)
        {
            transform.Find("ImageBG/Btn/ButtonLater").gameObject.SetActive(false);
            transform.Find("BtnClose").gameObject.SetActive(false);
        }
	}

    public void OnClick_UpdateNow()
    {
        if (string.IsNullOrEmpty(NetManager.Instance().systemConfigData.updateInfo.downloadurl))
        {
            CommonFunc.ShowMessage("未获取到应用下载地址，请前往应用市场下载", 0);
            return;
        }
        Application.OpenURL(NetManager.Instance().systemConfigData.updateInfo.downloadurl);
    }

    public void OnClick_UpdateLater()
    {
        gameObject.SetActive(false);
    }
}
