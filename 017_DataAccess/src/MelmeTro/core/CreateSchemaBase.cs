/*
 * Writes a YAML schema file for one table into the folder given by the location input, naming the
 * file after the TableName input, and reports the result through the context's outputs. Exec first
 * validates the folder and the resolved file path. If the file already exists, it either throws or
 * stops early. Otherwise it assembles header text, then the column text from BuildColumns, fixed
 * NativeData entries, the options from BuildOptions, and one script block for each operation whose
 * BuildScript result is not empty. It writes all of this to the file in a single call.
 * GetColumnInfo and GetColumnCount read inputs through _ctx, which only Exec assigns, so
 * subclasses should use them from within the Build methods.
 */
using System;
using System.IO;
using MelmeTro.core;
using MelmeTro.core.j2cs;

using DataAccess;

namespace MelmeTro.core
{
    /// <summary>
    /// Subclasses supply the three Build methods. Exec calls BuildColumns, then BuildOptions, then
    /// BuildScript once per OPERATIONS entry, and appends their results in that order.
    /// </summary>
    public abstract class CreateSchemaBase : MIRORELOperation
    {
        public const string PROPERTY_LOCATION = "location";
        public const string PROPERTY_TABLE_NAME = "TableName";
        public const string PROPERTY_SCHEMA_NAME = "SchemaName";
        public const string PROPERTY_CATALOG_NAME = "CatalogName";
        public const string PROPERTY_CREATE_NOT_EXIST = "CreateNotExist";

        public const string PROPERTY_AFFECTED_TABLES = "AffectedTables";
        public const string PROPERTY_COLUMN_NAMES = "ColumnNames";
        public const string PROPERTY_COLUMN_DATATYPES = "ColumnDataTypes";
        public const string PROPERTY_COLUMN_SIZES = "ColumnSizes";
        public const string PROPERTY_COLUMN_SCALES = "ColumnScales";
        public const string PROPERTY_COLUMN_ISKEYS = "ColumnIsKeys";
        public const string PROPERTY_COLUMN_ISNULLS = "ColumnIsNulls";
        public const string PROPERTY_COLUMN_DEFAULTS = "ColumnDefaults";
        public const string PROPERTY_COLUMN_AUTOINCREMENTS = "ColumnAutoIncrements";

        public const string SCRIPT_OPERATION_GET = "GET";
        public const string SCRIPT_OPERATION_POST = "POST";
        public const string SCRIPT_OPERATION_MERGE = "MERGE";
        public const string SCRIPT_OPERATION_DELETE = "DELETE";

        /// <summary>
        /// Exec walks this array in order, so script blocks are emitted as GET, POST, MERGE,
        /// DELETE, skipping any operation whose script comes back empty.
        /// </summary>
        public static String[] OPERATIONS = { SCRIPT_OPERATION_GET, SCRIPT_OPERATION_POST, SCRIPT_OPERATION_MERGE, SCRIPT_OPERATION_DELETE };

        /// <summary>
        /// These are positions in the array returned by GetColumnInfo, and they match the order of
        /// its GetInput calls.
        /// </summary>
        public const int INDEX_COLUMN_NAME = 0;
    	public const int INDEX_COLUMN_DATATYPE = 1;
    	public const int INDEX_COLUMN_SIZE = 2;
    	public const int INDEX_COLUMN_SCALE = 3;
    	public const int INDEX_COLUMN_ISKEY = 4;
    	public const int INDEX_COLUMN_ISNULL = 5;
    	public const int INDEX_COLUMN_DEFAULT = 6;
    	public const int INDEX_COLUMN_AUTOINCREMENT = 7;

    	/// <summary>
    	/// Exec assigns this before doing anything else. Until Exec runs it is null, so
    	/// GetColumnInfo and GetColumnCount cannot be used earlier.
    	/// </summary>
    	protected internal MIRORELContext _ctx;

        protected internal abstract string BuildColumns();

        protected internal abstract string BuildOptions();

        protected internal abstract String BuildScript(String operation);

        public string Info()
        {
            // Info always returns null.
            return null;
        }

        public void Exec(MIRORELContext ctx)
        {
            _ctx = ctx;

            String location = (String)ctx.GetInput(PROPERTY_LOCATION);
            String tableName = (String)ctx.GetInput(PROPERTY_TABLE_NAME);
            String tableHeader = ResponseParser.DecodeStringAlternate(7, 333513045, 'á');

            // This defaults to false, so an existing file is treated as an error unless the caller
            // sets this input.
            bool createNotExist = Utilities.GetValueAsBool(ctx.GetInput(PROPERTY_CREATE_NOT_EXIST), false);

            string filename = Utilities.PathCombine(location, tableName + ".yaml");

            // The folder check runs before the containment check, so a location that is not a
            // folder gets its own message.
            if (!Utilities.IsDirectory(location))
            {
                throw new MIRORELException("Wrong Input Value", Utilities.FormatString("The specified location '{0}' is not the path of a folder.", new string[] { location }));
            }

            // For example, a table name of "../other" resolves to a file in the location's parent
            // folder, so the prefix test fails and the input is rejected.
            if (!IsInsideFolder(location, filename))
            {
                throw new MIRORELException("Wrong Input Value", Utilities.FormatString("The table name '{0}' does not give a file inside the specified location.", new string[] { tableName }));
            }

            // If the file exists and createNotExist is true, Exec sets one output, pushes one item
            // and returns without touching the file or calling any Build method.
            if (Utilities.IsExists(filename))
            {
                if (!createNotExist)
                {
                    throw new MIRORELException(ResponseParser.DecodeStringAlternate(2, 333524792, '\u009F'), Utilities.FormatString(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_pcache_methods), 4, 1094176289), new string[] { filename }));
                }

                ctx.SetOutput(ResponseParser.DecodeStringFromTable(3, 851961470, '¨'), ConnectionOption.DecodeString(6, 1116023730, 2));
                ctx.PushItem();
                return;
            }

            ByteBuffer sb = new ByteBuffer();
            sb.Append("FormatVersion: 0.1\n");
            sb.Append(string.Concat(new string[] {
                    "Tables:\n  - Name: ",
                    tableName,
                    "\n",
                    tableHeader,
                    ReturnValueCommand.DecodeTableEntry(1079449744, 12, 0, 3L)
                }));
            sb.Append(StringResolver.DecodeString(9L, null, 994152874, 7));

            // The count of one input is compared with the counts of seven others. Any mismatch
            // throws before any column text is built, so the builders can read every column input
            // over the same index range.
            int count = _ctx.GetInputCount(ResponseParser.DecodeStringAlternate(4, 333524732, '¨'));
            if (count != ctx.GetInputCount(ResponseParser.DecodeStringFromTable(8, 851961276, '{'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringAlternate(5, 333524719, '\u000E'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringFromTable(8, 851961173, '\t'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringAlternate(7, 333524639, '\u009C'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringFromTable(8, 851961179, '1'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringAlternate(5, 333524622, 'i'))
       || count != ctx.GetInputCount(ResponseParser.DecodeStringFromTable(8, 851961192, 'ó')))
            {
                throw new MIRORELException("Wrong Input Value", ReturnValueCommand.DecodeTableEntry(1079450015, 1, 5, 13L));
            }

            sb.Append(BuildColumns());
            sb.Append(string.Concat(new string[] { 
                    "    NativeData:\n",
                    "      - Tag: Columns\n",
                    "        Fields:\n",
                    "          - Name: Tag\n",
                    "            Value: := Item('Operation')\n",
                    "      - Tag: Columns\n",
                    "        Fields:\n",
                    "          - Name: Tag\n",
                    "            Value: := Upper(Item('Response.ResultSet.Columns.Column'))\n"
                }));
            sb.Append(BuildOptions());

            // A null or empty script omits that operation's "_Script" tag entirely instead of
            // writing an empty block.
            for (int i = 0; i < OPERATIONS.Length; i++)
            {
                string script = BuildScript(OPERATIONS[i]);
                if (Utilities.IsNullOrEmpty(script))
                {
                    continue;
                }

                sb.Append("      - Tag: ")
                    .Append(OPERATIONS[i])
                    .Append("_Script\n");
                sb.Append(script);
                sb.Append("\n");
            }

            sb.Append("    ControlFlow:\n" +
                "      - Execute: Native\n" +
                "          NativeData := NativeData + Items('NativeData')\n" +
                "          ");

            // The output is set and the item is pushed only after the write succeeds. Any
            // exception from the write is rethrown as a MIRORELException that carries the original
            // message.
            try
            {
                Utilities.WriteToFile(sb, filename);

                ctx.SetOutput(ResponseParser.DecodeStringFromTable(6, 851961467, ']'), ResponseParser.DecodeStringFromTable(4, 851953109, 'g'));
                ctx.PushItem();
            }
            catch (Exception ex)
            {
                throw new MIRORELException("Failed to Create Schema", Utilities.FormatString("{0}\n", new string[] { Utilities.GetExceptionMessage(ex) }));
            }
        }

        /// <summary>
        /// Returns the eight column inputs at the given index, ordered to match the INDEX_COLUMN_*
        /// constants. The key strings here are the same text as the PROPERTY_COLUMN_* constants.
        /// </summary>
        protected internal String[] GetColumnInfo(int index)
        {
            String[] item = new String[] { 
            		_ctx.GetInput("ColumnNames", index),
    				_ctx.GetInput("ColumnDataTypes", index),
    				_ctx.GetInput("ColumnSizes", index),
    				_ctx.GetInput("ColumnScales", index),
    				_ctx.GetInput("ColumnIsKeys", index),
    				_ctx.GetInput("ColumnIsNulls", index),
    				_ctx.GetInput("ColumnDefaults", index),
    				_ctx.GetInput("ColumnAutoIncrements", index)
                };

            return item;
        }

        protected internal int GetColumnCount()
        {
            // The count is taken from ColumnNames alone, so callers indexing GetColumnInfo rely on
            // the other column inputs having at least this many entries.
            int count = _ctx.GetInputCount("ColumnNames");

            return count;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // An empty folder means the current directory. Trailing separators are trimmed and
                // exactly one is appended, so a folder "C:\data" does not accept
                // "C:\database\x.yaml". The comparison ignores case.
                string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from path resolution, such as from characters not allowed in a
                // path, makes the path count as outside the folder, so Exec reports the table name
                // as wrong.
                return false;
            }
        }

    }
}
