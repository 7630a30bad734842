/*
 * Builds lists of row vectors that describe tables, and maps integer codes to stored code values.
 * Each method runs a loop in which a local state variable picks the next step on every pass.
 * Several next states are computed from entries of static lookup arrays held by other classes, so
 * in those places the step order is set by those arrays at run time and not by the case numbers.
 * Both builders follow one pattern: create an empty result vector, return it at once when the
 * table collection is null, otherwise walk the collection by index, append one row vector per
 * table, and return the result when the index reaches the count.
 */
namespace DataAccess
{
    using System;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;

    internal sealed partial class MetadataBuilder
    {
        /// <summary>
        /// Maps an input code to one of the CodeSlot values. Each test case compares code with a
        /// single literal and either picks a result or moves on to the next test, so the chain of
        /// tests works like a switch on code. Only case 3 returns, so every path that ends has to
        /// pass through it.
        /// </summary>
        private static int ResolveStateValue(int code)
        {
            // Stays 0 only if case 3 is reached before any CodeSlot assignment. Every assigning
            // case leaves the value in place for the return.
            int result = 0;
            // These arrays are only read here, to work out the next state, and no element is
            // written.
            int[] logValues = RollingFileLogger.lookupTable;
            byte[] formatterCodes = MelmeTro.Formatters.fullpath.Codes;
            char[] conditionChars = ConditionCollector.Lookup;
            int[] offsets = KeyComparer.OffsetTable;
            byte[] readerCodes = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ;
            char[] delimiterChars = QueryExecutor2.delimiters;
            byte[] joinCodes = EvdeFen.Sql.SqlJoin.ႰႠ;
            // The walk begins at case 6, so code 16 is the first value tested.
            int state = 6;
            while ((true))
            {
                switch (state)
                {
                    case 0:
                        // Any code other than 17 ends with CodeSlotOne through case 12, so this
                        // case acts as a catch-all. Code 17 gives CodeSlotEight through case 5.
                        if ((code != 17))
                        {
                            state = 12;
                        }
                        else
                        {
                            state = 5;
                        }

                        continue;
                    case 1:
                        result = CodeSlotFour;

                        // The next state comes from the delimiter table and not from a literal, so
                        // where it goes depends on that array's contents.
                        state = delimiterChars[66] - 2017;
                        continue;
                    case 2:
                        // Code 7, tested in case 16, leads here, and the result is returned
                        // straight away through case 3.
                        result = CodeSlotSeven;

                        state = 3;
                        continue;
                    case 3:
                        return result;
                    case 4:
                        result = CodeSlotTwo;

                        state = offsets[38] - 50500;
                        continue;
                    case 5:
                        result = CodeSlotEight;

                        state = 3;
                        continue;
                    case 6:
                        // Code 16 moves to a table-derived state. Any other code falls through to
                        // case 17, which tests 11 and then 12.
                        if ((code != 16))
                        {
                            state = 17;
                        }
                        else
                        {
                            state = formatterCodes[196] - 15;
                        }

                        continue;
                    case 7:
                        // Does nothing but jump. The jump reads the same condition-table entry as
                        // case 15, so both reach the same state.
                        state = conditionChars[26] - 50445;
                        continue;
                    case 9:
                        // Reached from case 22 when code is not 15. Code 8 picks CodeSlotSix in
                        // case 20, and any other code goes on to the test for 7.
                        if ((code != 8))
                        {
                            state = 16;
                        }
                        else
                        {
                            state = 20;
                        }

                        continue;
                    case 10:
                        // Code 6 shares case 19 with code 5 from case 13, so both give
                        // CodeSlotEight.
                        if ((code != 6))
                        {
                            state = joinCodes[229] - joinCodes[68];
                        }
                        else
                        {
                            state = 19;
                        }

                        continue;
                    case 11:
                        state = 19;
                        continue;
                    case 12:
                        result = CodeSlotOne;

                        state = 3;
                        continue;
                    case 13:
                        // Code 5 reaches case 19 through the relay in case 11, giving the same
                        // result as code 6.
                        if ((code == 5))
                        {
                            state = 11;
                        }
                        else
                        {
                            state = 10;
                        }

                        continue;
                    case 14:
                        // Code 3 picks CodeSlotFour in case 1. Any other code starts the chain 22,
                        // 9, 16, 13, 10, which tests 15, 8, 7, 5 and 6 in that order.
                        if ((code != 3))
                        {
                            state = 22;
                        }
                        else
                        {
                            state = 1;
                        }

                        continue;
                    case 15:
                        result = CodeSlotOne;

                        state = conditionChars[26] - 50445;
                        continue;
                    case 16:
                        if ((code != 7))
                        {
                            state = 13;
                        }
                        else
                        {
                            state = 2;
                        }

                        continue;
                    case 17:
                    // Case 23 shares this test, so code 11 is handled the same whichever label is
                    // reached. Code 11 picks CodeSlotTwo in case 4.
                    case 23:
                        if ((code != 11))
                        {
                            state = 21;
                        }
                        else
                        {
                            state = 4;
                        }

                        continue;
                    case 18:
                    case 25:
                        // Cases 18 and 25 share this body, so both set CodeSlotThree before a
                        // table-derived jump.
                        result = CodeSlotThree;

                        state = offsets[249] - 60945;
                        continue;
                    case 19:
                        result = CodeSlotEight;

                        state = 3;
                        continue;
                    case 20:
                        result = CodeSlotSix;

                        state = joinCodes[82] - 63;
                        continue;
                    case 21:
                        if ((code != 12))
                        {
                            // A code that is none of the values tested so far moves to a state
                            // read directly from a byte array. Code 12 takes a state from the
                            // condition table.
                            state = readerCodes[60];
                        }
                        else
                        {
                            state = conditionChars[239] - 34470;
                        }

                        continue;
                    case 22:
                        if ((code != 15))
                        {
                            state = 9;
                        }
                        else
                        {
                            state = 24;
                        }

                        continue;
                    case 24:
                        result = CodeSlotFive;

                        state = 3;
                        continue;
                    default:
                        // Any state without its own case, such as 8, takes its next state from the
                        // log table. The loop goes on until case 3 is reached.
                        state = logValues[167] - 27922;
                        continue;
                }
            }
        }

        /// <summary>
        /// Returns one row vector per table in tables, each holding the catalog, the item's schema
        /// name, table name and table type, several null columns and the timestamp. A null
        /// collection gives an empty vector, not null.
        /// </summary>
        private static JavaVector BuildTableInfoVector(TableCollection tables, string catalog, string filter, DateTime timestamp)
        {
            int index = 0;
            // Kept as object and cast with as on every use. Each item is expected to be a
            // TableInfo, because the result of each cast is dereferenced straight away.
            object table = null;
            JavaVector row = null;
            JavaVector rows = null;
            byte[] readerCodes = Community.CsharpSqlite.SQLiteClient.SqliteDataReader.ႣႳ;
            int[] logValues = RollingFileLogger.lookupTable;
            int[] connectionCodes = ConnectionStringPrps.Codes;
            int[] modifierNumbers = ADOValuesModifier.Numbers;
            char[] formulaChars = ComparisonFormula.charTable;
            byte[] joinCodes = EvdeFen.Sql.SqlJoin.ႰႠ;
            // State 8 creates the result and checks for null, and it is also the target of the
            // default case, so an unknown state restarts at this setup step.
            int state = 8;
            for (; ; )
            {
                switch (state)
                {
                    case 0:
                        // Adds the final column directly, after the AddToList calls, and then
                        // appends the finished row to the result.
                        row.Add(null);
                        rows.Add(row);
                        state = joinCodes[4] - 64;
                        break;
                    case 1:
                        // The step after this one is read from the formula table. Case 13 jumps to
                        // the same entry, so both lead to one common next step.
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (table as TableInfo).GetTableType(), 57, 8);
                        state = formulaChars[143] - 63086;
                        break;
                    case 2:
                        // Reads the item at the current index and starts a fresh row with catalog
                        // as its first column. Each table therefore gets its own vector, and rows
                        // never share cells.
                        table = tables.GetItem(index);
                        row = new JavaVector();
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, catalog, 524, 573);
                        state = logValues[385] - 3972;
                        break;
                    case 4:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (table as TableInfo).GetTableName(), 695, 646);
                        state = modifierNumbers[167] - 421;
                        break;
                    case 5:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, null, 305, 256);
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, null, 720, 737);
                        state = 15;
                        break;
                    case 6:
                    case 7:
                        // The index only grows here, and then the loop condition in case 11 is
                        // checked again. This keeps each item visited once and in order.
                        ++index;
                        state = 11;
                        break;
                    case 8:
                        rows = new JavaVector();
                        // A null collection returns the empty vector through case 12 without
                        // calling GetCount.
                        if ((tables == null))
                        {
                            state = 12;
                        }
                        else
                        {
                            state = 14;
                        }

                        break;
                    case 9:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (table as TableInfo).GetSchemaName(), 750, 735);
                        state = connectionCodes[145] - 28367;
                        break;
                    case 10:
                        state = 12;
                        break;
                    case 11:
                        // An empty collection fails this test on the first pass and goes through
                        // case 10 to return the empty result.
                        if ((index < tables.GetCount()))
                        {
                            state = logValues[129] - 12361;
                        }
                        else
                        {
                            state = 10;
                        }

                        break;
                    case 12:
                        return rows;
                    case 13:
                        state = formulaChars[143] - 63086;
                        break;
                    case 14:
                        index = 0;
                        state = readerCodes[29];
                        break;
                    case 15:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, null, 949, 900);
                        // The same timestamp is written into every row. Case 0 follows at once,
                        // closing the row.
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)timestamp, 3, 50);
                        state = 0;
                        break;
                    case 16:
                        return null;
                    default:
                        state = 8;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns one row vector per table, built from sqlTable's catalog, label and each table's
        /// name and type, followed by fixed integer and null columns. sqlTable is only dereferenced
        /// while a row is being built, so an empty collection never calls it.
        /// </summary>
        private static JavaVector BuildTableVectorFromSqlTable(TableCollection tables, string label, SqlTable sqlTable, bool flag)
        {
            int index = 0;
            object table = null;
            JavaVector row = null;
            JavaVector rows = null;
            // Holds the inverse of flag, set in case 4 and tested in case 9, which picks between
            // the fixed-column branch and a table-derived state.
            bool notFlag = false;
            char[] shellChars = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer;
            char[] tableChars = CharTable.Chars;
            char[] delimiterChars = QueryExecutor2.delimiters;
            int[] logValues = RollingFileLogger.lookupTable;
            byte[] formatterCodes = MelmeTro.Formatters.fullpath.Codes;
            int state = 0;
            for (; ; )
            {
                switch (state)
                {
                    case 0:
                        rows = new JavaVector();
                        if ((tables == null))
                        {
                            // A null collection moves to a state read from the shell character
                            // table, not directly to the return in case 11.
                            state = shellChars[156] - 47119;
                        }
                        else
                        {
                            state = 3;
                        }
                        break;
                    case 1:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)0, 912, 929);
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)0, 67, 114);
                        state = 20;
                        break;
                    case 2:
                    case 18:
                        rows.Add(row);
                        // Writes into a static byte array owned by SqlJoin once per row. Every
                        // other reader of that array sees the new value, so the number of rows
                        // built changes that shared state.
                        EvdeFen.Sql.SqlJoin.ႰႠ[246] = (byte)((EvdeFen.Sql.SqlJoin.ႰႠ[246] + EvdeFen.Sql.SqlJoin.ႰႠ[181]) & 232);
                        ++index;
                        state = 12;
                        break;
                    case 3:
                        index = 0;
                        state = tableChars[314];
                        break;
                    case 4:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)1, 858, 875);
                        // After adding the value 1, the decision on flag is stored here so that
                        // case 9 can branch on it.
                        notFlag = !(flag);
                        state = 9;
                        break;
                    case 5:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, label, 840, 889);
                        // Label comes before the table name, so those two columns always sit in
                        // that order after the catalog.
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (table as TableInfo).GetTableName(), 481, 464);
                        state = 15;
                        break;
                    case 7:
                        state = 11;
                        break;
                    case 8:
                        // Uses GetTableInfo rather than GetItem, which BuildTableInfoVector calls,
                        // and then starts a new row whose first column is the catalog of sqlTable.
                        table = tables.GetTableInfo(index);
                        row = new JavaVector();
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, sqlTable.GetCatalog(), 319, 270);
                        state = 5;
                        break;
                    case 9:
                        if ((notFlag))
                        {
                            state = 10;
                        }
                        else
                        {
                            // When flag is true the next state comes from the log table, so the
                            // run of fixed columns in cases 10, 16, 1, 20 and 17 is skipped.
                            state = logValues[27] - 55619;
                        }
                        break;
                    case 10:
                        // When flag is false, this starts a literal chain that adds 19, 4, 0, 0,
                        // 0, null, null and 0, and then closes the row in case 2.
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)19, 698, 651);
                        state = 16;
                        break;
                    case 11:
                        return rows;
                    case 12:
                        // GetCount is read again on every pass, so the bound follows the
                        // collection as it is at each check.
                        if ((index < tables.GetCount()))
                        {
                            state = 8;
                        }
                        else
                        {
                            state = 7;
                        }
                        break;
                    case 13:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)8, 737, 720);
                        // The step after 21 and 8 have been added comes from the formatter table.
                        state = formatterCodes[50] - 48;
                        break;
                    case 14:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)21, 718, 767);
                        state = 13;
                        break;
                    case 15:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (table as TableInfo).GetTableType(), 974, 1023);
                        // The next state after the table type comes from the delimiter table and
                        // is not a literal.
                        state = delimiterChars[41] - 56185;
                        break;
                    case 16:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)4, 927, 942);
                        state = 1;
                        break;
                    case 17:
                        row.Add(null);
                        // These are the last two columns of the flag-false chain. Case 2 then
                        // appends the row and moves the index on.
                        row.Add((object)0);
                        state = 2;
                        break;
                    case 19:
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, null, 804, 789);
                        // Cases 19 and 22 both jump to the same delimiter-table entry.
                        ValueResultSet.AddToList<object, System.Collections.ArrayList>(row, (object)1, 789, 804);
                        state = delimiterChars[131] - 14511;
                        break;
                    case 20:
                        row.Add((object)0);
                        row.Add(null);
                        state = 17;
                        break;
                    case 21:
                        // Case 21 closes the row without adding anything, the same as entering
                        // case 2 directly.
                        state = 2;
                        break;
                    case 22:
                        state = delimiterChars[131] - 14511;
                        break;
                    default:
                        // Any state without its own case returns to setup, which creates a new
                        // result vector.
                        state = 0;
                        break;
                }
            }
        }
    }
}
