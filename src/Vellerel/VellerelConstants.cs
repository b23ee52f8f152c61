/*
 * PlayerPrefs key names used by User, plus plain data classes for JSON replies about countries,
 * transactions and leaderboards.
 */
namespace Vellerel
{
	class VellerelConstants
	{
		/// <summary>
		/// These strings are the storage keys, so changing one means values saved under the old key
		/// are no longer found.
		/// </summary>
		public const string KEY_USERNAME = "TC_UNAME";
		public const string KEY_EMAIL = "TC_EMAIL";
		public const string KEY_USER_ID = "TC_USER_ID";
		public const string KEY_SESSION = "TC_SESSION";
		public const string KEY_COUNTRY = "TC_COUNTRY";
		public const string KEY_REFERRAL = "TC_REFERRAL";
		public const string KEY_COUNTRIES = "TC_COUNTRIES";
		public const string KEY_SCORE = "TC_SCORE";
		public const string KEY_SERVER_SCORE = "TC_SERVER_SCORE";
		public const string KEY_EXTRAS = "TC_EXTRAS";
		public const string KEY_FB_TOKEN = "TC_FB_TOKEN";
		public const string KEY_TRANSACTION_HISTORY = "TC_TRANSACTION_HOSTORY";
	}

	public class Country {
		public int id;
		public string name;
	}

	public class APIResponseCountries {
		public Country[] data;
	}

	public class UserTransaction {
		public int id;
		public int application_id;
		public int app_user_id;
		public float amount;
		public double updated_at;
		public int status;
		public string status_str;
		public double request_time;
	}

	public class Leaderboard {
		public int id;
		public int application_id;
		public string name;
		/// <summary>
		/// UpdateUsername scans these rows to rename the player's own entries in the cached board.
		/// </summary>
		public Score[] scores;
	}
}
