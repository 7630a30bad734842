/*
 * Provides SYSDATETIME as a function on top of CurrentTimestampFunction2: evaluation is inherited
 * unchanged, and only the descriptor is replaced.
 */
namespace App.Messaging
{
    internal class SysDateTimeFunction2 : CurrentTimestampFunction2, ElementFormatterBase
    {
        public override string Describe()
        {
            return "<mirorel:info title='SYSDATETIME()' desc='Returns the current time stamp as a datetime value of the database system. It is equal to GETDATE and CURRENT_TIMESTAMP.'><ns prefix=SqlDate         name=http://www.vendor.example/formatters/string /><output desc='Returns the current time stamp of the database system.' xs:type='datetime'/></mirorel:info>";
        }
    }
}
