/*
 * Describes a return value's type as four fixed integers: data type code, column size, precision
 * and scale.
 */
namespace MelmeTro.core
{

    public class ReturnTypeInfo
    {
        /// <summary>
        /// Shared preset instance; all fields are readonly, so it cannot change once built.
        /// </summary>
        public static readonly ReturnTypeInfo BOOLEAN = new ReturnTypeInfo(3, 1, 1, 0);

        public readonly int DataType;
        public readonly int ColumnSize;
        public readonly int Precision;
        public readonly int Scale;

        public ReturnTypeInfo(int dataType, int columnSize, int precision, int scale)
        {
            DataType = dataType;
            ColumnSize = columnSize;
            Precision = precision;
            Scale = scale;
        }
    }
}
