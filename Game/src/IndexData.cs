/*
 * One scored candidate move: the back tile to place on, the direction, the flag position index (-1
 * for none) and its scores.
 */
using UnityEngine;

class IndexData {
    public GameObject placeBackTile;
    public int nPlaceTileDir;
    public int nPlaceFlagIndex;
    public int nCompleteScore;
    public int nUncompleteScore;
    public int nTotalScore;
    public float fEnemyCompleteScore;
    public float fEnemyUncompleteScore;
}
