/*
 * On a click over a flag spot, while the local player may act, it plays the placing sound, has the
 * parent TileController place a flag at this spot, and shows the bottom buttons.
 */
using UnityEngine;

public class CCS_FlagBorderController : MonoBehaviour
{
    public FlagData flagData;


    void OnMouseUp()
    {
        if (!GameData.Instance().netControllClickable)
        {
            return;
        }
        AudioManager.Instance.PlayEfxSound(AudioType.put_flag);
        TileController tileController = gameObject.GetComponentInParent<TileController>();
        tileController.PlaceFlag(this.transform);

        GameObject obj = GameObject.Find("Canvas");
        if (obj)
        {
            GameObject objGameBottom = GameObject.Find("Canvas/GameBottom");
            GameBottomDlg ccBottomDlg = objGameBottom.GetComponent<GameBottomDlg>();
            ccBottomDlg.SetBtnsVisible(true, 1);
        }

    }
}
