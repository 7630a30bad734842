/*
 * Holds one query parameter: a DbType, an optional name, and a value normalised to that DbType
 * when the parameter is built. Values already of an accepted CLR type are left alone; others are
 * parsed from their ToString text. Parse failures are swallowed, so the original value is kept.
 * DatabaseSession.Execute later reads these back, maps the type through the provider and names
 * unnamed parameters.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class QueryParameter2
    {
        private DbType dbType;
        private object value;
        private string name;

        public QueryParameter2(DbType dbType, object value)
        {
            this.dbType = dbType;
            this.value = this.ConvertValue(dbType, value);
        }

        public QueryParameter2(string name, DbType dbType, object value)
        {
            this.dbType = dbType;
            this.value = this.ConvertValue(dbType, value);
            this.name = name;
        }

        /// <summary>
        /// Null stays null for every type. Parsing uses the current culture, as the plain Parse
        /// methods do. DbTypes without a case, such as String, keep the value unchanged.
        /// </summary>
        private object ConvertValue(DbType dbType, object value)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                switch (dbType)
                {
                    // Both unsigned types accept a ushort or uint as is. Other values become uint,
                    // so a UInt16 parameter built from "7" holds a uint.
                    case DbType.UInt16:
                    case DbType.UInt32:
                        if (!(value is ushort) && !(value is uint))
                        {
                            value = uint.Parse(value.ToString());
                        }
                        break;
                    case DbType.UInt64:
                        if (!(value is ulong))
                        {
                            value = ulong.Parse(value.ToString());
                        }
                        break;
                    case DbType.Boolean:
                        // An int 0 or 1 and any bool are kept. Other values go through bool.Parse,
                        // so "true" becomes 1 and "False" becomes 0. An int 5 fails to parse and
                        // stays 5.
                        if (!(value is int) || (int)value != 0 && (int)value != 1)
                        {
                            if (!(value is bool))
                            {
                                value = bool.Parse(value.ToString()) ? 1 : 0;
                            }
                        }
                        break;
                    case DbType.Byte:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.SByte:
                        // The four small integer types are kept, and a bool becomes 1 or 0.
                        // Anything else is parsed as int, so a long 7 becomes int 7 and "300"
                        // becomes 300 even for a Byte parameter.
                        if (!(value is sbyte) && !(value is byte) && !(value is short) && !(value is int))
                        {
                            if (value is bool)
                            {
                                value = (bool)value ? 1 : 0;
                            }
                            else
                            {
                                value = int.Parse(value.ToString());
                            }
                        }
                        break;
                    case DbType.Int64:
                        if (!(value is long))
                        {
                            value = long.Parse(value.ToString());
                        }
                        break;
                    case DbType.Single:
                        if (!(value is float))
                        {
                            value = float.Parse(value.ToString());
                        }
                        break;
                    case DbType.Double:
                        if (!(value is double))
                        {
                            value = double.Parse(value.ToString());
                        }
                        break;
                    case DbType.Decimal:
                        if (!(value is decimal))
                        {
                            value = decimal.Parse(value.ToString());
                        }
                        break;
                    case DbType.DateTime:
                        if (!(value is DateTime))
                        {
                            value = DateTime.Parse(value.ToString());
                        }
                        break;
                    case DbType.Time:
                        if (!(value is TimeSpan))
                        {
                            value = TimeSpan.Parse(value.ToString());
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        public DbType GetDbType()
        {
            return dbType;
        }

        public object GetValue()
        {
            return value;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        /// <summary>
        /// A null or empty name counts as unnamed, and Execute then gives the parameter a generated
        /// pN name.
        /// </summary>
        public bool HasName()
        {
            return name != null && name.Length > 0;
        }
    }
}
