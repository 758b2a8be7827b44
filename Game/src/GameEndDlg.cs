/*
 * Runs the end-of-game scoreboard. RefreshScore fills up to five player rows in list order: it
 * frames the local player, gives winners a cup and others a rank, loads avatars asynchronously,
 * and in Net and AI modes plays a win or lose sound. MoveInsideAnim slides the panel in from the
 * right. OnClick_Return leaves the room when watching. In AI mode it then resets and returns to
 * the Hall scene; in other modes it requests fresh user info from the web service.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class GameEndDlg : MonoBehaviour {

    //返回
    public void OnClick_Return()
    {
        //return to room, same as leave room
        if (GameData.Instance().runMode == RunMode.Watch)
        {
            NetManager.Instance().RequestLeaveRoom();
        }
        //当前局结束了
        if (GameData.Instance().runMode == RunMode.AI)
        {
            ResetData();
        }
        else
        {
            RefreshUserData();
        }
    }
    
    
    //刷新分数
    public void RefreshScore(List<string> winnerNameList, List<string> nameList, List<string> strUrlList, List<int> scoreList)
    {
        // nameList sets the row count; the other lists must be at least as long and in the same
        // order.
        int count = nameList.Count;
        
        int preRank = 0;

        for (int i = 0; i < count; i++)
        {
            int score = scoreList[i];
            string name = nameList[i];
            string url = strUrlList[i];

            Transform playerTrans = transform.Find(string.Format("ImageBg/ScoreGrid/playerScore{0}", i));
            playerTrans.gameObject.SetActive(true);

            //if is me , frame show
            if (name.Equals(NetManager.Instance().userData.nickname))
            {
                playerTrans.Find("ImageFrame").gameObject.SetActive(true);
            }

            //if is winner, cup icon, else rank icon

            Transform rankTrans = playerTrans.Find(winnerNameList.Contains(nameList[i])?"ImageCup":"ImageRank");
            rankTrans.gameObject.SetActive(true);
            if (rankTrans.childCount > 0)
            {
                // Ranks assume scores sorted from high to low: a score equal to the previous row's
                // reuses its rank, and otherwise the rank is the position plus one. For example,
                // 50, 40, 40, 30 gives 1, 2, 2, 4.
                if (i > 0)
                {
                    if (scoreList[i] == scoreList[i - 1])
                    {
                        rankTrans.GetChild(0).GetComponent<Text>().text = preRank.ToString();
                    }
                    else
                    {
                        rankTrans.GetChild(0).GetComponent<Text>().text = (i + 1).ToString();
                        preRank = i + 1;
                    }
                }
                else
                {
                    rankTrans.GetChild(0).GetComponent<Text>().text = 1.ToString();
                    preRank = 1;
                }
            }
            else
            {
                preRank = 1;
            }

            //score, name, url
            Text text = playerTrans.Find("TextName").GetComponent<Text>();
            text.text = name;

            text = playerTrans.Find("TextScore").GetComponent<Text>();
            text.text = score.ToString();

            Image img = playerTrans.Find("ImageScoreHead").GetComponent<Image>();
            playerTrans.GetComponent<AsyncImageDownload>().SetAsyncImage(url, img);
        }

        //audio
        if (GameData.Instance().runMode == RunMode.Net || GameData.Instance().runMode == RunMode.AI)
        {
            if (winnerNameList.Contains(NetManager.Instance().userData.nickname))
            {
                AudioManager.Instance.PlayEfxSound(AudioType.game_win);
            }
            else
            {
                AudioManager.Instance.PlayEfxSound(AudioType.game_lose);
            }
        }

        //hide others
        for (int i = count; i < 5; i++)
        {
            // Rows from count up to playerScore4 are hidden; for example, three players hide rows
            // 3 and 4.
            Transform playerTrans = transform.Find("ImageBg/ScoreGrid/" + string.Format("playerScore{0}", i));
            playerTrans.gameObject.SetActive(false);
        }
    }

    //reset to init
    private void ResetGameEnd()
    {
        Transform playersTrans = transform.Find("ImageBg/ScoreGrid");
        foreach (Transform ent in playersTrans)
        {
            // Hides the children at indices 1 to 3 of each row, then the row itself.
            for (int i = 1; i <= 3; ++i)
            {
                ent.GetChild(i).gameObject.SetActive(false);
            }

            ent.gameObject.SetActive(false);
        }
    }

    public void MoveInsideAnim()
    {
        // Starts at local x 2000 to the right; after 0.5s it slides to x 0 in 0.2s with overshoot.
        transform.localPosition = new Vector3(2000, transform.localPosition.y, transform.localPosition.z);
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.5f);
        seq.Append(transform.DOLocalMoveX(0.0f, 0.2f).SetEase(Ease.OutBack));
    }

    private void RefreshUserData()
    {
        WWWForm form = new WWWForm();
        form.AddField("userid", NetManager.Instance().userData.userid);
        // The coroutine runs on this component, so it stops if this object is disabled or
        // destroyed first.
        StartCoroutine(WebManager.Instance().SendWebRequst(form, "/GetUserInfoService"));
    }

    internal void ResetData()
    {
        // Clears the shared game data and the scoreboard rows, then loads the Hall scene.
        GameData.Instance().ResetData();
        ResetGameEnd();

        //直接切换场景
        SceneManager.LoadScene("Hall");
    }
}
