
/*
 * Holds the achievement ID strings for reaching levels 2 through 6 as compile-time constants, so
 * each value is copied into any code that refers to it.
 */
namespace PelriTor.GoogleAPI
{
	public static class GoogleSDKConstant
	{
		public const string achievement_reach_level_2 = "ACHIEVEMENT_ID_REACH_LEVEL_2";
		public const string achievement_reach_level_3 = "ACHIEVEMENT_ID_REACH_LEVEL_3";
		public const string achievement_reach_level_4 = "ACHIEVEMENT_ID_REACH_LEVEL_4";
		public const string achievement_reach_level_5 = "ACHIEVEMENT_ID_REACH_LEVEL_5";
		public const string achievement_reach_level_6 = "ACHIEVEMENT_ID_REACH_LEVEL_6";
	}

}
