using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Vellerel {
	/// <summary>
	/// Holds the player's account and per-board scores, restoring them from PlayerPrefs on
	/// construction and saving username, ID and session whenever they are set. score is the latest
	/// local value per board, and ServerScore is the last value the server accepted; SetScore
	/// uploads only when the two differ.
	/// </summary>
	public class User {
		private string username;
		private int id;
		private string sessionId;

		internal Dictionary<int, long> score;
		public Dictionary<int, long> ServerScore;

		internal User() {
			// A missing username or session loads as null, and IsLoggedIn treats a null session as
			// logged out.
			username = PlayerPrefs.GetString(VellerelConstants.KEY_USERNAME, null);
			sessionId = PlayerPrefs.GetString(VellerelConstants.KEY_SESSION, null);
			ID = PlayerPrefs.GetInt(VellerelConstants.KEY_USER_ID, 0);

			if (PlayerPrefs.HasKey(VellerelConstants.KEY_SCORE))
				score = JsonConvert.DeserializeObject<Dictionary<int, long>>(PlayerPrefs.GetString(VellerelConstants.KEY_SCORE));
			else
				score = new Dictionary<int, long>();

			if (PlayerPrefs.HasKey(VellerelConstants.KEY_SERVER_SCORE))
				ServerScore = JsonConvert.DeserializeObject<Dictionary<int, long>>(PlayerPrefs.GetString(VellerelConstants.KEY_SERVER_SCORE));
			else
				ServerScore = new Dictionary<int, long>();
		}

		public bool IsLoggedIn() {
			return !string.IsNullOrEmpty(sessionId);
		}

		public string Username {
			get { return username; }
			internal set {
				if (string.IsNullOrEmpty(value))
					username = string.Empty;
				else
					username = value;
				PlayerPrefs.SetString(VellerelConstants.KEY_USERNAME, username);
			}
		}

		public int ID
		{
			get { return id; }
			internal set {
				id = value;
				PlayerPrefs.SetInt(VellerelConstants.KEY_USER_ID, id);
			}
		}

		internal string SessionID {
			get { return sessionId; }
			set {
				PlayerPrefs.SetString(VellerelConstants.KEY_SESSION, value);
				sessionId = value;
			}
		}

		public void SetScore(int ScoreBoard,long Score, Action OnSuccess=null) {
			// score changes only in memory here.
			if (!score.ContainsKey(ScoreBoard))
				score.Add(ScoreBoard, 0);
			score[ScoreBoard] = Score;
			// With ServerScore[5] at 100, SetScore(5, 100) sends nothing, while SetScore(5, 120)
			// uploads and on success stores 120 and saves the dictionary as JSON. A new board gets
			// a 0 placeholder until then.
			if (!ServerScore.ContainsKey(ScoreBoard) || ServerScore[ScoreBoard] != Score) {
				if (!ServerScore.ContainsKey(ScoreBoard))
					ServerScore.Add(ScoreBoard, 0);

				ApiHandler.Instance.StartCoroutine(ApiHandler.UpdateLeaderboard(ScoreBoard,Score, delegate () {
					ServerScore[ScoreBoard] = Score;
					PlayerPrefs.SetString(VellerelConstants.KEY_SERVER_SCORE, JsonConvert.SerializeObject(ServerScore));

					if (OnSuccess != null)
						OnSuccess();
				}));
			}
		}
	}
}
