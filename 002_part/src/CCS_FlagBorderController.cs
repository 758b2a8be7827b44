using UnityEngine;

public class CCS_FlagBorderController : MonoBehaviour
{
    public FlagData flagData;


    /// <summary>
    /// Input is ignored when it is not the local player's turn; in watch mode netControllClickable
    /// holds whatever was last passed to SetClickable.
    /// </summary>
    void OnMouseUp()
    {
        if (!CCS_Data.Instance().netControllClickable)
        {
            return;
        }
        CCS_AudioManager.Instance().PlayExfSound(AudioType.put_flag);
        CCS_TileController tileController = gameObject.GetComponentInParent<CCS_TileController>();
        tileController.PlaceFlag(this.transform);

        GameObject obj = GameObject.Find("Canvas");
        if (obj)
        {
            GameObject objGameBottom = GameObject.Find("Canvas/GameBottom");
            CCS_GameBottomDlg ccBottomDlg = objGameBottom.GetComponent<CCS_GameBottomDlg>();
            ccBottomDlg.SetBtnsVisible(true, 1);
        }

    }
}
