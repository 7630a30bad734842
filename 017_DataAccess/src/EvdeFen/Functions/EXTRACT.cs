/*
 * Extracts one date part from a date: the first argument names the part, the second supplies the
 * date, and the result is that part as a number. A static table, built once, maps each accepted
 * part name to an index from 0 to 5. Evaluate switches on that index to call the matching getter.
 * A null first or second argument yields null, while an empty part name or a name missing from the
 * table raises a function exception.
 */
using System;
using System.Collections;
using MelmeTro.core.j2cs;
using EvdeFen;
using EvdeFen.Functions;
using MelmeTro;
using MelmeTro.core;
using TDS.Core;
using nsoftware.IPWorks;
using Community.CsharpSqlite.SQLiteClient;
using EvdeFen.Sql;
using execmodel;
using MelmeTro.Formatters;
using DataAccess;

namespace EvdeFen.Functions
{
    internal class EXTRACT : DbFunction
    {
        public EXTRACT() : base(StringResolver.DecodeString(14L, null, 994180781, 8), 11, 2, 2)
        {
        }

        /// <summary>
        /// Runs once before first use, and the resolver registration comes ahead of the decode
        /// calls that build the six keys.
        /// </summary>
        static EXTRACT()
        {
            QueryNormalizer2.RegisterResourceResolver();
            datePartIndexes = new JavaHashtable();
            datePartIndexes.Put(ECertMgr.DecodeName(9, 5, 675276554), 0);
            datePartIndexes.Put(ReturnValueCommand.DecodeTableEntry(1079470451, 9, 1, 13L), 1);
            datePartIndexes.Put(TDS_Token.DecodeCachedString(typeof(PacketBuffer), 1, 1094171022), 2);
            datePartIndexes.Put(TDS_Token.DecodeCachedString(typeof(HmacCalculator), 7, 1094171014), 3);
            datePartIndexes.Put(TDS_Token.DecodeCachedString(typeof(SocketRelay), 7, 1094171069), 4);
            datePartIndexes.Put(TDS_Token.DecodeCachedString(typeof(HttpFileService.HttpPath), 6, 1094171063), 5);
        }

        public override object Evaluate(object[] parameters)
        {
            object result = null;
            object date = null;

            CheckParameters(parameters);
            
            // The null check comes before the length check, so a null part name returns null
            // rather than raising the empty-name error.
            if (IsNullParameter(parameters[0]))
            {
                return null;
            }

            if (ExistsExecutor.GetLength<string>(Converter.GetValueAsString(parameters[0], null), 'Ż', 'ŏ') <= 0)
            {
                throw FunctionExceptions.Exception(StringResolver.DecodeString(8L, null, 994154663, 8), FunctionExceptions.LocalizedMessage(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMallocMem), 7, 1094176833), new object[0]), new object[0]);
            }

            // The normalized text, not the raw argument, is the lookup key, so whether a name
            // matches depends on this normalization.
            object datePart = StringConverter2.Normalize<string>(Converter.GetValueAsString(parameters[0], null), 'Ͳ', 'ͨ');

            if (IsNullParameter(parameters[1]))
            {
                return null;
            }

            // A value that is already an MIRORELDateTime is used as is. Any other value is converted
            // to text first, and a blank result yields null instead of an error.
            if (!(parameters[1] is MelmeTro.core.MIRORELDateTime))
            {
                string text = Converter.GetValueAsString(parameters[1], null);

                if (MelmeTro.core.Utilities.IsNullOrEmpty(text))
                {
                    return null;
                }

                // Text is parsed with a fresh MIRORELDateTime passed as the second argument to the
                // converter.
                date = Converter.GetValueAsMIRORELDateTime(text, new MIRORELDateTime());
            }
            else
            {
                date = (MelmeTro.core.MIRORELDateTime)parameters[1];
            }

            int index = -1;

            // Only names present in the table reach the switch. Any other name falls through to
            // the exception below, which puts the name into its localized message.
            if (ShellChannel.ContainsKeyOf<Hashtable, object>(datePartIndexes, datePart as string, 925, 911))
            {
                index = (int)datePartIndexes.Get((string)datePart);

                // Indexes 0 through 5 select year, month, day, hour, minute and second in that
                // order. For example, a name mapped to 3 returns the hour of the date.
                switch(index)
                {
                    case 0:
                        result = ((MIRORELDateTime)date).GetYear();
                        break;
                    case 1:
                        result = ((MIRORELDateTime)date).GetMonth();
                        break;
                    case 2:
                        result = ((MIRORELDateTime)date).GetDay();
                        break;
                    case 3:
                        result = ((MIRORELDateTime)date).GetHour();
                        break;
                    case 4:
                        result = ((MIRORELDateTime)date).GetMinute();
                        break;
                    case 5:
                        result = ((MIRORELDateTime)date).GetSecond();
                        break;
                    // An index outside 0 to 5 raises a function exception instead of returning
                    // null.
                    default:
                        throw FunctionExceptions.Exception(StringResolver.DecodeString(11L, null, 994154669, 2), FunctionExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(3, 851942338, '·'), new object[0]), new object[0]);
                }
                
                return result;
            }

            throw FunctionExceptions.Exception(StringResolver.DecodeString(8L, null, 994154668, 3), FunctionExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(0, 851936461, '\r'), new object[1] {
                datePart as string
            }), new object[0]);
        }

        /// <summary>
        /// Shared by all instances: it is filled in the static constructor and only read in
        /// Evaluate.
        /// </summary>
        private static JavaHashtable datePartIndexes;
    }
}
