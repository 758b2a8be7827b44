using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One spot of a tile where a flag can go, as TileInfoMgr.InitPosData builds it.
/// </summary>
public class FlagPosInfo
{
    public int tileID;
    //1=temple 2=field 3=road 4=city (FlagPosType)
    public int type;
    //index in TileInfoMgr.flagPosInfoList
    public int sequence;
    public List<int> subEdgeList;
    public List<int> cityOwnGrassSubEdgeList;
    public List<int> grassEdgeTypeList;
    //offset from the tile's centre, in pixels
    public Vector2 pos;
}
