using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game against the computer, played through the Game scene as the host builds it.
/// </summary>
[Collection("engine")]
public class AiGameTests
{
    static TilesMgr Mgr { get { return GameObject.Find("TileRoot").GetComponent<TilesMgr>(); } }

    static string TextAt(string path)
    {
        return HostShell.Lookup(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    static HostShell Start(string mode, params string[] args)
    {
        Engine.Reset();
        // The fixed seed makes every random draw repeat from run to run, so the counts asserted
        // below stay stable.
        Random.InitState(7);
        HostShell shell = new HostShell(TextWriter.Null);
        List<string> all = new List<string> { mode };
        all.AddRange(args);
        shell.Start(all.ToArray());
        return shell;
    }

    [Fact]
    public void AWholeGameAgainstTheComputerEndsInTheRanking()
    {
        HostShell shell = Start("ai", "Tom");
        Assert.Equal("Tom", TextAt("Canvas/GameTop/ImageBg/Player/PlayerInfo0/TextName"));
        Assert.Equal("AI", TextAt("Canvas/GameTop/ImageBg/Player/PlayerInfo1/TextName"));
        Assert.Equal("70", TextAt("Canvas/GameBottom/TileLeftCount"));
        Assert.Equal("7/7", TextAt("Canvas/GameBottom/FlagLeftCount"));

        GameObject end = HostShell.Lookup("Canvas/GameEnd");
        int turns = 0, flags = 0;
        // The 200-turn cap stops a game that never shows the end panel from hanging the test.
        while (!end.activeSelf && turns < 200)
        {
            TilesMgr tm = Mgr;
            // The input is locked, no back tile is left, or a tile is still in hand, so it is not
            // the player's move yet.
            if (!GameData.Instance().netControllClickable || tm.GetBackTileList().Count == 0 || tm.NewTile != null)
            {
                shell.Wait(0.5f);
                continue;
            }
            turns++;
            Vector3 p = tm.GetBackTileList()[0].transform.position;
            shell.Click(p.x, p.y);
            Assert.NotNull(tm.NewTile);
            Assert.True(HostShell.Lookup("Canvas/GameBottom/ButtonOK").activeSelf);
            shell.Send("Canvas/GameBottom", "OnClick_OK", null);
            shell.Wait(0.5f);
            // Cancel shows only when the placement enters the flag step; otherwise the first OK
            // ended the turn.
            if (HostShell.Lookup("Canvas/GameBottom/ButtonCancel").activeSelf)
            {
                FlagBorderController border = tm.NewTile.GetComponentInChildren<FlagBorderController>();
                Vector3 b = border.transform.position;
                shell.Click(b.x, b.y);
                Assert.NotNull(tm.NewTile.GetComponent<TileController>().GetFlag());
                flags++;
                shell.Send("Canvas/GameBottom", "OnClick_OK", null);
                shell.Wait(0.5f);
            }
        }
        shell.Wait(3);
        Assert.True(end.activeSelf);
        Assert.Equal(0, Engine.ExceptionCount);
        // The player gets roughly half of the 70 tiles, since the computer takes the other half.
        Assert.True(turns >= 30 && flags > 0);
        List<Player> players = GameData.Instance().playerList;
        int best = Mathf.Max(players[0].score, players[1].score);
        for (int i = 0; i < 2; i++)
        {
            Transform row = end.transform.Find("ImageBg/ScoreGrid/playerScore" + i);
            string name = row.Find("TextName").GetComponent<UnityEngine.UI.Text>().text;
            // Rows are matched by name because the ranking need not follow playerList order.
            Player p = players.Find(x => x.name == name);
            Assert.Equal(p.score.ToString(), row.Find("TextScore").GetComponent<UnityEngine.UI.Text>().text);
            // Every row that equals the best score gets a cup, so a tie shows two.
            Assert.Equal(p.score == best, row.Find("ImageCup").gameObject.activeSelf);
        }
    }
}
