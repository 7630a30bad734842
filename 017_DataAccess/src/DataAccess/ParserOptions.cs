/*
 * Plain holder of option fields with public initializers. These are -1 for Priority, StartIndex,
 * EndIndex and LimitCount, 60 for Timeout, 0 for Offset, false for IsEnabled, and null for every
 * string field. Its static constructor registers the resource resolver.
 */
using System;

namespace DataAccess
{

    internal sealed class ParserOptions
    {

        static ParserOptions()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public int Priority = -1;

        public string Title = null;

        public string Description = null;

        public string Link = null;

        public string Author = null;

        public string Category = null;

        public string Guid = null;

        public int Timeout = 60;

        public string Language = null;

        public int Offset = 0;

        public string Comments = null;

        public string Source = null;

        public int StartIndex = -1;

        public int EndIndex = -1;

        public bool IsEnabled = false;

        public int LimitCount = -1;
    }
}
