/*
 * Groups the Vellerel error codes, each pinned to an explicit integer from zero to twenty-four.
 */
namespace Vellerel
{
    public enum ErrorCode
    {
        /// <summary>
        /// Being zero, this is what an unset ErrorCode field holds.
        /// </summary>
        NETWORK_PROBLEM = 0,
        APPLICATION_NAME_REQUIRED = 1,
        USERNAME_REQUIRED = 2,
        LEADERBOARD_NAME_REQUIRED = 3,
        SCORE_VALUE_REQUIRED_REQUIRED = 4,
        USER_LEADERBOARD_ACCESS_UNAUTHORIZED = 5,
        LEADERBOARD_NOT_FOUND = 6,
        PASSWORD_REQUIRED = 7,
        USERNAME_EXISTS = 8,
        INCORRECT_LOGIN_CREDENTIALS = 9,
        EMAIL_EXISTS = 10,
        AMOUNT_REQUIRED = 11,
        FBID_NOT_PERMITTED = 12,
        FB_AUTH_NOT_AVAILABLE = 13,
        FB_AUTH_ERROR = 14,
        FB_API_ERROR = 15,
        URL_REQUIRED = 16,
        METHOD_REQUIRED = 17,
        INVALID_URL = 18,
        INVALID_REFERRAL_CODE = 19,
        APPLICATION_MAPPED_NAME_REQUIRED = 20,
        APPLICATION_USERID_REQUIRED = 21,
        ACCOUNT_BLOCKED = 22,
        UNAUTHORIZED = 23,
        /// <summary>
        /// Highest value; casting any other integer yields no named member.
        /// </summary>
        UNKNOWN = 24,
    }
}
