/*
 * Talks to a web API through static coroutines that post WWW forms, parse the JSON envelope in
 * ApiResponse and report through callbacks, so callers must run them with StartCoroutine. They
 * share the static user, created in Start, and the cached AppLeaderboard. Requests made before
 * login carry the app secret in the Authorization header, while UpdateUsername and
 * UpdateLeaderboard send the user's session instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Vellerel {
	public class ApiHandler : Singleton<ApiHandler> {
		private const string BASE_URL = "https://dashboard.example/api/";
		private const string LOGIN_URL = BASE_URL + "application/user/login";
		private const string SIGNUP_URL = BASE_URL + "application/user";
		private const string LEADERBOARD_URL = BASE_URL + "application/leaderboard/5";
		private const string UPDATE_URL = BASE_URL + "application/user/update";
		private const string LEADERBOARD_UPDATE_URL = BASE_URL + "application/leaderboard/5/score";

		private const string APP_SECRET = "Bearer YOUR_APP_SECRET";

		private const string KEY_USERNAME = "username";
		private const string KEY_API_TOKEN = "api_token";
		private const string KEY_URL = "url";
		private const string KEY_AMOUNT = "amount";
		private const string KEY_LEADERBOARD_ID = "leaderboard_id";
		private const string KEY_QUEUED_REQUEST_ID = "queued_request_id";
		private const string KEY_METHOD = "method";
		private const string KEY_HEADERS = "headers";
		private const string KEY_DATA = "data";
		private const string KEY_DATA_TYPE = "data_type";
		private const string KEY_SCORE = "score";
		private const string KEY_EMAIL = "email";
		private const string KEY_PASSWORD = "password";
		private const string KEY_FB_ACCESS_TOKEN = "fb_access_token";
		private const string KEY_COUNTRY = "country";
		/// <summary>
		/// Both keys name the same Authorization header, filled with either the app secret or the
		/// session.
		/// </summary>
		private const string KEY_APP_SECRET = "Authorization";
		private const string KEY_SESSION_ID = "Authorization";

		public static User user { get; private set; }
		/// <summary>
		/// Cache of the last fetched leaderboard, also patched in place by UpdateUsername.
		/// </summary>
		public static LeaderboardRank AppLeaderboard = null;

		private void Start() {
			// The user loads from PlayerPrefs; Login, GetLeaderboard and the update methods read
			// it, so Start must have run first.
			if (user == null)
				user = new User();
		}

		public static IEnumerator Register(string username, string email, string pwd, Action OnSuccess, Action<ErrorCode> OnFail = null) {
			WWWForm form = new WWWForm();
			form.AddField(KEY_USERNAME, username);
			// Email and password are sent only when non-empty, while the username always is.
			if (!string.IsNullOrEmpty(email)) {
				form.AddField(KEY_EMAIL, email);
			}
			if (!string.IsNullOrEmpty(pwd)) {
				form.AddField(KEY_PASSWORD, pwd);
			}
			Dictionary<string, string> Headers = new Dictionary<string, string>() {
				{KEY_APP_SECRET,APP_SECRET }
			};
			var www = new WWW(SIGNUP_URL, form.data, Headers);
			yield return www;

			if (www.error != null) {
				OnFail?.Invoke(ErrorCode.NETWORK_PROBLEM);
				yield break;
			}

			var response = JsonConvert.DeserializeObject<ApiResponse<ApiResponseData>>(www.text);
			if (response.status) {
				// Yielding the nested coroutine logs in with the same credentials, so OnSuccess
				// runs only after login succeeds.
				yield return Login(username, pwd, OnSuccess, OnFail);
			}
			else {
				// The first error found on username, then password, then email decides the code,
				// cast from the server's number to ErrorCode.
				if (response.errors.ContainsKey(KEY_USERNAME))
					OnFail?.Invoke((ErrorCode)response.errors[KEY_USERNAME][0].code);
				else if (response.errors.ContainsKey(KEY_PASSWORD))
					OnFail?.Invoke((ErrorCode)response.errors[KEY_PASSWORD][0].code);
				else if (response.errors.ContainsKey(KEY_EMAIL))
					OnFail?.Invoke((ErrorCode)response.errors[KEY_EMAIL][0].code);
				else
					OnFail?.Invoke(ErrorCode.UNKNOWN);
			}
		}

		public static IEnumerator Login(string username, string pwd, Action OnSuccess, Action<ErrorCode> OnFail) {
			WWWForm form = new WWWForm();
			form.AddField(KEY_USERNAME, username);
			// The password field is always present, and is empty when none is given.
			if (string.IsNullOrEmpty(pwd))
				form.AddField(KEY_PASSWORD, string.Empty);
			else
				form.AddField(KEY_PASSWORD, pwd);

			Dictionary<string, string> Headers = new Dictionary<string, string>() {
				{KEY_APP_SECRET,APP_SECRET }
			};
			var www = new WWW(LOGIN_URL, form.data, Headers);
			yield return www;

			if (www.error != null) {
				OnFail?.Invoke(ErrorCode.NETWORK_PROBLEM);
				yield break;
			}

			var response = JsonConvert.DeserializeObject<ApiResponse<ApiResponseData>>(www.text);
			if (response.status) {
				// An empty token leaves the stored session unchanged. The id must be present, and
				// OnSuccess must not be null because it is called unchecked.
				if (!string.IsNullOrEmpty(response.data.api_token))
					user.SessionID = "Bearer " + response.data.api_token;
				user.ID = response.data.id.Value;
				user.Username = response.data.username;
				OnSuccess();
			}
			else {
				// A username error always maps to USERNAME_REQUIRED whatever the server code;
				// OnFail is called unchecked here, so it must be set.
				if (response.errors.ContainsKey(KEY_USERNAME))
					OnFail(ErrorCode.USERNAME_REQUIRED);
				else if (response.errors.ContainsKey(KEY_PASSWORD))
					OnFail((ErrorCode)response.errors[KEY_PASSWORD][0].code);
				else
					OnFail?.Invoke(ErrorCode.UNKNOWN);
			}
		}

		public static IEnumerator GetLeaderboard(Action<LeaderboardRank> OnSuccess, Action<ErrorCode> OnFail) {
			// A cached board with a me entry is handed out at once and the fresh request still
			// runs, so OnSuccess may fire twice.
			if (OnSuccess != null && AppLeaderboard != null && AppLeaderboard.me != null)
				OnSuccess(AppLeaderboard);
			if (!user.IsLoggedIn()) {
				OnFail(ErrorCode.UNAUTHORIZED);
				yield break;
			}

			WWWForm form = new WWWForm();
			form.AddField("app_user_id", user.ID);

			Dictionary<string, string> Headers = new Dictionary<string, string>() {
				{KEY_APP_SECRET,APP_SECRET }
			};
			// A GET request with the user ID in the query string; for example, ID 42 gives
			// leaderboard/5?app_user_id=42.
			var www = new WWW(LEADERBOARD_URL+"?app_user_id="+user.ID, null, Headers);
			yield return www;

			if (www.error != null) {
				OnFail(ErrorCode.NETWORK_PROBLEM);
				yield break;
			}

			var response = JsonConvert.DeserializeObject<ApiResponse<LeaderboardRank>>(www.text);
			if (response.status) {
				AppLeaderboard = response.data;
				if (OnSuccess != null && AppLeaderboard != null)
					OnSuccess(AppLeaderboard);
			}
			else {
				OnFail?.Invoke(ErrorCode.UNKNOWN);
			}
		}

		public static IEnumerator UpdateUsername(string username, Action OnSuccess, Action<ErrorCode> OnFail) {
			WWWForm form = new WWWForm();
			form.AddField(KEY_USERNAME, username);

			Dictionary<string, string> Headers = new Dictionary<string, string>() {
				{KEY_APP_SECRET, user.SessionID}
			};
			var www = new WWW(UPDATE_URL, form.data, Headers);
			yield return www;

			if (www.error != null) {
				Debug.Log(www.error);
				OnFail?.Invoke(ErrorCode.NETWORK_PROBLEM);
				yield break;
			}

			var response = JsonConvert.DeserializeObject<ApiResponse<ApiResponseData>>(www.text);
			if (response.status) {
				user.Username = response.data.username;
				if(AppLeaderboard != null&&AppLeaderboard.me!=null)
					AppLeaderboard.me.appuser.username = user.Username;

				// Rows in the cached board that belong to this user get the new name too, so the
				// shown board matches without a refetch.
				if (AppLeaderboard != null)
				for (int i = 0; i < AppLeaderboard.board.scores.Length; i++) {
					if (AppLeaderboard.board.scores[i].app_user_id == user.ID)
							AppLeaderboard.board.scores[i].appuser.username = user.Username;
				}

				OnSuccess?.Invoke();
			}
			else {
				// Only a username error reaches OnFail; any other failure ends without a callback.
				if (OnFail == null)
					yield break;
				if (response.errors.ContainsKey(KEY_USERNAME))
					OnFail((ErrorCode)response.errors[KEY_USERNAME][0].code);
			}
		}

		public static IEnumerator UpdateLeaderboard( int LeaderboardID, long Score, Action OnSuccess) {
			WWWForm form = new WWWForm();
			form.AddField(KEY_SCORE, Score.ToString());

			Dictionary<string, string> Headers = new Dictionary<string, string>() {
				{KEY_APP_SECRET, user.SessionID}
			};
			// The score goes as a string field. Network errors and failed statuses end silently,
			// so OnSuccess marks only confirmed uploads.
			var www = new WWW(LEADERBOARD_UPDATE_URL, form.data, Headers);
			yield return www;

			if (www.error != null)
				yield break;

			var response = JsonConvert.DeserializeObject<ApiResponse<ApiResponseData>>(www.text);
			if (response.status)
				OnSuccess?.Invoke();
		}
	}
}
