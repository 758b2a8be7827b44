using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 单次下棋记录
/// </summary>
public class RecordData
{
	//登录账号
	public string userid;

	//棋子类型id
	public int tileID;

	//棋子下在的坐标索引
	public int indexX;
	/// <summary>
	/// indexX and indexY are board indices paired with seq, which orders the moves.
	/// </summary>
	public int indexY;

	//下棋的方向，我方正向，我方反向
	public int direct;

	//下棋的第几步
	public int seq;
}
