/*
 * Tests whether the text in a scratch buffer equals any one of six option strings. ValidateRecord
 * checks three of them and then defers to CheckHeader for the other three, and both methods
 * compare against the same buffer.
 */
namespace DataAccess
{
    internal class ValueTypeValidator : DataAccess.OptionParser
    {

        internal DataAccess.PlainStream sourceColumns;

        internal DataAccess.WriteCursor columnInfo;

        internal int columnCount;

        internal int rowIndex;

        internal DataAccess.WriteCursor valueInfo;

        internal DataAccess.ByteWriter valueWriter;

        internal DataAccess.ByteBuffer6 nameBuffer;

        /// <summary>
        /// Created along with the instance, so both checks have a buffer to read before anything
        /// else is assigned. Its text is the only input the two checks compare.
        /// </summary>
        protected internal DataAccess.ByteBuffer6 scratchBuffer = new DataAccess.ByteBuffer6();

        static ValueTypeValidator()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ValueTypeValidator(object a, object b) : base(a, b)
        {
        }

        /// <summary>
        /// Returns true on the first match. Because || stops evaluating once one term is true, a
        /// match on an early string skips the later decoder calls and CheckHeader.
        /// </summary>
        protected internal bool ValidateRecord()
        {
            return OptionParser.MatchOption(this.scratchBuffer.GetText(), DaemonDataSourceFactory.ResolveName('\u008C', 1, 1485158974, typeof(execmodel.BaseValue.NegatedFloatOperand)))
                || OptionParser.MatchOption(this.scratchBuffer.GetText(), MelmeTro.core.ConnectionOption.DecodeString(2, 1116070561, 4))
                || OptionParser.MatchOption(this.scratchBuffer.GetText(), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.KeyInfo), 7, 1094174929))
                || this.CheckHeader();
        }

        /// <summary>
        /// Can also be called alone to test only the last three strings, without the three checked
        /// in ValidateRecord.
        /// </summary>
        protected internal bool CheckHeader()
        {
            return OptionParser.MatchOption(this.scratchBuffer.GetText(), ResponseParser.DecodeStringFromTable(1, 851903702, '´'))
                || OptionParser.MatchOption(this.scratchBuffer.GetText(), nsoftware.IPWorks.ECertMgr.DecodeString(15, 0, 675241728))
                || OptionParser.MatchOption(this.scratchBuffer.GetText(), MelmeTro.core.MIMEPart.DecodeString(null, 3, 'e', 279024731));
        }
    }
}
