/*
 * A leaderboard reply: the board plus the player's own entry, me.
 */
namespace Vellerel
{
	public class LeaderboardRank {
		public Leaderboard board;
		public Score me;
	}
}
