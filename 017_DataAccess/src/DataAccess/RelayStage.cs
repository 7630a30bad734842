/*
 * Carries two ShortMessage frames one after the other. WriteTo puts both into a single buffer
 * wrapped with Length. ParseBody reads the second frame only once the first is done, and reads the
 * trailing value only after both are done.
 */
namespace DataAccess {
    internal sealed class RelayStage : MessageBase {

        internal ShortMessage First = new ShortMessage();
        internal ShortMessage Second = new ShortMessage();
        public RelayStage() {
            base.Length = 48;
        }

        public override void WriteTo(ByteBuffer4 pk) {
            ByteBuffer4 pmulsp = null;

            pmulsp = new ByteBuffer4();
            First.WriteTo(pmulsp);

            Second.WriteTo(pmulsp);

            pmulsp.WrapAs(Length);
            pk.Append(pmulsp.ToArray());
        }

        protected internal override int ParseBody(byte[] dmg, int dmi) {
            int smlb = default(int);

            // If First is incomplete, the call returns its offset, and Second is not touched until
            // a later call.
            dmi = First.ParseFrame(dmg, dmi);
            if(First.IsDone) {
                dmi = Second.ParseFrame(dmg, dmi);
                if(Second.IsDone) {
                    dmi = ReadEscapedValue(dmg, dmi);
                }
            }
            smlb = dmi;
            return smlb;
        }
    }
}
