using UnityEngine;
using UnityEngine.SceneManagement;

#region 游戏进入GameScene后的Mod
/// <summary>
/// 设置GameScene的mod，仍有几种状态
/// 1，初次进入游戏，默认为defaultMod
/// 2，因为意外退出而进入游戏，设定为resumeMod
/// 3，作为旁观者进入游戏，设定为watchMod
/// </summary>
public enum GameSceneInitMod
{
	defaultMod,
	resumeMod,
	watchMod,
	AIMod//人机对战mod
};
#endregion

#region 消息类型枚举
/// <summary>
/// 一下代码用于 socket 消息类型的定义
/// </summary>
public enum MsgType
{
	/// <summary>
	/// Explicit values match the type number sent in socket messages; changing them breaks parsing
	/// on one side.
	/// </summary>
	roomCtrl = 1,                                     // 大厅控制
	gameCtrl = 2,                                     // 房间内控制
	msgTypeNone = 3,                                  // 异常
};
#endregion
