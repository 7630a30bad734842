/*
 * Works out a column's size, precision and scale from the raw metadata strings and a numeric data
 * type code, and returns them as a three-element array. Defaults and limits come from the data
 * configuration of an EvdeFenConnection or, for any other connection, from GetConfigValue with
 * DbOptions keys. Each data type branch combines the parsed values, the configured defaults and
 * the MetadataUtilExt platform adjustments. Final clamps then keep scale at or below precision,
 * and precision at or below column size.
 */
using EvdeFen.Sql;
using DataAccess;

namespace MelmeTro.core
{
    public partial class MetadataUtil
    {
        /// <summary>
        /// Returns column size, precision and scale in that order, each starting at -1. The isKey
        /// flag is only consulted in the data type 16 branch.
        /// </summary>
        public static int[] ResolveColumnSize(IDataConnection connection, int dataType, string columnSizeValue, string precisionValue, string scaleValue, bool isKey)
        {
            // Each default stays null when the configuration supplies nothing, so the branches
            // below keep the parsed or platform value instead.
            int? defaultStringColumnSize = null;
            int? defaultBooleanColumnSize = null;
            int? defaultDateTimeColumnSize = null;
            int? defaultTimeColumnSize = null;
            int? defaultDateColumnSize = null;
            int? defaultDecimalPrecision = null;
            int? defaultDecimalScale = null;
            int? defaultTimeStampScale = null;
            int? maxPrecision = null;
            int? maxKeyColumnSize = null;

            // Both paths fill the same ten variables, so the switch below does not depend on the
            // connection type.
            if (connection is EvdeFenConnection)
            {
                defaultStringColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().DefaultStringColumnSize;
                defaultBooleanColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().BooleanColumnSize;
                defaultDateTimeColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().DateTimeColumnSize;
                defaultDateColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().DateColumnSize;
                defaultTimeColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().TimeColumnSize;
                defaultDecimalPrecision = ((EvdeFenConnection)connection).GetDataConfiguration().DefaultDecimalPrecision;
                defaultDecimalScale = ((EvdeFenConnection)connection).GetDataConfiguration().DefaultDecimalScale;
                defaultTimeStampScale = ((EvdeFenConnection)connection).GetDataConfiguration().DefaultTimeStampScale;
                maxPrecision = ((EvdeFenConnection)connection).GetDataConfiguration().MaxPrecision;
                maxKeyColumnSize = ((EvdeFenConnection)connection).GetDataConfiguration().MaxKeyColumnSize;
            }
            else
            {
                defaultStringColumnSize = GetConfigValue(connection, DbOptions.DefaultStringColumnSize);
                defaultBooleanColumnSize = GetConfigValue(connection, DbOptions.BooleanColumnSize);
                defaultDateTimeColumnSize = GetConfigValue(connection, DbOptions.DateTimeColumnSize);
                defaultDateColumnSize = GetConfigValue(connection, DbOptions.DateColumnSize);
                defaultTimeColumnSize = GetConfigValue(connection, DbOptions.TimeColumnSize);
                defaultDecimalPrecision = GetConfigValue(connection, DbOptions.DefaultDecimalPrecision);
                defaultDecimalScale = GetConfigValue(connection, DbOptions.DefaultDecimalScale);
                defaultTimeStampScale = GetConfigValue(connection, DbOptions.DefaultTimeStampScale);
                maxPrecision = GetConfigValue(connection, DbOptions.MaxPrecision);
                maxKeyColumnSize = GetConfigValue(connection, DbOptions.MaxKeyColumnSize);
            }

            // The value -1 marks "not supplied", and later tests such as columnSizeInt <= 0 and
            // precision < 0 rely on it.
            int columnSizeInt = -1;
            int precision = -1;
            int scale = -1;

            // An empty or unparseable size leaves -1 in place, because the empty catch swallows
            // the parse failure.
            if (!Utilities.IsNullOrEmpty(columnSizeValue))
            {
                try
                {
                    columnSizeInt = int.Parse(columnSizeValue);
                }
                catch
                {
                }
            }

            switch (dataType)
            {
                case 16:
                    // A zero, negative or missing size, for example "0" or "abc", is replaced by
                    // the configured default string size when one exists.
                    if (columnSizeInt <= 0 && defaultStringColumnSize.HasValue)
                    {
                        columnSizeInt = defaultStringColumnSize.Value;
                    }
                    // For key columns, the key size limit comes from maxKeyColumnSize or else from
                    // the provider configuration, which falls back to 255.
                    // TableBuilder.ComputeSlot receives that limit and the current size, and its
                    // result replaces the size.
                    if (isKey)
                    {
                        int keyColumnSize = maxKeyColumnSize.HasValue
                            ? maxKeyColumnSize.Value
                            : ProviderOptions.Configurations.GetConfigAsInteger(DbOptions.MaxKeyColumnSize, 255);
                        columnSizeInt = TableBuilder.ComputeSlot(keyColumnSize, columnSizeInt, 803, '\u0342');
                    }
                    break;
                case 3:
                    // The configured boolean size replaces any parsed size, not just a missing
                    // one.
                    if (defaultBooleanColumnSize.HasValue)
                    {
                        columnSizeInt = defaultBooleanColumnSize.Value;
                    }
                    // Scale is adjusted first because GetPlatformColumnSize takes the scale, and
                    // precision is derived last from the adjusted size. The other branches repeat
                    // this order.
                    scale = MetadataUtilExt.GetPlatformScale(dataType, scale);
                    columnSizeInt = MetadataUtilExt.GetPlatformColumnSize(dataType, columnSizeInt, scale);
                    precision = MetadataUtilExt.GetPlatformPrecision(dataType, columnSizeInt);
                    break;
                case 5:
                case 6:
                case 17:
                    // Only one of the three defaults applies, chosen by data type. Like the
                    // boolean default, it overrides a parsed size.
                    if (17 == dataType && defaultTimeColumnSize.HasValue)
                    {
                        columnSizeInt = defaultTimeColumnSize.Value;
                    }
                    else if (6 == dataType && defaultDateTimeColumnSize.HasValue)
                    {
                        columnSizeInt = defaultDateTimeColumnSize.Value;
                    }
                    else if (5 == dataType && defaultDateColumnSize.HasValue)
                    {
                        columnSizeInt = defaultDateColumnSize.Value;
                    }
                    // Only this branch and the 7/8/15 branch parse scaleValue. The other branches
                    // pass -1 to GetPlatformScale.
                    if (!Utilities.IsNullOrEmpty(scaleValue))
                    {
                        try
                        {
                            scale = int.Parse(scaleValue);
                        }
                        catch
                        {
                        }
                    }
                    // The timestamp scale default applies only to types 6 and 17, and only when
                    // the scale is zero, negative or unparsed. Type 5 keeps whatever was parsed.
                    if ((6 == dataType || 17 == dataType) && scale <= 0 && defaultTimeStampScale.HasValue)
                    {
                        scale = defaultTimeStampScale.Value;
                    }
                    scale = MetadataUtilExt.GetPlatformScale(dataType, scale);
                    columnSizeInt = MetadataUtilExt.GetPlatformColumnSize(dataType, columnSizeInt, scale);
                    precision = MetadataUtilExt.GetPlatformPrecision(dataType, columnSizeInt);
                    // Keeps scale below size; for example, size 8 with scale 9 becomes scale 7.
                    if (scale > columnSizeInt)
                    {
                        scale = columnSizeInt - 1;
                    }
                    break;
                case 7:
                case 8:
                case 15:
                    // For type 7 the default precision is set first and also fills a missing size.
                    // A parseable precisionValue below then overrides the precision but not the
                    // size.
                    if (7 == dataType && defaultDecimalPrecision.HasValue)
                    {
                        precision = defaultDecimalPrecision.Value;
                        if (columnSizeInt <= 0)
                        {
                            columnSizeInt = defaultDecimalPrecision.Value;
                        }
                    }
                    if (!Utilities.IsNullOrEmpty(precisionValue))
                    {
                        try
                        {
                            precision = int.Parse(precisionValue);
                        }
                        catch
                        {
                        }
                    }
                    if (!Utilities.IsNullOrEmpty(scaleValue))
                    {
                        try
                        {
                            scale = int.Parse(scaleValue);
                        }
                        catch
                        {
                        }
                    }
                    // The test here is < 0, so an explicit scale of 0 is kept, unlike the <= 0
                    // test in the timestamp branch.
                    if (7 == dataType && scale < 0 && defaultDecimalScale.HasValue)
                    {
                        scale = defaultDecimalScale.Value;
                    }
                    scale = MetadataUtilExt.GetPlatformScale(dataType, scale);
                    columnSizeInt = MetadataUtilExt.GetPlatformColumnSize(dataType, columnSizeInt, scale);
                    // Platform precision is used only when neither the default nor precisionValue
                    // produced one.
                    if (precision < 0)
                    {
                        precision = MetadataUtilExt.GetPlatformPrecision(dataType, columnSizeInt);
                    }
                    // With a maximum of 38 and a precision of 40, both size and precision become
                    // 38. A scale of 40 then drops to 37 in the check below.
                    if (maxPrecision.HasValue && precision > maxPrecision.Value)
                    {
                        columnSizeInt = precision = maxPrecision.Value;
                    }
                    if (scale > columnSizeInt)
                    {
                        scale = columnSizeInt - 1;
                    }
                    break;
                default:
                    // Types without a branch ignore precisionValue and scaleValue entirely and
                    // take all three values from the platform adjustments.
                    scale = MetadataUtilExt.GetPlatformScale(dataType, scale);
                    columnSizeInt = MetadataUtilExt.GetPlatformColumnSize(dataType, columnSizeInt, scale);
                    precision = MetadataUtilExt.GetPlatformPrecision(dataType, columnSizeInt);
                    break;
            }

            // These clamps run after every branch. For example, size 10, precision 12 and scale 15
            // end as precision 10 and scale 10.
            if (precision > columnSizeInt)
            {
                precision = columnSizeInt;
            }

            if (scale > precision)
            {
                scale = precision;
            }

            // Callers read index 0 as column size, 1 as precision and 2 as scale.
            int[] columnSize = new int[3];
            columnSize[0] = columnSizeInt;
            columnSize[1] = precision;
            columnSize[2] = scale;

            return columnSize;
        }
    }
}
