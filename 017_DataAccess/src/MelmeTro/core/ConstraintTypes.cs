/*
 * Defines named bit flags for kinds of constraint, each flag a distinct power of two so several
 * can be combined with bitwise OR and tested with AND, plus a display string for each flag.
 */
namespace MelmeTro.core
{
	public class ConstraintTypes
	{
		/// <summary>
		/// Every one of the 32 bits is set, so ALL &amp; DELETE gives 16, covering each flag below.
		/// </summary>
		public static readonly uint ALL = uint.MaxValue;

		/// <summary>
		/// Flags run from 1 to 4096, using the low thirteen bits; INSERT | UPDATE gives 6.
		/// </summary>
		public static readonly uint DDL = 1u;

		public static readonly uint INSERT = 2u;

		public static readonly uint UPDATE = 4u;

		public static readonly uint UPSERT = 8u;

		public static readonly uint DELETE = 16u;

		public static readonly uint EXECUTE = 32u;

		public static readonly uint REPLICATE = 64u;

		public static readonly uint CACHE = 128u;

		public static readonly uint SYS_CONNECTION_PROPS = 256u;

		public static readonly uint SELECTINTO = 512u;

		public static readonly uint LOGGING_TO_FILE = 1024u;

		public static readonly uint CREATE_SCHEMA = 2048u;

		public static readonly uint LOCAL_VIEW_DDL = 4096u;

		/// <summary>
		/// Each name pairs with the flag of the same suffix; display text can differ, as SELECTINTO
		/// reads "Table Copy".
		/// </summary>
		public static readonly string NAME_ALL = "All";

		public static readonly string NAME_DDL = "DDL";

		public static readonly string NAME_INSERT = "Insert";

		public static readonly string NAME_UPDATE = "Update";

		public static readonly string NAME_UPSERT = "Upsert";

		public static readonly string NAME_DELETE = "Delete";

		public static readonly string NAME_EXECUTE = "Execute";

		public static readonly string NAME_REPLICATE = "Replicate";

		public static readonly string NAME_CACHE = "Cache";

		public static readonly string NAME_SYS_CONNECTION_PROPS = "SYS Connection";

		public static readonly string NAME_SELECTINTO = "Table Copy";

		public static readonly string NAME_LOGGING_TO_FILE = "Local File Logging";

		public static readonly string NAME_CREATE_SCHEMA = "Create Schema";

		public static readonly string NAME_LOCAL_VIEW_DDL = "Local DDL";
	}
}
