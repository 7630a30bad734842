/*
 * Holds one data type's description as public fields for callers to fill in and read; the class
 * does no validation or computation.
 */
namespace prirolor
{
    public class DataTypeInfo
    {
        public string TypeName;
        public int ProviderDbType;
        public int ColumnSize;
        public string CreateFormat;
        public string CreateParameters;
        public string DataType;
        public string MaximumScale;
        public string MinimumScale;
        /// <summary>
        /// Both flags start true, so an instance whose flags are never set reports fixed length and
        /// fixed precision and scale.
        /// </summary>
        public bool IsFixedLength = true;
        public bool IsFixedPrecisionScale = true;
    }
}
