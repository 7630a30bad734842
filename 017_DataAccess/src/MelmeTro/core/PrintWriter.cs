/*
 * A StringWriter subtype whose static constructor registers the DataAccess resource resolver
 * before first use.
 */
using System.IO;

namespace MelmeTro.core
{
    public class PrintWriter : StringWriter
    {
        public PrintWriter()
        {
        }

        static PrintWriter()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
