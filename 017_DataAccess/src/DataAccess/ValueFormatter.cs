/*
 * Passes one argument through unchanged, so callers can inject raw XML, script or HTML into a
 * feed. The parameters are ignored, and the value is not escaped. The nested SqlQueryParts holds
 * columns, a condition and an output clause as plain fields. The static constructor registers the
 * resource resolver.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace DataAccess
{
    internal sealed class ValueFormatter : MIRORELFormatter
    {
        public String Format(String[] values, String[] parameters)
        {
            // The count check runs before the null check. So {"a","b"} reports the wrong number of
            // parameters, while {} and {null} both report that a text is expected.
            if (values.Length > 1)
            {
                throw LangRegistry.CreateException("atempt", "Wrong number of parameters", new object[0]);
            }
            if ((values.Length <= 0) || values[0] == null)
            {
                throw LangRegistry.CreateException("atempt", "Expects a text to apply to the formatter", new object[0]);
            }
            return ((string)values[0]) as string;
        }

        public String Info()
        {
            object info = "<SUMMARY>Returns the string given as argument. Usefull to inject xml, jscript or html on feeds</SUMMARY><SAMPLE>{@the_feed_parameter:xmlasis(...)}} Notice: You need to know where you inject and corectly handle the data</SAMPLE>";
            return ((string)info) as string;
        }

        static ValueFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static X509ExtensionCollection GetExtensions<T0>(T0 certificate, int key1, short key2) where T0 : X509Certificate2
        {
            // Returns the certificate's extensions only when key2 XOR key1 equals 43, for example
            // key1 = 43 and key2 = 0; any other pair yields null.
            if (((key2 ^ key1) - 43) != 0)
            {
                return null;
            }
            return certificate.Extensions;
        }

        /// <summary>
        /// Field-only container with an internal constructor. The three parts are set from outside
        /// after construction.
        /// </summary>
        internal sealed class SqlQueryParts
        {
            internal EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> Columns;

            internal EvdeFen.Sql.SqlConditionNode Condition;

            internal EvdeFen.Sql.SqlOutputClause OutputClause;

            internal SqlQueryParts()
            {
            }
        }
    }
}
