/*
 * Marks an empty board cell where the pending tile may go. A completed click plays the placement
 * sound and calls PlaceNewTile. PlaceNewTile creates the pending tile through TilesMgr on the
 * first placement, or moves the existing one. It then gives the tile this cell's index and
 * neighbour data, rotates it and moves the camera.
 */
using UnityEngine;
using System.Collections.Generic;

public class CCS_BackTileController : MonoBehaviour {   

    private int indexX;
    private int indexY;
    private int relateTileID;
    private int relateTileEdgeID;
    private int relateTileDirect;
    public List<int> relateTileEdgeList;
    /// <summary>
    /// Set by OnMouseExit and cleared by OnMouseDown, so OnMouseUp acts only when the pointer
    /// stayed on this cell since the press.
    /// </summary>
    bool bMouseExit;
    void Awake()
    {
        relateTileEdgeList = new List<int>();
    }

    /// <summary>
    /// Appends to relateTileEdgeList without clearing it, so repeated calls accumulate entries.
    /// </summary>
    public void SetRelateTileInfo(int tileID, int tileEdgeID, int tileDirect, List<int> tileEdgeList)
    {
        relateTileID = tileID;
        relateTileEdgeID = tileEdgeID;
        relateTileDirect = tileDirect;
        for (int i = 0; i < tileEdgeList.Count; ++i)
        {
            relateTileEdgeList.Add(tileEdgeList[i]);
        }
    }

    public void SetIndex(int x, int y)
    {
        indexX = x;
        indexY = y;
    }

    public int GetIndexX()
    {
        return indexX;
    }

    public int GetIndexY()
    {
        return indexY;
    }

    void OnMouseExit()
    {
        bMouseExit = true;
    }

    void OnMouseDown()
    {
        bMouseExit = false;
    }

    void OnMouseUp()
    {
        // Clicks are ignored while network input is disabled or the pointer is over UI.
        if (GameData.Instance().netControllClickable == false)
        {
            return;
        }
        if (GameData.Instance().IsPointerOverUI() == true)
        {
            return;
        }
        if (bMouseExit == true)
        {
            return;
        }
        AudioManager.Instance.PlayEfxSound(AudioType.put_tile);

        PlaceNewTile();
    }
    public void PlaceNewTile()
    {
        GameObject go = GameObject.Find("TileRoot");
        if (go)
        {
            TilesMgr tm = go.GetComponent<TilesMgr>();
            if (tm)
            {
                TileController tc = null;
                // Only the first placement shows the bottom dialog's buttons; later calls just
                // move the existing tile.
                if (!tm.NewTile)
                {
                    tm.AddTile(gameObject);
                    tc = tm.NewTile.GetComponent<TileController>();
                    tc.SetIndex(indexX, indexY);
                    tc.SetRelateTileInfo(tm.GetCurTileID(), relateTileID, relateTileEdgeID, relateTileDirect, relateTileEdgeList);
                    tc.RotateTile();
                    GameObject tmpGo = GameObject.Find("Canvas/GameBottom");
                    GameBottomDlg dlg = tmpGo.GetComponent<GameBottomDlg>();
                    dlg.SetBtnsVisible(true,0);
                }
                else
                {
                    tm.ResetNewTilePos(transform.position);
                    tc = tm.NewTile.GetComponent<TileController>();
                    tc.SetIndex(indexX, indexY);
                    tc.SetRelateTileInfo(tm.GetCurTileID(), relateTileID, relateTileEdgeID, relateTileDirect, relateTileEdgeList);
                    tc.RotateTile();
                }
                tm.MoveCamera();
            }
        }
    }
}
