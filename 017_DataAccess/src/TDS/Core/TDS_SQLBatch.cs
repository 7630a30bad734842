/*
 * Mutable pair of batch headers and SQL text, both publicly settable.
 */
using System;

namespace TDS.Core
{
    public class TDS_SQLBatch
    {
        public TDS_ALL_HEADERS headers;
        public String sqlText;
    }
}
