/*
 * Builds the type information result: DefineColumns declares 19 columns, and DescribeType appends
 * one row per requested type from its SqlTypeMap entry and returns a message for each type it
 * handled. A zero type code describes a fixed set of 26 types in one call, calling itself once per
 * type. Every call adds to the shared base row set, so describing a type twice yields two
 * identical rows.
 */
using System;
using System.Text;
using System.Data.Common;

namespace App.Errors
{
    internal sealed class TypeInfoSchema : TableSchemaBase
    {
        private ConnectionSettings3 settings;

        public override string TableTypeName
        {
            get
            {
                return "TypeInfo";
            }
        }

        public TypeInfoSchema(ConnectionSettings3 settings)
        {
            this.settings = settings;
        }

        public override void DefineColumns()
        {
            // The row built in DescribeType adds its 19 values in this column order, so the two
            // must change together.
            base.AddColumn(1, "TYPE_NAME", ColumnKind.String, "TYPE_NAME");
            base.AddColumn(2, "DATA_TYPE", ColumnKind.SmallInt, "DATA_TYPE");
            base.AddColumn(3, "COLUMN_SIZE", ColumnKind.Integer, "COLUMN_SIZE");
            base.AddColumn(4, "LITERAL_PREFIX", ColumnKind.String, "LITERAL_PREFIX");
            base.AddColumn(5, "LITERAL_SUFFIX", ColumnKind.String, "LITERAL_SUFFIX");
            base.AddColumn(6, "CREATE_PARAMS", ColumnKind.String, "CREATE_PARAMS");
            base.AddColumn(7, "NULLABLE", ColumnKind.SmallInt, "NULLABLE");
            base.AddColumn(8, "CASE_SENSITIVE", ColumnKind.SmallInt, "CASE_SENSITIVE");
            base.AddColumn(9, "SEARCHABLE", ColumnKind.SmallInt, "SEARCHABLE");
            base.AddColumn(10, "UNSIGNED_ATTRIBUTE", ColumnKind.SmallInt, "UNSIGNED_ATTRIBUTE");
            base.AddColumn(11, "FIXED_PREC_SCALE", ColumnKind.SmallInt, "FIXED_PREC_SCALE");
            base.AddColumn(12, "AUTO_UNIQUE_VALUE", ColumnKind.SmallInt, "AUTO_UNIQUE_VALUE");
            base.AddColumn(13, "LOCAL_TYPE_NAME", ColumnKind.String, "LOCAL_TYPE_NAME");
            base.AddColumn(14, "MINIMUM_SCALE", ColumnKind.SmallInt, "MINIMUM_SCALE");
            base.AddColumn(15, "MAXIMUM_SCALE", ColumnKind.SmallInt, "MAXIMUM_SCALE");
            base.AddColumn(16, "SQL_DATA_TYPE", ColumnKind.SmallInt, "SQL_DATA_TYPE");
            base.AddColumn(17, "SQL_DATETIME_SUB", ColumnKind.SmallInt, "SQL_DATETIME_SUB");
            base.AddColumn(18, "NUM_PREC_RADIX", ColumnKind.Integer, "NUM_PREC_RADIX");
            base.AddColumn(19, "INTERVAL_PRECISION", ColumnKind.SmallInt, "INTERVAL_PRECISION");

            base.EnsureRows();
        }

        public string DescribeType(int dataType)
        {
            // Messages for the handled types are concatenated without separators; describing 0
            // yields 26 messages back to back, each saying either added or not supported.
            StringBuilder stringBuilder = new StringBuilder();

            if (0 == dataType)
            {
                // Each recursive call adds its own row or reports its own unsupported type, and
                // the order of these calls sets both the row order and the message order.
                stringBuilder.Append(this.DescribeType((int)CType.Char));
                stringBuilder.Append(this.DescribeType((int)CType.VarChar));
                stringBuilder.Append(this.DescribeType((int)CType.LongVarChar));
                stringBuilder.Append(this.DescribeType((int)CType.WChar));
                stringBuilder.Append(this.DescribeType((int)CType.WVarChar));
                stringBuilder.Append(this.DescribeType((int)CType.WLongVarChar));
                stringBuilder.Append(this.DescribeType((int)CType.SmallInt));
                stringBuilder.Append(this.DescribeType((int)CType.TinyInt));
                stringBuilder.Append(this.DescribeType((int)CType.Integer));
                stringBuilder.Append(this.DescribeType((int)CType.BigInt));
                stringBuilder.Append(this.DescribeType((int)CType.Real));
                stringBuilder.Append(this.DescribeType((int)CType.Float));
                stringBuilder.Append(this.DescribeType((int)CType.Decimal));
                stringBuilder.Append(this.DescribeType((int)CType.Double));
                stringBuilder.Append(this.DescribeType((int)CType.Bit));
                stringBuilder.Append(this.DescribeType((int)CType.Binary));
                stringBuilder.Append(this.DescribeType((int)CType.VarBinary));
                stringBuilder.Append(this.DescribeType((int)CType.LongVarBinary));
                stringBuilder.Append(this.DescribeType((int)CType.Numeric));
                stringBuilder.Append(this.DescribeType((int)CType.Guid));
                stringBuilder.Append(this.DescribeType((int)CType.TypeDate));
                stringBuilder.Append(this.DescribeType((int)CType.TypeTime));
                stringBuilder.Append(this.DescribeType((int)CType.TypeTimestamp));
                stringBuilder.Append(this.DescribeType((int)CType.DateTime));
                stringBuilder.Append(this.DescribeType((int)CType.Time));
                stringBuilder.Append(this.DescribeType((int)CType.Timestamp));
            }
            else
            { // add one
                // An unknown code, or an entry without info, adds no row and only reports the type
                // as unsupported.
                TypeEntry<CType> dtInfo = SqlTypeMap.GetEntry((CType)dataType);
                if (null == dtInfo ||
                    null == dtInfo.GetInfo())
                {
                    stringBuilder.Append(string.Format(
                        "The type '{0}' is not supported.", dataType));
                }
                else
                {
                    // Values come straight from the entry's info, in column order.
                    DataRow2 row = new DataRow2();
                    row.Add(dtInfo.GetInfo().TypeName);
                    row.Add(dtInfo.GetInfo().DataType);
                    row.Add(dtInfo.GetInfo().ColumnSize);
                    row.Add(dtInfo.GetInfo().LiteralPrefix);
                    row.Add(dtInfo.GetInfo().LiteralSuffix);
                    row.Add(dtInfo.GetInfo().CreateParams);
                    row.Add(dtInfo.GetInfo().Nullable);
                    row.Add(dtInfo.GetInfo().CaseSensitive);
                    row.Add(dtInfo.GetInfo().Searchable);
                    // Optional attributes that are null are written as 0 instead of null; the same
                    // rule covers auto-unique value, both scale bounds, datetime subcode, radix
                    // and interval precision.
                    if (null != dtInfo.GetInfo().UnsignedAttribute)
                    {
                        row.Add(dtInfo.GetInfo().UnsignedAttribute);
                    }
                    else
                    {
                        row.Add(0);
                    }
                    // FIXED_PREC_SCALE and LOCAL_TYPE_NAME are written without a null check.
                    row.Add(dtInfo.GetInfo().FixedPrecScale);

                    if (null != dtInfo.GetInfo().AutoUniqueValue)
                    {
                        row.Add(dtInfo.GetInfo().AutoUniqueValue);
                    }
                    else
                    {
                        row.Add(0);
                    }
                    row.Add(dtInfo.GetInfo().LocalTypeName);

                    if (null != dtInfo.GetInfo().MinimumScale)
                    {
                        row.Add(dtInfo.GetInfo().MinimumScale);
                    }
                    else
                    {
                        row.Add(0);
                    }

                    if (null != dtInfo.GetInfo().MaximumScale)
                    {
                        row.Add(dtInfo.GetInfo().MaximumScale);
                    }
                    else
                    {
                        row.Add(0);
                    }
                    // SQL_DATA_TYPE is written as is, without the null-to-0 substitution.
                    row.Add(dtInfo.GetInfo().SqlDataType);

                    if (null != dtInfo.GetInfo().SqlDatetimeSub)
                    {
                        row.Add(dtInfo.GetInfo().SqlDatetimeSub);
                    }
                    else
                    {
                        row.Add(0);
                    }

                    if (null != dtInfo.GetInfo().NumPrecRadix)
                    {
                        row.Add(dtInfo.GetInfo().NumPrecRadix);
                    }
                    else
                    {
                        row.Add(0);
                    }

                    if (null != dtInfo.GetInfo().IntervalPrecision)
                    {
                        row.Add(dtInfo.GetInfo().IntervalPrecision);
                    }
                    else
                    {
                        row.Add(0);
                    }

                    // AddRow creates the row set if needed, from whatever columns are declared by
                    // then.
                    this.AddRow(row);

                    // The message names the numeric code, as in "The type '12' is added." for code
                    // 12.
                    stringBuilder.Append(string.Format(
                        "The type '{0}' is added.", dataType));
                }
            }

            return stringBuilder.ToString();
        }
    }
}
