using System;

using MelmeTro.core;

namespace DataAccess
{
    internal abstract class CodecBase
    { 
        protected internal IKeyEncoder Header = null;
        protected internal IKeyBlob Footer = null;
        protected internal int Version = 0;

        /// <summary>
        /// Registration runs once per type, before first use of any codec class.
        /// </summary>
        static CodecBase()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public abstract int GetFlags();

        /// <summary>
        /// An empty or missing tag falls back to a plain parse; only a tag measuring above zero is
        /// passed on.
        /// </summary>
        protected internal static SqlExpression2 CreateCodec(string name, string tag)
        {
            if (tag == null || execmodel.ExistsExecutor.Measure<string>(tag, 'ρ', 'ϵ') <= 0)
                return SqlExpression2.Parse(name);
            else
                return SqlExpression2.ParseWithTag(name, tag);
        }

        public IKeyEncoder GetHeader()
        {
            IKeyEncoder header = this.Header;
            return header;
        }

        public IKeyBlob GetFooter()
        {
            IKeyBlob footer = Footer;
            return footer;
        }

        public int GetVersion()
        {
            int version = Version;
            return version;
        }
    }
}
