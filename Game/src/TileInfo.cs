using System.Collections.Generic;

/// <summary>
/// One tile,edge key of TileInfoMgr: the tiles and edges that may lie against that edge.
/// </summary>
public class TileInfo
{
    public int nTileID;
    public int nTileEdgeID;
    public List<int> relateTileIDList;
    public List<int> relateTileEdgeIDList;
}
