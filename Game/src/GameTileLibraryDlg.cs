/*
 * Shows the full-screen tile library during play. Each OnEnable switches to portrait, writes the
 * remaining-tile counter, fills 24 cards with remaining-over-total counts, and resizes the grid to
 * fit. OnDisable restores the previous orientation. OnClick_Return hides the panel and reactivates
 * GameTop, GameBottom and the tile root.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTileLibraryDlg : MonoBehaviour
{
    public Transform tileRoot;
    [SerializeField]
    private GridLayoutGroup cardContent;
    
    // refresh gridlayout spacing, cellSize
    private void RefreshTileLib()
    {
        var rectSize = GetComponent<RectTransform>().rect.size;
        // The usable width is the panel width, capped at 0.7 of its height.
        var totalW = rectSize.x <= rectSize.y * 0.7 ? rectSize.x : rectSize.y * 0.7f;
        // Cards get 80% of that width and the rest is split between the gaps; for example, width
        // 700 with 5 columns of 100 gives (560 - 500) / 4 = 15.
        var restW = totalW * 0.8f - cardContent.constraintCount * cardContent.cellSize.x;
        var space = restW / (cardContent.constraintCount - 1);

        // Shrinks the cells by 10% per pass until each gap is at least 5 units; vertical spacing
        // is 0.7 of horizontal.
        while (space < 5f)
        {
            cardContent.cellSize = cardContent.cellSize * 0.9f;
            restW = totalW * 0.8f - cardContent.constraintCount * cardContent.cellSize.x;
            space = restW / (cardContent.constraintCount - 1);
        }

        cardContent.spacing = new Vector2(space, space * 0.7f);
    }

    private void OnEnable()
    {
        SysInfo.SetScreenOrientation(ScreenOrientation.Portrait);
        RefreshTotal();
        RefreshTilesCount();
        RefreshTileLib();
    }

    private void OnDisable()
    {
        SysInfo.SetLastScreenOrientation();
    }
    
    //refresh round/72
    private void RefreshTotal()
    {
        int roundIndex = 0;

        // AI mode reads the index from TilesMgr minus one; other modes use the index last received
        // from the network.
        if (GameData.Instance().runMode == RunMode.AI)
        {
            GameObject tileroot = GameObject.Find("TileRoot");
            if (tileroot != null)
            {
                TilesMgr tileMgr = tileroot.GetComponent<TilesMgr>();
                roundIndex = tileMgr.GetCurTileIndex() - 1;
            }
        }
        else
        {
            roundIndex = NetManager.Instance().netRecvMsg.GetNetRecvTileIndex();
        }

        Transform trans = transform.Find("ImageTop/Number");
        Text text = trans.GetComponent<Text>();

        // For example, index 10 shows "60/72".
        text.text = string.Format("{0}/72", 70 - roundIndex);
    }

    //refresh count
    private void RefreshTilesCount()
    {
        string textPath;
        string imgPath;
        Text text;
        Image img;

        //刷新卡片显示
        for (int i = 0; i < 24; ++i)
        {
            //从0起
            var usedCount = GameData.Instance().usedTileIDArray[i];
            int allCount = GameData.Instance().tileInfoMgr.tileCountArray[i];

            //睁眼地块比坐标表多1个，但不会同时出现
            if (i == 3)
            {
                ++allCount;
            }

            //刷新卡片库
            textPath = string.Format("CardContent/CardInfo ({0})/Text", i);
            imgPath = string.Format("CardContent/CardInfo ({0})/Image", i);
            text = transform.Find(textPath).GetComponent<Text>();
            img = transform.Find(imgPath).GetComponent<Image>();

            // A negative remainder shows as 0; an exhausted card gets a red count and an image
            // greyed to half brightness. For example, 4 total and 4 used gives a red "0/4".
            int restCount = allCount - usedCount;

            //剩余数量
            string strCount = string.Format("{0}/{1}", restCount < 0 ? 0 : restCount, allCount);

            if (allCount - usedCount > 0)
            {
                text.text = strCount;
                img.color = Color.white;
            } 
            else
            {
                //red
                text.text = "<color=#ff0000ff>" + strCount + "</color>";
                img.color = new Color(0.5f, 0.5f, 0.5f, 1);
            }
        }
    }

    //隐藏top和bottom
    private void SetGameTopAndBottomVisible(bool visible)
    {
        Transform canvas = GameObject.Find("Canvas").transform;
        Transform trans = canvas.Find("GameTop");
        trans.gameObject.SetActive(visible);
        trans = canvas.Find("GameBottom");
        trans.gameObject.SetActive(visible);
    }
    
    //tileroot
    private void SetTileRootVisible(bool visible)
    {
        tileRoot.gameObject.SetActive(visible);
    }

    public void OnClick_Return()
    {
        // Deactivating triggers OnDisable, which restores the orientation before the game views
        // are shown again.
        gameObject.SetActive(false);
        SetGameTopAndBottomVisible(true);
        SetTileRootVisible(true);
    }
}
