/*
 * Stores settings as getter and setter pairs over a private TableState value and the mode and
 * label2 fields, which this class uses without declaring. Each getter returns one field and its
 * paired setter overwrites that same field with no checks, so the method names do not show which
 * field is touched. The constructor passes its three arguments to StreamBuffer and then gives
 * every field a default before any accessor can run.
 */
using System;

namespace DataAccess
{
    internal sealed class ConnectionSettings12 : StreamBuffer
    {
        private EvdeFen.Functions.SYSUTCDATETIME.TableState state;

        /// <summary>
        /// Cloning is refused: every call throws AppException with code 702 instead of returning a
        /// copy.
        /// </summary>
        public override object Clone()
        {
            throw new AppException(702, nsoftware.IPWorks.ECertMgr.Ⴍ(4, 8, 675194968));
        }

        public string GetHeaderSeparator()
        {
            return state.Catalog as string;
        }

        public void SetTitle(string value)
        {
            state.Catalog = value as string;
        }

        public int EnsureData()
        {
            return state.NameLimit;
        }

        public void SetPriority(int value)
        {
            state.NameLimit = value;
        }

        public string GetQuoteString()
        {
            return state.Schema as string;
        }

        public void SetAlias(string value)
        {
            state.Schema = value as string;
        }

        public int GetBlockSize()
        {
            return mode;
        }

        public void SetLimit3(int value)
        {
            mode = value;
        }

        public string GetData()
        {
            return label2;
        }

        public void SetCaption(string value)
        {
            label2 = value;
        }

        public int GetOsMajorVersion()
        {
            return state.Flags;
        }

        public void SetCount(int value)
        {
            state.Flags = value;
        }
        /// <summary>
        /// Runs once, before the first instance is built, so the resource resolver is registered
        /// before the constructor decodes its default strings.
        /// </summary>
        static ConnectionSettings12()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct Buffer
        {
            internal uint[] values;
        }
        internal ConnectionSettings12(ChannelStream a, string b, string c) : base(a, b, c)
        {
            // The three string fields get decoded text and the three integer fields start at zero.
            this.state.Catalog = ResponseParser.DecodeStringAlternate(4, 333513046, 'b');
            this.state.NameLimit = 0;
            this.state.Schema = ResponseParser.DecodeStringAlternate(6, 333513044, '\u009D');
            mode = 0;
            label2 = ResponseParser.DecodeStringAlternate(0, 333513042, 'I');
            this.state.Flags = 0;
        }
    }
}
