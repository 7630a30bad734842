/*
 * Holds the shared integer codes for node shapes (value, object, array) and value kinds (raw,
 * string, number, boolean, null). Each group has a count that the node setters use as an exclusive
 * upper bound, and there are aliases that point column types at value kinds.
 */
namespace App.Messaging {
    internal class ColumnTypeCodes
    {
        public ColumnTypeCodes()
        {

        }
        public static int NodeValue = 0;
        public static int NodeObject = 1;
        public static int NodeArray = 2;
        public static int NodeTypeCount = 3;
        public static int ValueRaw = 0;
        public static int ValueString = 1;
        public static int ValueNumber = 2;
        public static int ValueBoolean = 3;
        public static int ValueNull = 4;
        public static int ValueTypeCount = 5;
        // The value kinds a column's SQL type maps to.
        public static int Boolean = ValueBoolean;
        public static int Numeric = ValueNumber;
        public static int Text = ValueString;

    }
}
