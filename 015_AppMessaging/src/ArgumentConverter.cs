namespace App.Messaging
{
    /// <summary>
    /// The converter the SQL functions and the row cache read values with: each short name
    /// converts a value to one type and returns the given default for null.
    /// </summary>
    internal class ArgumentConverter : ValueConverter4
    {
        public string i(object value, string defaultValue)
        {
            return ToStringValue(value, defaultValue);
        }

        public int u(object value, int defaultValue)
        {
            return ToInt32(value, defaultValue);
        }

        public long g(object value, long defaultValue)
        {
            return ToInt64(value, defaultValue);
        }

        public short L(object value, short defaultValue)
        {
            return ToInt16(value, defaultValue);
        }

        public byte w(object value, byte defaultValue)
        {
            return ToByte(value, defaultValue);
        }

        public double E(object value, double defaultValue)
        {
            return ToDouble(value, defaultValue);
        }

        public float A(object value, float defaultValue)
        {
            return ToSingle(value, defaultValue);
        }

        public bool c(object value, bool defaultValue)
        {
            return ToBoolean(value, defaultValue);
        }

        public DateValue H(object value, DateValue defaultValue)
        {
            return ToDateValue(value, defaultValue);
        }
    }
}
