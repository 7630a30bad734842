/*
 * Handles an incoming message at most once per session. It flags the transform as authenticated,
 * reads a list of typed entries and checks that the bytes consumed match the given length. It then
 * takes a 16-bit value from the first entry of type 40, requires it to appear in a configured list
 * of codes, stores it as the header length and builds the server response.
 */
namespace DataAccess {
   internal sealed partial class ChannelSession4 {
      private void ParseEntries(BinaryBuffer a, int b) {
         // A second call fails here, because the flag is set just below.
         if (context.Transform.IsAuthenticated) {
            ThrowError(10, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0011', 278935868));
         }
         context.Transform.IsAuthenticated = true;
         a.ReadInt16();
         // Starts at 2 to count the 16-bit field skipped above, so d ends as total bytes read.
         int d = 2;
         MelmeTro.core.j2cs.JavaVector e = new MelmeTro.core.j2cs.JavaVector();
         MelmeTro.core.j2cs.JavaVector f = new MelmeTro.core.j2cs.JavaVector();
         d += ReadValues(a, 2, 2, 2, e, f);
         if (d != b) {
            ThrowError(50, ReturnValueCommand.DecodeTableEntry(1079433486, 25, 2, 6L));
         }
         int g = 0;
         for (int h = 0; h < e.Size(); h++) {
            int i = (int)e.Get(h);
            if (i == 40) {
               byte[] j = (byte[])f.Get(h);
               // Reads big-endian: bytes 0x01, 0x1D give 285.
               g = j[0] & 255;
               g <<= 8;
               g |= j[1] & 255;
               break;
            }
         }
         // Zero means no type-40 entry was found, or it held zero.
         if (g == 0) {
            ThrowError(50, ReturnValueCommand.DecodeTableEntry(1079433552, 10, 4, 5L));
         }
         bool k = false;
         string[] l = ByteConverter.SplitTextFull(ResponseParser.DecodeStringFromTable(5, 851921837, 'Ë'), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 3, 675265673), true, false);
         for (int h = 0; h < l.Length; h++) {
            string m = l[h];
            int n = ResourceTables.ParseCodeValue(m);
            if (n == g) {
               k = true;
               break;
            }
         }
         if (!k) {
            ThrowError(50, MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringFromTable(5, 851931591, '®'), g, 'ʹ', 806));
         }
         context.Transform.HeaderLength = g;
         this.BuildServerResponse();
      }
   }
}
