/*
 * Turns any non-null value into a string through the converter set to the options' culture,
 * returning DBNull for null; any failure is rethrown as MIRORELException with a message taken from
 * the caught exception.
 */
using prirolor;
using MelmeTro;
using MelmeTro.core;
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
namespace DataAccess {
    internal sealed class StringValueCast : IValueCast {
        public object Cast(object value, BulkWriteOptions options) {
            if (value == null) {
                return DBNull.Value;
            }

            try {
                // The culture is set on the shared Default converter before each conversion; an
                // unknown culture name throws here and is wrapped by the catch.
                CoreTypeConverter.Default.SetCulture(new CultureInfo(options.Culture));
                return CoreTypeConverter.Default.ConvertToString(value);
            } catch (Exception exception) {
                throw new MIRORELException(MIMEPart.Ⴃ(null, 6, '\u0095', 278969391), FileMakerDataAccess.GetExceptionMessage<Exception>(exception, 'ǆ', 463));
            }
        }

        public StringValueCast() {
        }
        static StringValueCast() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct CultureState {
            internal Hashtable Values;
        }
    }
}
