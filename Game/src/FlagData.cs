/*
 * Cached data for one captured flag: its colour, the tile and spot holding it, the captured tiles
 * and the score. New instances start Red, with score zero and an empty tile list.
 */
using System.Collections.Generic;

public class TileFlagData
{
    public TileController tc;
    public FlagPosInfo flagPosInfo;
}

//占领旗帜的相关信息，为了减少重复计算，缓存各种数据
public class FlagData
{
    public FlagColor flagColor;
    public TileFlagData tileFlagData;       //占领flag玩家所下的意旗帜对应的瓦片，和对应的旗帜的位置
    public List<TileController> tileList;     //占领的瓦片的列表
    public int score;                       
    public int scoreStatus;                 //该旗帜边处于开启还是关闭状态

    public FlagData()
    {
        score = 0;
        scoreStatus = 0;
        flagColor = FlagColor.Red;
        tileList = new List<TileController>();
    }
}
