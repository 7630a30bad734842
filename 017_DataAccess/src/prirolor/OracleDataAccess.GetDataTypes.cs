/*
 * Supplies the Oracle-specific parts of a data access class. It holds a fixed catalogue of column
 * type descriptions and its own bulk-update column mapping, which is used only when the server
 * version's Ⴈ field is 11 or less. GetDataTypes builds a new list of thirteen DataTypeInfo entries
 * on each call. Each entry pairs a SQL type name with a provider type code, a size, a create
 * format and a Java type name. CreateUpdateMapping matches destination columns to source columns
 * by name and returns destination indices, with the VARCHAR-routed matches first and the other
 * matches after them.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using EvdeFen.Sql;
using DataAccess;

namespace prirolor {
    public partial class OracleDataAccess : RealDbDataAccess {
        /// <summary>
        /// A new vector is returned on each call, so a caller that changes it does not affect later
        /// calls. Entries keep the order in which they are added. The single variable dt is reused,
        /// which works only because each block first assigns a new instance to it.
        /// </summary>
        protected internal override JavaVector GetDataTypes() {
            JavaVector types = new JavaVector();
            DataTypeInfo dt;

            // CreateFormat carries a composite-format placeholder {0} for the size, so filling it
            // with 200 would give VARCHAR2(200). ColumnSize caps this type at 4000.
            dt = new DataTypeInfo();
            dt.TypeName = "VARCHAR2";
            dt.ProviderDbType = 16;
            dt.ColumnSize = 4000;
            dt.CreateFormat = "VARCHAR2({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.String";
            dt.IsFixedLength = false;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            // This shares provider code 16 with VARCHAR2, but its format has no placeholder and
            // its size is int.MaxValue. A search by code alone that walks the list in order meets
            // VARCHAR2 first.
            dt = new DataTypeInfo();
            dt.TypeName = "VARCHAR";
            dt.ProviderDbType = 16;
            dt.ColumnSize = int.MaxValue;
            dt.CreateFormat = "VARCHAR";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.String";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            // NUMBER is described with 38 as its size and BigDecimal as its Java type, so its
            // values are treated as arbitrary-precision decimals.
            dt = new DataTypeInfo();
            dt.TypeName = "NUMBER";
            dt.ProviderDbType = 3;
            dt.ColumnSize = 38;
            dt.CreateFormat = "NUMBER({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.math.BigDecimal";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

             dt = new DataTypeInfo();
            dt.TypeName = "FLOAT";
            dt.ProviderDbType = 1;
            dt.ColumnSize = int.MaxValue;
            dt.CreateFormat = "FLOAT({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.Float";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            // This and BINARY_DOUBLE below both name java.lang.Double, but under codes 12 and 7. A
            // lookup from the Java type back to an entry therefore has two candidates.
            dt = new DataTypeInfo();
            dt.TypeName = "DOUBLE PRECISION";
            dt.ProviderDbType = 12;
            dt.ColumnSize = 38;
            dt.CreateFormat = "DOUBLE PRECISION({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.Double";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "INTEGER";
            dt.ProviderDbType = 11;
            dt.ColumnSize = 38;
            dt.CreateFormat = "INTEGER({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.Integer";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "DATE";
            dt.ProviderDbType = 10;
            dt.ColumnSize = 38;
            dt.CreateFormat = "DATE({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.sql.Date";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "TIMESTAMP";
            dt.ProviderDbType = 15;
            dt.ColumnSize = 38;
            dt.CreateFormat = "TIMESTAMP({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.sql.Timestamp";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "BIGINT";
            dt.ProviderDbType = 8;
            dt.ColumnSize = 38;
            dt.CreateFormat = "BIGINT({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.Long";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "BINARY_DOUBLE";
            dt.ProviderDbType = 7;
            dt.ColumnSize = 38;
            dt.CreateFormat = "BINARY_DOUBLE({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.Double";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

             dt = new DataTypeInfo();
            // The interval types and TIMESTAMP WITH TIMEZONE all carry java.lang.String, so values
            // of these types are described as text rather than as date or number objects.
            dt.TypeName = "INTERVAL YEAR";
            dt.ProviderDbType = 5;
            dt.ColumnSize = 7;
            dt.CreateFormat = "INTERVAL YEAR({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.String";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "INTERVAL DAY";
            dt.ProviderDbType = 17;
            dt.ColumnSize = 11;
            dt.CreateFormat = "INTERVAL DAY({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.String";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            dt = new DataTypeInfo();
            dt.TypeName = "TIMESTAMP WITH TIMEZONE";
            dt.ProviderDbType = 6;
            dt.ColumnSize = 11;
            dt.CreateFormat = "TIMESTAMP WITH TIMEZONE({0})";
            dt.CreateParameters = null;
            dt.DataType = "java.lang.String";
            dt.IsFixedLength = true;
            dt.IsFixedPrecisionScale = true;
            dt.MaximumScale = null;
            dt.MinimumScale = null;
            types.Add(dt);

            return types;
        }

        /// <summary>
        /// The result is as long as destinationSchema, and its slots hold destination column
        /// indices, not source indices. It lists which destination columns to write and in what
        /// order.
        /// </summary>
        protected internal override int[] CreateUpdateMapping(ColumnInfo[] sourceSchema, ColumnInfo[] destinationSchema, BulkWriteOptions options)
        {
            // When Ⴈ is above 11, the base class mapping is returned and none of the code below
            // runs.
            if (GetServerVersion().Ⴈ > 11)
              return base.CreateUpdateMapping(sourceSchema, destinationSchema, options);

            // Any slot not filled from the two lists stays at the default 0, unless the option
            // check further down overwrites it with -1.
            int[] mapping = new int[destinationSchema.Length];
            var needTrunc = new JavaVector<int>();
            var isSame = new JavaVector<int>();
            for (int i = 0; i < destinationSchema.Length; i++)
            {
                ColumnInfo column = destinationSchema[i];
                // A destination column with no source match (-1) joins neither list, so the filled
                // part of the array is shorter than its length.
                int matchColumn = TableOperations.FindColumnIndex(sourceSchema, column.GetColumnName(), options.CaseSensitive);
                if (matchColumn != -1)
                {
                    ColumnInfo sourceCol = sourceSchema[matchColumn];
                    // A matched source column with type code 16 and a size of at most 4000 goes
                    // through the inner test. Every other matched column is added to isSame.
                    if (sourceCol.GetDataType() == 16 // VARCHAR
                        && sourceCol.GetColumnSize() <= 4000)
                    {
                        if (sourceCol.GetDataType() == 1)
                            isSame.Add(i);
                        else
                            needTrunc.Add(i);
                    }
                    else
                    {
                        isSame.Add(i);
                    }
                }
            }
            // start is the next free slot. needTrunc indices are copied first and isSame indices
            // after them. For example, say destination column 1 needs truncation, columns 0 and 3
            // are the same, and column 2 has no match. The array then becomes [1, 0, 3, 0], where
            // the last 0 is only the unfilled default.
            int start = 0;
            for (int i = 0; i < needTrunc.Size(); i++)
            {
                mapping[start] = needTrunc.Get(i);
                start++;
            }

            for (int i = 0; i < isSame.Size(); i++)
            {
                mapping[start] = isSame.Get(i);
                start++;
            }
            // When action 4 is set, every slot left after the copied indices becomes -1. The
            // example above then reads [1, 0, 3, -1], so the trailing slot can no longer be
            // mistaken for column 0.
            if (options.CheckAction(4))
            {
                while (start < mapping.Length)
                {
                    mapping[start] = -1;
                    start++;
                }
            }
            return mapping;
        }
    }

}
