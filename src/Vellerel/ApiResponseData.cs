/*
 * User data fields bound by name from JSON replies. Nullable ints accept missing values, though
 * Login reads id.Value and so needs an id on success.
 */
namespace Vellerel
{
	internal class ApiResponseData
	{
		public int? id;
		public int? application_id;
		public string api_token;
		public string username;
		public string email;
		public string first_name;
		public string last_name;
		public string gender_string;
		public string referral_code;
		public int reward_pending_referrals;
		public string total_referrals;
		public int? gender;
		public string country;
		public string extra;
		public int? created_at;

		public Score[] scores;
	}
}
