using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The rules the games rest on, on boards built the way a replayed or relayed record puts its tile
/// (GameData.PlayRecordData). Players "a" (Blue) and "b" (Purple).
/// </summary>
[Collection("engine")]
public class RulesTests
{
    HostShell shell;
    TilesMgr tm;

    public RulesTests()
    {
        shell = LoadRecordedGame(TextWriter.Null, new[] { "a", "b" });
        tm = GameObject.Find("TileRoot").GetComponent<TilesMgr>();
    }

    /// <summary>
    /// Loads the Game scene of an online game (RunMode.Net) as user "a", with these members in
    /// seat order and these records replayed.
    /// </summary>
    internal static HostShell LoadRecordedGame(TextWriter output, string[] members, params RecordData[] records)
    {
        Engine.Reset();
        UserData u = NetManager.Instance().userData;
        u.userid = u.nickname = "a";
        u.ResetAllRecordData();
        u.roomMemberDataList.Clear();
        foreach (string m in members)
        {
            u.roomMemberDataList.Add(new RoomMemberData { userid = m, nickName = m });
        }
        u.recordDataList.AddRange(records);
        GameData.Instance().runMode = RunMode.Net;
        HostShell shell = new HostShell(output);
        SceneManager.LoadScene("Game");
        shell.Frames(2);
        return shell;
    }

    void Play(string user, int tileID, int x, int y, int direct, int seq = -1)
    {
        NetManager.Instance().userData.recordDataList.Add(new RecordData { userid = user, tileID = tileID, indexX = x, indexY = y, direct = direct, seq = seq });
        GameData.Instance().PlayRecordData();
        Assert.NotNull(tm.GetTile(x, y));
        shell.Wait(6);
        Assert.True(Engine.ExceptionCount == 0, "" + Engine.LastException);
    }

    int Score(int player)
    {
        return GameData.Instance().playerList[player].score;
    }

    List<string> BackTiles()
    {
        List<string> list = new List<string>();
        foreach (GameObject go in tm.GetBackTileList())
        {
            BackTileController bt = go.GetComponent<BackTileController>();
            list.Add(bt.GetIndexX() + "," + bt.GetIndexY());
        }
        list.Sort();
        return list;
    }

    [Fact]
    public void BackTilesAppearOnlyWhereTheDrawnTileFits()
    {
        // start tile: city north, road west-east, field south
        tm.Net_GameBeginRound(8);   // two cities, no road
        Assert.Equal(new List<string> { "0,-1", "0,1" }, BackTiles());
        tm.GetBackTile(0, 1).PlaceNewTile();
        tm.CalcLastRoundData();
        Assert.Empty(tm.GetBackTileList());
        tm.Net_GameBeginRound(23);  // crossroads: only against the start tile's road
        Assert.Equal(new List<string> { "-1,0", "1,0" }, BackTiles());
    }

    [Fact]
    public void RotationCyclesThroughTheFittingOrientationsOnly()
    {
        tm.Net_GameBeginRound(8);
        tm.GetBackTile(0, 1).PlaceNewTile();
        TileController tc = tm.NewTile.GetComponent<TileController>();
        Assert.Equal(2, tc.GetRotateCount());
        List<int> seen = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            seen.Add(tc.GetDirect());
            tc.RotateTile();
        }
        // a city must face the start tile's city: own edge 0 turned once, or own edge 3 turned twice
        Assert.Equal(seen[0], seen[2]);
        Assert.Equal(seen[1], seen[3]);
        seen.Sort();
        Assert.Equal(new List<int> { 1, 1, 2, 2 }, seen);
    }

    [Fact]
    public void AFlagCannotGoOnAFeatureThatIsTaken()
    {
        Play("a", 5, 0, 1, 1, 14);            // Blue on the city going north from the start tile
        tm.Net_GameBeginRound(4);
        tm.GetBackTile(0, 2).PlaceNewTile();  // the cap closes that city
        TileController tc = tm.NewTile.GetComponent<TileController>();
        List<int> spots = tc.GetAllSuitFlagBorderIndex(new List<int>());
        List<int> types = spots.ConvertAll(i => tc.allFlagPosInfoList[i].type);
        Assert.Equal(new List<int> { (int)FlagPosType.Grass }, types);
    }

    [Fact]
    public void ACompletedCityScoresTwicePerTileWithItsBonusAndTheFlagReturns()
    {
        Play("a", 5, 0, 1, 1, 14);
        Assert.Equal(6, tm.GetRemainFlagCount(FlagColor.Blue));
        Play("b", 4, 0, 2, 2);
        // 3 tiles + 1 bonus tile (5), doubled
        Assert.Equal(8, Score(0));
        Assert.Equal(0, Score(1));
        Assert.Equal(7, tm.GetRemainFlagCount(FlagColor.Blue));
        Assert.Null(tm.GetTile(0, 1).GetFlag());
        Assert.Equal("8", HostShell.Lookup("Canvas/GameTop/ImageBg/Player/PlayerInfo0/TextScore").GetComponent<UnityEngine.UI.Text>().text);
    }

    // road: (-1,0) temple end, (0,0) start, (1,0) bend south, (1,-1) bend west, (0,-1) junction end
    void JoinTwoRoads(int closingSeq)
    {
        Play("a", 21, 1, 0, 0, 68);   // Blue on the start tile's road
        Play("b", 22, 0, -1, 0, 74);  // Purple on a road of its own
        Play("a", 21, 1, -1, 3);      // joins the two
        Assert.Equal(0, Score(0) + Score(1));
        Play("a", 0, -1, 0, 1, closingSeq);
    }

    [Fact]
    public void TiedColoursOnACompletedRoadBothScore()
    {
        JoinTwoRoads(-1);
        Assert.Equal(5, Score(0));
        Assert.Equal(5, Score(1));
    }

    [Fact]
    public void TheColourWithMoreFlagsTakesTheRoad()
    {
        JoinTwoRoads(2);              // a second Blue flag on the closing tile's road
        Assert.Equal(5, Score(0));
        Assert.Equal(0, Score(1));
        Assert.Equal(7, tm.GetRemainFlagCount(FlagColor.Purple));
    }

    [Fact]
    public void TheFinalRoundScoresOpenFeaturesAndFieldsByCompletedCities()
    {
        Play("a", 5, 0, 1, 1, 14);    // Blue city
        Play("b", 4, 0, 2, 2, 10);    // closes it (Blue 8); Purple on the field beside it
        Play("a", 0, -1, 0, 1, 0);    // Blue temple, 3 tiles around it at the end
        while (tm.GetCurTileIndex() < 70)
        {
            tm.Net_PlusCurTileIndex();
        }
        Play("b", 20, 1, 0, 0, 65);   // last tile: Purple on the open road of 3 tiles
        Assert.Equal(8 + 3, Score(0));
        Assert.Equal(3 + 3, Score(1));
    }

    [Fact]
    public void TheComputerTakesTheBestScoringMove()
    {
        Play("a", 5, 0, 1, 1);        // an open city, no flag on it
        tm.Net_GameBeginRound(4);     // the computer draws its cap
        AI.Instance().PutDownTileAndFlag();
        TileController tc = tm.GetTile(0, 2);
        Assert.NotNull(tc);
        Assert.Equal(FlagColor.Purple, tc.GetPlacedFlagDataFlagColor());
        Assert.Equal(11, tc.GetPlacedFlagDataSequence());
        shell.Wait(6);
        Assert.Equal(8, Score(1));
    }

    [Fact]
    public void EqualScoresShareARankAndTheWinnerGetsTheCup()
    {
        GameObject end = HostShell.Lookup("Canvas/GameEnd");
        end.SetActive(true);
        end.GetComponent<GameEndDlg>().RefreshScore(new List<string> { "a" }, new List<string> { "a", "b", "c", "d" },
            new List<string> { "", "", "", "" }, new List<int> { 30, 20, 20, 10 });
        List<string> ranks = new List<string>();
        for (int i = 0; i < 4; i++)
        {
            Transform row = end.transform.Find("ImageBg/ScoreGrid/playerScore" + i);
            Assert.Equal(i == 0, row.Find("ImageCup").gameObject.activeSelf);
            if (i > 0)
            {
                ranks.Add(row.Find("ImageRank").GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
            }
        }
        Assert.Equal(new List<string> { "2", "2", "4" }, ranks);
        Assert.False(end.transform.Find("ImageBg/ScoreGrid/playerScore4").gameObject.activeSelf);
    }
}
