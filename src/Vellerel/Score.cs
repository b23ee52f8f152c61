/*
 * Leaderboard rows; appuser starts non-null so the name can be set even when the JSON omits it.
 */
namespace Vellerel
{
	public class NonPersistentUser {
		public string username;
	}

	public class Score {
		public long score;
		public int application_id;
		public int app_user_id;
		public int modified_at;
		public int leaderboard_id;
		public NonPersistentUser appuser = new NonPersistentUser();

		public int rank;
	}
}
