/*
 * Finds a session key among key entries, uses it to decrypt an encrypted stream, then hashes the
 * decrypted content and checks signature entries against it. WriteElements searches the item list
 * twice, first calling FindEntry with false and then with true, and stops once a key fills the
 * buffer. HashStream feeds each content chunk to every hash algorithm and to state.Ⴅ, then parses
 * the trailing bytes into entries. HashPart turns one signature check into a result code of 0, 1
 * or 2.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess {
internal sealed partial class CacheWriter : OpenpgpComponentBase, IChunkReporter, IChunkSource
{
private void WriteElements(Envelope2 a, ItemList b, bool c, bool d, bool e, StatusResponseHandler f) {
SecureChannel2 l;
RecordBase m;
ByteBuffer6 g = new ByteBuffer6();
ByteBuffer6 h = new ByteBuffer6();
byte i = 0;
int j = 0;
// The loop stops as soon as h holds key bytes, so the first matching entry wins and later entries
// are never tried.
while (h.GetLength() <= 0 && j < b.CountItems()) {
Envelope2 k = (Envelope2)b.GetValueAt(j);
if (k.GetMode() == 1) {
l = (SecureChannel2)(object)k;
g.Clear();
// The quote string is written in encoded form (argument 8), and that text is the lookup key for
// FindEntry.
CryptoHelpers2.WriteEncodedBlock(l.GetQuoteString(), 8, g);
m = FindEntry(g.GetText(), false);
if (m != null) {
((Session)(object)m).SetListener(this);
((Session)(object)m).CopyRecordTo(l);
h.SetBytes(l.Process(), l.BeginWrite());
i = l.BeginRead();
}
}
else if (k.GetMode() == 3) {
if (!CryptoHelpers2.IsNonEmptyString(ReadCloneText())) {
EncryptedPayload n = (EncryptedPayload)k;
n.EncryptInto(ReadCloneText(), h);
i = n.GetCrLf();
}
}
j++;
}
ByteBuffer6 o = new ByteBuffer6();
o.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u008B', 279026370));
o.AppendText(CryptoHelpers2.LookupMnemonic(i));
// The stage-one text reports i, which is still 0 unless the first pass found a key.
this.WriteStageOne(o.GetText());
j = 0;
// Second pass over the same packets; a key found here sets i to its algorithm.
while (h.GetLength() <= 0 && j < b.CountItems()) {
Envelope2 k = (Envelope2)b.GetValueAt(j);
if (k.GetMode() == 1) {
l = (SecureChannel2)(object)k;
g.Clear();
CryptoHelpers2.WriteEncodedBlock(l.GetQuoteString(), 8, g);
// This pass differs only in passing true to FindEntry, and it is skipped entirely when the first
// pass already filled h.
m = FindEntry(g.GetText(), true);
if (m != null) {
((Session)(object)m).SetListener(this);
((Session)(object)m).CopyRecordTo(l);
h.SetBytes(l.Process(), l.BeginWrite());
i = l.BeginRead();
}
}
j++;
}
// An empty h here means neither pass produced key bytes, so error 130 is thrown.
if (h.GetLength() <= 0) {
throw new AppException(130, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.ERSA), 0, 1094149149));
}
// The algorithm byte must appear in the first 8 entries of WideTable; otherwise error 125 reports
// its mnemonic.
if (!CryptoHelpers2.ContainsByte(LookupTables2.WideTable, 8, i)) {
ByteBuffer6 p = new ByteBuffer6();
p.AppendText(ResponseParser.DecodeStringFromTable(4, 851906412, '¾'));
p.AppendText(CryptoHelpers2.LookupMnemonic(i));
p.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProgressRelay), 3, 1094158637));
throw new AppException(125, p.GetText());
}
this.WriteStageTwo(MelmeTro.Formatters.toitalic.Ⴃ(991506537, 'Ó', 7));
// Mode 9 decrypts as a CfbStream and mode 18 as an EncryptedStream; any other mode skips
// decryption but still sets state.Ⴈ.
if (a.GetMode() == 9) {
CfbStream q = (CfbStream)(object)a;
q.DecryptRecord(h.GetBytes(), h.GetLength(), i);
this.WriteEntries(q, c, d, e, f);
}
else if (a.GetMode() == 18) {
EncryptedStream r = (EncryptedStream)(object)a;
r.InitializeDecryption(h.GetBytes(), h.GetLength(), i);
this.WriteEntries(r, c, d, e, f);
r.IsMarked();
}
state.Ⴈ = true;
}
private void HashStream(PagedStreamBuffer a) {
object i;
ByteBuffer6 b = new ByteBuffer6();
ByteBuffer6 c = new ByteBuffer6();
c.AppendText(a.ReadName());
ItemList d = new ItemList();
ByteBuffer6 e = new ByteBuffer6();
if (c.GetLength() > 0) {
int f = 0, g = 0;
ByteBuffer6 h = new ByteBuffer6();
do {
g = f;
// Each separator-delimited token is trimmed and parsed into an algorithm code. f++ steps past the
// separator, and the loop ends after the last token, where f was set to the length.
f = c.IndexOf(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675265676), g);
if (f < 0) {
f = c.GetLength();
}
h.SetBytes(c.GetBytesFrom(g), f - g);
h.Trim();
e.AppendByte(CryptoHelpers2.ParseStatusCode(h.GetText()));
i = CryptoHelpers2.CreateHashAlgorithm((int)CryptoHelpers2.ParseStatusCode(h.GetText()));
MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(d, i as HashAlgorithm, 318, 271);
f++;
} while (f <= c.GetLength());
}
for (
int j = 0;
j<7;
j++) {
// e receives each code byte in the same order as the algorithms created for d.
e.AppendByte(LookupTables2.ShortTable[j]);
i = CryptoHelpers2.CreateHashAlgorithm((int)LookupTables2.ShortTable[j]);
MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(d, (HashAlgorithm)i, 728, 745);
}
var k = new byte[0x20000];
ByteBuffer6 l = new ByteBuffer6();
ByteBuffer6 m = new ByteBuffer6();
int n = 0;
do {
try {
n = a.ReadCore(k, 0x20000, true);
if (n > 0) {
l.Clear();
// Each chunk is split into l, which every algorithm hashes at once, and m, which is hashed only
// when a read returns 0.
CryptoHelpers2.SplitBufferSections(k, n, false, l, m);
for (
int j = 0;
j<d.CountItems();
j++) {
i = d.GetValueAt(j);
CryptoHelpers2.ComputeHashRange(i as HashAlgorithm, l.GetBytes(), 0, l.GetLength());
}
// The raw chunk also goes to state.Ⴅ, whatever the split did.
state.Ⴅ.ႤႣ(k, 0, n);
}
else {
ByteBuffer6 o = new ByteBuffer6();
while (true) {
CryptoHelpers2.CopyBuffer(m, o);
if (o.GetLength() <= 0) {
break;
}
for (
int j = 0;
j<d.CountItems();
j++) {
i = d.GetValueAt(j);
CryptoHelpers2.ComputeHashChunk(i as HashAlgorithm, o.GetBytes(), o.GetLength());
}
}
}
} catch (IOException IOEx) {
throw new AppException(IOEx, 116, ResponseParser.DecodeStringAlternate(3, 333562477, 'Ò'));
} catch (CryptographicException CryptoEx) {
throw new AppException(CryptoEx);
}
} while (n >= 0);
ByteBuffer6 r = new ByteBuffer6();
// Reading with false afterwards collects the trailing bytes, which PayloadCodec then parses into
// entries.
while ((n = a.ReadCore(k, 0x20000, false)) > 0) {
r.Append(k, n);
}
ItemList s = new ItemList();
PayloadCodec.WriteBuffer(s, r.GetBytes(), r.GetLength());
b.AppendText(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u009A', 279026475));
b.AppendInt(s.CountItems());
this.WriteStageTwo(b.GetText());
this.WriteEntries(s);
for (
int j = 0;
j<s.CountItems();
j++) {
Envelope2 t = (Envelope2)s.GetValueAt(j);
// Only mode-2 entries are digested, using the code list e and the hash objects in d.
if (t.GetMode() == 2) {
HandshakeSession2 u = (HandshakeSession2)t;
ComputeDigests(u, e, d);
}
}
}
private void HashPart(HandshakeSession2 a, HashAlgorithm b) {
ByteBuffer6 c = new ByteBuffer6();
CryptoHelpers2.WriteEncodedBlock(a.GetKeyBytes(), 8, c);
AppendTriple(c.GetText(), CryptoHelpers2.GetCodeName(a.Process()), CryptoHelpers2.LookupCharName(a.GetHeaderSeparator()));
// d starts at 2, meaning no Session matched. It becomes 0 if VerifyHash succeeds and 1 if it
// fails.
int d = 2;
object e = null;
e = this.ႭႭႠ(c.GetText());
if (e as Session != null) {
bool f = false;
f = (e as Session).VerifyHash(a, c.GetText(), b);
d = f == true ? 0 : 1;
}
// The results 2 and 1 raise errors 114 and 119 only when IsVerified is set. Otherwise the code is
// recorded for the key text.
if (IsVerified) {
if (d == 2) {
throw new AppException(114, MelmeTro.core.ConnectionOption.DecodeString(11, 1116076671, 5));
}
if (d == 1) {
throw new AppException(119, ResponseParser.DecodeStringFromTable(6, 851905800, '%'));
}
}
this.AppendIntValue(c.GetText(), d);
}
}}
