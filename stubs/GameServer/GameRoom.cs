// Stand-in for the game's server: one game room's state (seats, deck, records, current round).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public class GameRoom
    {
        public int roomid;
        public string roomname;
        public int limitNum;
        //seats in join order; the order gives the flag colours
        public List<string> players = new List<string>();
        //users that asked to watch (CanJoinService watch=1)
        public HashSet<string> watchers = new HashSet<string>();
        //occupants the room's presence shows
        public HashSet<string> present = new HashSet<string>();
        //users sent the game since their last arrival
        public HashSet<string> stateSent = new HashSet<string>();
        public bool playing;
        public bool ended;
        public List<int> deck = new List<int>();
        public List<RecordData> records = new List<RecordData>();
        public int turn;
        public string curUserid = string.Empty;
        public int curTileIndex = -1;
        public int curTileID = -1;
        public XMPP.XMPPRoom muc;

        public bool IsPlayer(string userid)
        {
            return players.Contains(userid);
        }

        /// <summary>
        /// The deck from TileInfoMgr.tileCountArray (the start tile is already down), shuffled.
        /// </summary>
        public void Deal(Random random)
        {
            deck.Clear();
            int[] counts = new TileInfoMgr().tileCountArray;
            for (int i = 0; i < counts.Length; i++)
            {
                for (int j = 0; j < counts[i]; j++)
                {
                    deck.Add(i);
                }
            }
            for (int i = deck.Count - 1; i > 0; i--)
            {
                int k = random.Next(i + 1);
                int t = deck[i];
                deck[i] = deck[k];
                deck[k] = t;
            }
            records.Clear();
            playing = true;
            ended = false;
            turn = 0;
            SetRound(0);
        }

        void SetRound(int tileIndex)
        {
            curTileIndex = tileIndex;
            curTileID = tileIndex < deck.Count ? deck[tileIndex] : -1;
            curUserid = players[turn];
        }

        /// <summary>
        /// Takes the acting player's placement of the current card and moves on to the next card
        /// and player; false when it is not that player's card.
        /// </summary>
        public bool Place(RecordData record)
        {
            if (!playing || curTileID == -1 || record.userid != curUserid || record.tileID != curTileID)
            {
                return false;
            }
            records.Add(record);
            turn = (turn + 1) % players.Count;
            SetRound(curTileIndex + 1);
            return true;
        }

        /// <summary>
        /// Ranks the reported scores: the highest score wins (ties share the win).
        /// </summary>
        public MsgGameEnd Rank(MsgGameEnd report)
        {
            MsgGameEnd result = new MsgGameEnd();
            result.msgType = (int)MsgType.gameCtrl;
            result.action = "GameEnd";
            int maxScore = int.MinValue;
            foreach (MsgGameEnd.ScoreData d in report.data)
            {
                if (!players.Contains(d.userid))
                {
                    continue;
                }
                result.data.Add(new MsgGameEnd.ScoreData(d.userid, d.url, d.score));
                maxScore = Math.Max(maxScore, d.score);
            }
            result.SortList();
            List<string> winners = new List<string>();
            foreach (MsgGameEnd.ScoreData d in result.data)
            {
                if (d.score == maxScore)
                {
                    winners.Add(d.userid);
                }
            }
            result.winner = string.Join(",", winners);
            result.count = result.data.Count;
            playing = false;
            ended = true;
            return result;
        }

        public void Reset()
        {
            players.Clear();
            stateSent.Clear();
            records.Clear();
            playing = false;
            ended = false;
            curTileIndex = -1;
            curTileID = -1;
        }
    }
}
