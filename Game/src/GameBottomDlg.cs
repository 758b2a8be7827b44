/*
 * Drives the in-game bottom bar: a per-round countdown, counters for flags and tiles left, and the
 * OK/Cancel buttons that confirm a move. OK in mode 0 finishes the new tile and asks TilesMgr for
 * the next step. If GoNextStepFlag returns true, it zooms in and, 0.3s later, shows OK and Cancel
 * in mode 1; otherwise the round ends at once. OK in mode 1 zooms out and, 0.3s later, calls
 * RoundEnd. RoundEnd sends the tile to the server in Net mode, or scores the round and starts the
 * next one locally. Cancel reverts the placement.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

//1. 每发牌倒计时
public class GameBottomDlg : MonoBehaviour
{
    /// <summary>
    /// Seconds left this round; Update counts it down and clamps it at zero.
    /// </summary>
    private float fCountdown;   //每轮倒计时

    //取消确认按钮模式
    //0:OK
    //1:OK Cancel
    private int btnMode = 0;

    private void Start()
    {
        ResetCountdownTime();
        RefreshCountdown();
    }

    // Reset curr round countdownTime.
    public void ResetCountdownTime()
    {
        // Each reset reloads the round length from the user data held by NetManager.
        fCountdown = NetManager.Instance().userData.countdownInGame;
    }

    //更新剩余旗子数
    public void UpdateFlagCount(int nCount)
    {
        //刷新剩余旗子数
        Transform scoreTrans = transform.Find("FlagLeftCount");
        Text text = scoreTrans.GetComponent<Text>();
        // Shown as flags left over GameData.maxFlagCount.
        text.text = string.Format("{0}/{1}", nCount, GameData.maxFlagCount);
    }

    //更新剩余地块数量
    public void RefreshTileCount(int nCount)
    {
        Transform scoreTrans = transform.Find("TileLeftCount");
        Text text = scoreTrans.GetComponent<Text>();
        text.text = nCount.ToString();
    }

    //更新倒计时
    void RefreshCountdown()
    {
        // The cast truncates, so 4.9 seconds shows "4s" and the final second shows "0s".
        int nSec = (int)fCountdown;
        Transform trans = transform.Find("TextCountDown");
        Text text = trans.GetComponent<Text>();
        text.text = string.Format("{0}s", nSec);
    }

    //倒计时update
    void Update()
    {
        // Runs every frame even after time is up; the text just stays at "0s" and nothing here
        // ends the round.
        fCountdown -= Time.deltaTime;
        if (fCountdown < 0f)
        {
            //times up
            fCountdown = 0f;
        }
        RefreshCountdown();
    }

    /// <summary>
    /// Stores mode before the Canvas lookup, so OnClick_OK sees it even if no Canvas is found. Mode
    /// 0 shows only OK, mode 1 shows both, and any other mode hides both whatever bVisible is.
    /// </summary>
    public void SetBtnsVisible(bool bVisible, int mode = 0)
    {
        btnMode = mode;
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas)
        {
            bool bShowOK = false;
            bool bShowCancel = false;

            switch (mode)
            {
                case 0:
                    bShowOK = bVisible;
                    break;
                case 1:
                    bShowOK = bVisible;
                    bShowCancel = bVisible;
                    break;
                default:
                    break;
            }

            canvas.transform.Find("GameBottom/ButtonOK").gameObject.SetActive(bShowOK);
            canvas.transform.Find("GameBottom/ButtonCancel").gameObject.SetActive(bShowCancel);
        }
    }

    // cancel or submit
    public void SetBtnsGrey(bool bGrey)
    {
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas == null) return;

        Button btnOK = canvas.transform.Find("GameBottom/ButtonOK").GetComponent<Button>();
        // The flag goes straight to interactable on both buttons, so passing false disables them.
        btnOK.interactable = bGrey;

        Button btnCancel = canvas.transform.Find("GameBottom/ButtonCancel").GetComponent<Button>();
        btnCancel.interactable = bGrey;
    }

    //OK
    public void OnClick_OK()
    {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);
        
        // Mode 0 is the first confirmation; CameraZoomInOver switches to mode 1 for the second.
        switch (btnMode)
        {
            case 0:
                {
                    //hide and show in ai mode
                    SetBtnsVisible(false, btnMode);
                    
                    GameObject tileRootObj = GameObject.Find("TileRoot");
                    TilesMgr tilesMgr = tileRootObj.GetComponent<TilesMgr>();
                    tilesMgr.FinishNewTile();

                    bool bTilesEnd = tilesMgr.GoNextStepFlag();//get next tile if it's the last tile, next step is null

                    if (bTilesEnd)
                    {
                        tilesMgr.ZoomInCamera();
                        // Invoke finds the method by its name string, so renaming CameraZoomInOver
                        // or CameraZoomOutOver breaks these calls without a compile error.
                        Invoke("CameraZoomInOver", 0.3f);
                    }
                    else
                    {
                        RoundEnd();
                    }

                    break;
                }
            case 1:
                {
                    // AI and Standalone hide the buttons; Net keeps them visible but makes them
                    // non-interactable.
                    if (GameData.Instance().runMode == RunMode.AI || GameData.Instance().runMode == RunMode.Standalone)
                    {
                        //hide and show in ai and standalone mode
                        SetBtnsVisible(false, btnMode);
                    }
                    else if (GameData.Instance().runMode == RunMode.Net)
                    {
                        SetBtnsGrey(false);
                    }
                    
                    GameObject tileRootObj = GameObject.Find("TileRoot");
                    TilesMgr tilesMgr = tileRootObj.GetComponent<TilesMgr>();
                    tilesMgr.ZoomOutCamera();
                    // RoundEnd runs only after the 0.3s zoom-out.
                    Invoke("CameraZoomOutOver", 0.3f);
                    break;
                }
            default:
                break;
        }
    }

    void CameraZoomInOver()
    {
        SetBtnsVisible(true, 1);
    }

    void CameraZoomOutOver()
    {
        RoundEnd();
    }

    void RoundEnd()
    {
        //计算上一轮的计分 和 记分板
        GameObject go = GameObject.Find("TileRoot");
        TilesMgr tMgr = go.GetComponent<TilesMgr>();
        // Net mode only sends the placed tile through NetManager and does no scoring here. AI and
        // Standalone score the last round and start the next one locally. Any other run mode does
        // nothing.
        switch (GameData.Instance().runMode)
        {
            case RunMode.Net:
                {
                    if (tMgr.NewTile != null)
                    {
                        TileController tileController = tMgr.NewTile.GetComponent<TileController>();
                        NetManager.Instance().netSendMsg.Send_GameRoundPrepareEnd(tileController);
                    }
                    break;
                }
            case RunMode.AI:
                {
                    if (tMgr.NewTile != null)
                    {
                        TileController tileController = tMgr.NewTile.GetComponent<TileController>();
                        tileController.PlaceBorder(0);

                        tMgr.CalcLastRoundData(false);
                        tMgr.GameStart();


                        //for AI round countdown
                        GameObject bottomObj = GameObject.Find("Canvas/GameBottom");
                        if (bottomObj != null)
                        {
                            GameBottomDlg bottomDlg = bottomObj.GetComponent<GameBottomDlg>();
                            bottomDlg.ResetCountdownTime();
                            // Resets the countdown for the next turn and shows 70 minus the index
                            // before the current tile; for example, index 11 gives 70 - 10 = 60.
                            int cur = tMgr.GetCurTileIndex() - 1;
                            bottomDlg.RefreshTileCount(70 - cur);
                        }
                    }
                    break;
                }
            case RunMode.Standalone:
                {
                    tMgr.CalcLastRoundData(false);
                    tMgr.GameStart();
                    break;
                }
        }
    }

    //Cancel
    public void OnClick_Cancel()
    {
        AudioManager.Instance.PlayEfxSound(AudioType.btn_click);
        
        GameObject tileRootObj = GameObject.Find("TileRoot");
        TilesMgr tilesMgr = tileRootObj.GetComponent<TilesMgr>();
        // Reverts the tile and zooms out but leaves btnMode and the button visibility unchanged.
        tilesMgr.RevertToPlaceNewTile();
        tilesMgr.ZoomOutCamera();
    }

    public void UpdateHintBG(bool visible, string strHint = "")
    {
        GameObject canvas = GameObject.Find("Canvas");
        Transform t = canvas.transform.Find("HintBG");
        if (t != null)
        {
            t.gameObject.SetActive(visible);
            if (visible)
            {
                Text txt = t.GetComponentInChildren<Text>();
                // An empty hint keeps the text already on HintBG; a missing HintBG is ignored.
                if (strHint.Length > 0)    txt.text = strHint;
            }
        }
    }

    //新地块卡片库
    public void OnClick_TileLibrary()
    {
        GameObject canvas = GameObject.Find("Canvas");
        Transform tileLibrary = canvas.transform.Find("TileLibrary");
        // Only activates the TileLibrary object under Canvas.
        tileLibrary.gameObject.SetActive(true);
    }
}
