/*
 * Holds the tracking tokens and their matching event names for AdjustGameUtils: each token
 * constant pairs with a NAME_ constant, and FirePuzzleCompleteEvent indexes the two puzzle arrays
 * by level number.
 */
namespace AdjustGame
{
	public class AdjustGameConstants
	{
		// Adjust event tokens here

		public const string PURCHASE_COMPLETE = "d303di";
		public const string PURCHASE_START = "gf6dco";
		public const string PURCHASE_FAILED = "pynpk9";
		public const string PURCHASE_NOT_VERIFIED = "hak0ig";
		public const string PURCHASE_UNKNOWN = "j7qyfj";

		public const string APP_OPEN = "b5g5j1";
		public const string CUSTOM_DAU = "df3gez";
		public const string CUSTOM_INSTALL = "tbbaao";

		public const string RETURNING_ON_D1 = "iu0vz6";
		public const string RETURNING_ON_D2 = "in8bhy";
		public const string RETURNING_ON_D3 = "qq63cf";
		public const string RETURNING_ON_D7 = "q97kf2";

	    /// <summary>
	    /// Indexed by level minus one for levels 1 to 9, so level 1 reads entry 0 and level 9 reads
	    /// entry 8; FirePuzzleCompleteEvent skips a level whose entry is empty.
	    /// </summary>
	    public static string[] InitialPuzzleComplete = { "75ecx2", "71zft3", "hd2dyb", "s6lc0w", "4xher5", "", "73y48o", "", ""};
	    /// <summary>
	    /// Indexed by level / 5 - 2 for multiples of 5 from 10 to 100, so level 10 reads entry 0
	    /// and level 100 reads entry 18, the last of the 19 entries.
	    /// </summary>
	    public static string[] LaterPuzzleComplete =
	    {
	        "ubupfi", "z2jr9b", "z7tcow", "kllqog", "3ma6pt",
	        "dog1i9", "i1tegk", "sgnnd8", "boaknn", "hlbcjg",
	        "e37lsi", "7qaewq", "iap1dz", "kjbbhs", "x3tshj",
	        "f9giql", "ihnwa0", "6ur82a", "wxynyj"
	    };

	    // event name tokens

	    public const string NAME_APP_OPEN = "app_open";
		public const string NAME_CUSTOM_INSTALL = "custom_install_event";
		public const string NAME_CUSTOM_DAU = "custom_dau_event";

		public const string NAME_RETURNING_ON_D1 = "d1_retained_user";
		public const string NAME_RETURNING_ON_D2 = "d2_retained_user";
		public const string NAME_RETURNING_ON_D3 = "d3_retained_user";
		public const string NAME_RETURNING_ON_D7 = "d7_retained_user";
		/// <summary>
		/// The {0} is filled with the completed level number, so level 35 gives puzzle_35_complete.
		/// </summary>
		public const string NAME_PUZZLE_COMPLETE = "puzzle_{0}_complete";

		public const string NAME_PURCHASE_COMPLETE = "purchase_complete";
		public const string NAME_PURCHASE_START = "purchase_start";
		public const string NAME_PURCHASE_FAILED = "purchase_failed";
		public const string NAME_PURCHASE_NOT_VERIFIED = "purchase_not_verified";
		public const string NAME_PURCHASE_UNKNOWN = "purchase_unknown";
	}
}
