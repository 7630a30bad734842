/*
 * Holds a long either in its own field, when dnv is null, or at position dnw + 8 through dnv, and
 * can move dnw forward in steps of 12.
 */
namespace so190b
{
    internal sealed class LongRecord : cwZ
    {
        private long localValue;
        public LongRecord(cSp buffer, int offset)
            : base(buffer, offset)
        { }
        public LongRecord() : base() { }
        public long GetValue()
        {
            long result;
            if (dnv == null)
                result = localValue;
            else
                result = dnv.A((dnw + 8));
            return result;
        }
        public void SetValue(long value)
        {
            if (dnv == null)
                localValue = value;
            else
                dnv.P((dnw + 8), value);
        }
        public static cwX ToRecord(LongRecord record)
        {
            cwX result = new cwX(record.dnv, record.dnw);
            return result;
        }
        public int Advance(int count)
        {
            // Each count moves dnw by 12, so Advance(2) from 0 leaves and returns 24.
            dnw += count * 12;
            int result = dnw;
            return result;
        }
    }}
