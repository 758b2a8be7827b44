/*
 * Holds a game-end message with its type, action, winner, count and per-player scores. SortList
 * orders the scores from highest to lowest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MsgGameEnd
{
	public int msgType;
	public string action;
	public string winner;
	public int count;
	public List<ScoreData> data;

	public MsgGameEnd()
	{
		data = new List<ScoreData>();
	}

	public class ScoreData
	{
		public string userid;
		public string url;
		public int score;

		public ScoreData()
		{

		}

		public ScoreData(string name,string strUrl,int score)
		{
			userid = name;
			url = strUrl;
			this.score = score;
		}
	}

	public void SortList()
	{
		data.Sort(Compare);
	}

	private static int Compare(ScoreData a,ScoreData b)
	{
		// Negating CompareTo reverses the order. For scores 3 and 7, CompareTo gives -1 and the
		// negation gives 1, so 7 sorts before 3.
		return -a.score.CompareTo(b.score);
	}
}
