/*
 * Handles a click on a flag spot of a tile: it asks the parent TileController to place a flag at
 * this transform, then shows the bottom bar's buttons in mode 1.
 */
using UnityEngine;

public class FlagBorderController : MonoBehaviour
{
	public FlagData flagData;
	
	void OnMouseUp()
	{
		if(!GameData.Instance().netControllClickable)
		{
			return;
		}
		
		AudioManager.Instance.PlayEfxSound(AudioType.put_flag);
		TileController tileController = gameObject.GetComponentInParent<TileController>();
		tileController.PlaceFlag(transform);
		
		//显示旋转和放置按钮
		GameObject obj1 = GameObject.Find("Canvas");
		if(obj1)
		{
			GameObject obj2 = GameObject.Find("Canvas/GameBottom");
			GameBottomDlg dlg = obj2.GetComponent<GameBottomDlg>();
			dlg.SetBtnsVisible(true, 1);
		}

	}
}
