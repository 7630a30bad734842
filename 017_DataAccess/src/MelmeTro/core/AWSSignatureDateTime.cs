/*
 * Wraps a DateTime for request signing, defaulting to the current UTC time when none is given; the
 * static UtcNow and both ToUTC overloads each build a fresh instance from DateTime.UtcNow.
 */
using System;

namespace MelmeTro.core
{
    internal class AWSSignatureDateTime : MIRORELDateTime
    {
        private TimeZone _zone;

        public AWSSignatureDateTime()
        {
            this._date = DateTime.UtcNow;
        }
        public AWSSignatureDateTime(DateTime d)
        {
            this._date = d;
        }
        public AWSSignatureDateTime(DateTime d, TimeZone tz)
        {
            this._date = d;
            this._zone = tz;
        }

        public static MIRORELDateTime UtcNow()
        {
            return new AWSSignatureDateTime().ToUTC() as MIRORELDateTime;
        }

        public override MIRORELDateTime ToUTC()
        {
            return ((MIRORELDateTime)ToUTC(null));
        }

        public AWSSignatureDateTime ToUTC(object timezone)
        {
            // The result comes from the clock at call time, not from this instance's stored date.
            return new AWSSignatureDateTime(DateTime.UtcNow);
        }

        public override string ToString(string format)
        {
            return this._date.ToString(format) as string;
        }


    }
}
