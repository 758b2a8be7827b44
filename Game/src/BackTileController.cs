/*
 * Marks an empty grid cell where a tile can go. A click on it places the pending tile there
 * through the TilesMgr on the TileRoot object, handing over the cell index from SetIndex and the
 * relation info from SetRelateTileInfo. The camera is then moved.
 */
using System.Collections.Generic;
using UnityEngine;
    
public class BackTileController : MonoBehaviour
{
	private int indexX;
	private int indexY;
	
	private int relateTileID;
	private int relateTileEdgeID;
	private int relateTileDirect;
	public List<int> relateTileEdgeList;

	void Awake()
	{
		relateTileEdgeList = new List<int>();
	}
	
	/// <summary>
	/// Copies the ints into the list made in Awake, so Awake must have run first, and later changes
	/// to the caller's list are not seen. Entries are appended to any already there.
	/// </summary>
	public void SetRelateTileInfo(int tileID, int tileEdgeID, int tileDirect, List<int> tileEdgeList)
	{
		relateTileID = tileID;
		relateTileEdgeID = tileEdgeID;
		relateTileDirect = tileDirect;
		for (int i = 0; i < tileEdgeList.Count; i++)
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
	
	void OnMouseUp()
	{
		if(!GameData.Instance().netControllClickable)
		{
			return;
		}
		
		if (GameData.Instance().IsPointerOverUI())
        {
           return;
        }

		AudioManager.Instance.PlayEfxSound(AudioType.put_tile);
		PlaceNewTile();
	}
	
	public void PlaceNewTile()
	{
		GameObject obj0 = GameObject.Find("TileRoot");
		if(obj0)
		{
			TilesMgr tm = obj0.GetComponent<TilesMgr>();
			if(tm)
			{
				TileController tc = null;
				// With no pending tile, one is created at this cell and the buttons are shown in
				// mode 0. Otherwise the existing pending tile is only moved here and given this
				// cell's index and relation info, so repeated clicks shift one pending tile
				// between cells.
				if(!tm.NewTile)
				{
					tm.AddTile(gameObject);
					
					tc = tm.NewTile.GetComponent<TileController>();
					tc.SetIndex(indexX, indexY);
					
					tc.SetRelateTileInfo(tm.GetCurTileID(), relateTileID, relateTileEdgeID, relateTileDirect, relateTileEdgeList);
					tc.RotateTile();
					
					//显示旋转和放置按钮
					GameObject obj1 = GameObject.Find("Canvas/GameBottom");
					GameBottomDlg dlg = obj1.GetComponent<GameBottomDlg>();
					dlg.SetBtnsVisible(true, 0);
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
