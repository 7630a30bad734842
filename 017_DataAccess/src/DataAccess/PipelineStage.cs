/*
 * Parses a message made of a header followed by an optional body, and chooses the body's reader by
 * comparing the header's Title with a fixed set of strings. Primary is always parsed first, and
 * nothing else happens until it is done. Whether the body is present is decided from the bytes
 * that follow the header when IsFinal is set, or from the length otherwise. A title that matches
 * none of the strings throws AppException 224. WriteTo writes Primary, then Buffer10 if it is
 * enabled, inside one wrapper of Length.
 */
namespace DataAccess {
    using nsoftware.core;

    /// <summary>
    /// Message made of a named header (Primary) and an optional body whose handler is chosen by
    /// Primary.Title.
    /// </summary>
    internal sealed class PipelineStage : MessageBase {

        internal TextBlock Primary = new TextBlock();
        internal DelegatingReader Buffer10 = new DelegatingReader(160);

        public PipelineStage(){
            Length = 48;
        }

        public PipelineStage(IDataEvents parent) {
            this.Events = parent;
            Length = 48;
        }

        public override void WriteTo(ByteBuffer4 pk) {
            ByteBuffer4 pmulsp = new ByteBuffer4();
            Primary.WriteTo(pmulsp);
            if(Buffer10.IsEnabled()) {
                Buffer10.WriteTo(pmulsp);
            }
            pmulsp.WrapAs(Length);
            pk.Append(pmulsp.ToArray());
        }

        protected internal override int ParseBody(byte[] dmg, int dmi) {
            int smdl = 0;
            int tmp = 0;

            dmi = Primary.ParseFrame(dmg, dmi);
            // An incomplete header stops parsing here, so the caller must call again with more
            // data.
            if(!Primary.IsDone) {
                return dmi;
            }
            // tmp is where the header ends; for example, Position 2 and Count 10 give 12, and a
            // message Count of 12 leaves no room for a body.
            tmp = Primary.Position + Primary.Count;
            if(IsFinal) {
                // Two bytes are needed to test for the double-zero that means no body, so with
                // fewer bytes the call returns without deciding.
                if(dmi + 1 >= dmg.Length) {
                    return dmi;
                }
                if(ReadByte(dmg, dmi) == 0 && ReadByte(dmg, dmi + 1) == 0) {
                    Buffer10.SetActive(false);
                }
            } else if(tmp >= Count) {
                Buffer10.SetActive(false);
            }

            if(Buffer10.IsEnabled()) {
                // Each title gets a new reader; the first four receive Events, while TypeRouter
                // and CounterFilter are built without it.
                if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, ResponseParser.DecodeStringAlternate(0, 333548395, '×'), '&', 'H')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new CompositeReader(Events));
                }
                else if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, MelmeTro.core.MIMEPart.DecodeString(null, 0, 'ÿ', 278923342), '̇', 'ͩ')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new ChannelRouter(Events));
                }
                else if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, MelmeTro.core.MIMEPart.DecodeString(null, 4, '¢', 278923137), ';', 'U')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new DataEventSink(Events));
                }
                else if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, ResponseParser.DecodeStringAlternate(1, 333552240, 'W'), 'Ȝ', 'ɲ')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new SecondaryRouter(Events));
                }
                else if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, MelmeTro.core.MIMEPart.DecodeString(null, 6, '¹', 278923242), ']', '3')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new TypeRouter());
                }
                else if(SmpSessionTable.KeysEqual<string, string>(Primary.Title, TDS.Core.TDS_Token.DecodeCachedString(typeof(PairNode), 3, 1094150472), '͖', '̸')) {
                    dmi = Buffer10.DecodeWith(dmg, dmi, new CounterFilter());
                }
                else {
                    // The exception message includes the title that was not recognised.
                    throw new AppException(224, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(dmi, 1116059235, 3), Primary.Title, 99, 117));
                }
            }

            // The trailing value is read only when there is no body or the body has been fully
            // decoded.
            if(!Buffer10.IsEnabled() || Buffer10.IsDone) {
                dmi = ReadEscapedValue(dmg, dmi);
            }
            smdl = dmi;
            return smdl;
        }

    }
}
