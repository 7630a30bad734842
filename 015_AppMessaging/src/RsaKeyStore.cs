/*
 * Keeps each part of an RSA key in its own byte buffer and converts between those buffers,
 * RSAParameters and key text. The setters and ImportParameters fill the buffers. ExportParameters
 * builds an RSAParameters from whichever buffers hold bytes, and the export methods pass it to
 * KeyCodec in the format chosen by exportMode. An import first checks the text's header in
 * ValidateKeyText, then decodes the text through KeyCodec into RSAParameters and stores the parts.
 */
using System.Security.Cryptography;
namespace App.Messaging {
internal sealed class RsaKeyStore : CloneableBase {
/// <summary>
/// Selects the export format: 0 uses WriteDefaultFormat, 2 uses WritePkcs8Format, and any other
/// value uses WriteStandardFormat.
/// </summary>
private int exportMode = 0;
private ByteBuffer2 exponent = new ByteBuffer2();
private ByteBuffer2 modulus = new ByteBuffer2();
private ByteBuffer2 primeP = new ByteBuffer2();
private ByteBuffer2 primeQ = new ByteBuffer2();
private ByteBuffer2 exponentP = new ByteBuffer2();
private ByteBuffer2 exponentQ = new ByteBuffer2();
private ByteBuffer2 coefficient = new ByteBuffer2();
private ByteBuffer2 privateExponent = new ByteBuffer2();
/// <summary>
/// These two buffers hold the most recently exported text, and Reset clears them along with the key
/// parts.
/// </summary>
private ByteBuffer2 publicKeyText = new ByteBuffer2();
private ByteBuffer2 privateKeyText = new ByteBuffer2();
public RsaKeyStore() {
Reset();
exportMode = 0;
}
public RsaKeyStore(byte[] modulusBytes, byte[] exponentBytes) : this() {
modulus.Append(modulusBytes);
exponent.Append(exponentBytes);
}
/// <summary>
/// This constructor fills the modulus, the private exponent, both primes and both CRT exponents,
/// and leaves the public exponent and the coefficient empty.
/// </summary>
public RsaKeyStore(byte[] modulusBytes, byte[] privateExponentBytes, byte[] primePBytes, byte[] primeQBytes, byte[] exponentPBytes, byte[] exponentQBytes) : this() {
modulus.Append(modulusBytes);
privateExponent.Append(privateExponentBytes);
primeP.Append(primePBytes);
primeQ.Append(primeQBytes);
exponentP.Append(exponentPBytes);
exponentQ.Append(exponentQBytes);
}
public byte[] GetExponent() {
return GetBytes(exponent);
}
public void SetExponent(byte[] value) {
// A null array gives a count of zero, which SetParameter treats as clearing the part.
SetParameter(exponent, value, 0, value == null ? 0 : value.Length);
}
public void SetExponent(byte[] value, int offset, int count) {
SetParameter(exponent, value, offset, count);
}
public byte[] GetModulus() {
return GetBytes(modulus);
}
public void SetModulus(byte[] value) {
SetParameter(modulus, value, 0, value == null ? 0 : value.Length);
}
public void SetModulus(byte[] value, int offset, int count) {
SetParameter(modulus, value, offset, count);
}
public byte[] GetPrimeQ() {
return GetBytes(primeQ);
}
public void SetPrimeQ(byte[] value) {
SetParameter(primeQ, value, 0, value == null ? 0 : value.Length);
}
public void SetPrimeQ(byte[] value, int offset, int count) {
SetParameter(primeQ, value, offset, count);
}
public byte[] GetPrimeP() {
return GetBytes(primeP);
}
public void SetPrimeP(byte[] value) {
SetParameter(primeP, value, 0, value == null ? 0 : value.Length);
}
public void SetPrimeP(byte[] value, int offset, int count) {
SetParameter(primeP, value, offset, count);
}
public byte[] GetExponentP() {
return GetBytes(exponentP);
}
public void SetExponentP(byte[] value) {
SetParameter(exponentP, value, 0, value == null ? 0 : value.Length);
}
public void SetExponentP(byte[] value, int offset, int count) {
SetParameter(exponentP, value, offset, count);
}
public byte[] GetExponentQ() {
return GetBytes(exponentQ);
}
public void SetExponentQ(byte[] value) {
SetParameter(exponentQ, value, 0, value == null ? 0 : value.Length);
}
public void SetExponentQ(byte[] value, int offset, int count) {
SetParameter(exponentQ, value, offset, count);
}
public byte[] GetCoefficient() {
return GetBytes(coefficient);
}
public void SetCoefficient(byte[] value) {
SetParameter(coefficient, value, 0, value == null ? 0 : value.Length);
}
public void SetCoefficient(byte[] value, int offset, int count) {
SetParameter(coefficient, value, offset, count);
}
public byte[] GetPrivateExponent() {
return GetBytes(privateExponent);
}
public void SetPrivateExponent(byte[] value) {
SetParameter(privateExponent, value, 0, value == null ? 0 : value.Length);
}
public void SetPrivateExponent(byte[] value, int offset, int count) {
SetParameter(privateExponent, value, offset, count);
}
public int GetExportMode() {
return exportMode;
}
public void SetExportMode(int mode) {
exportMode = mode;
}
public string ExportPublicKey() {
// A store with no key part at all exports as an empty string instead of throwing.
if (IsEmpty()) {
return "";
}
publicKeyText.Reset();
if (exportMode == 0) {
WriteDefaultFormat(false, publicKeyText);
} else if (exportMode == 2) {
WritePkcs8Format(false, publicKeyText);
} else {
WriteStandardFormat(false, publicKeyText);
}
return publicKeyText.GetText();
}
public void ImportPublicKey(string key) {
if (key == null || key.Length <= 0) {
return;
}
// A failed header test throws CodedException before any decoding, so the stored parts stay as they
// were.
ValidateKeyText(key, false);
// Text accepted by SignatureHelpers.IsRawBase64 goes through ImportTaggedParameters and anything
// else through ImportEncodedParameters. Both end in ImportParameters with the public scope only.
if (SignatureHelpers.IsRawBase64(key)) {
ImportTaggedParameters(key, false);
} else {
ImportEncodedParameters(key, false);
}
}
public string ExportPrivateKey() {
// Returns empty text unless a private exponent is present or all four prime and CRT parts are
// present.
if (IsMissingPrivateKey()) {
return "";
}
privateKeyText.Reset();
if (exportMode == 0) {
WriteDefaultFormat(true, privateKeyText);
} else if (exportMode == 2) {
WritePkcs8Format(true, privateKeyText);
} else {
WriteStandardFormat(true, privateKeyText);
}
return privateKeyText.GetText();
}
public void ImportPrivateKey(string key) {
if (key == null || key.Length <= 0) {
return;
}
ValidateKeyText(key, true);
if (SignatureHelpers.IsRawBase64(key)) {
ImportTaggedParameters(key, true);
} else {
ImportEncodedParameters(key, true);
}
}
public void ImportPrivateParameters(RSAParameters parameters) {
ImportParameters(parameters, true);
}
public void ImportParameters(RSAParameters parameters, bool includePrivate) {
SetExponent(parameters.Exponent);
SetModulus(parameters.Modulus);
// The public parts are always taken, but the six private parts only when includePrivate is set. A
// public import therefore leaves existing private parts as they are.
if (includePrivate) {
SetPrivateExponent(parameters.D);
SetPrimeP(parameters.P);
SetPrimeQ(parameters.Q);
SetExponentP(parameters.DP);
SetExponentQ(parameters.DQ);
SetCoefficient(parameters.InverseQ);
}
}
public void ExportPrivateParameters(ref RSAParameters parameters) {
ExportParameters(ref parameters, true);
}
public void ExportParameters(ref RSAParameters parameters, bool includePrivate) {
// Each field is written only when its buffer holds bytes, so an empty part keeps whatever the
// caller's struct already had. The write methods start from default(RSAParameters), where such
// fields stay null.
if (exponent.CountBytes() > 0) {
parameters.Exponent = GetExponent();
}
if (modulus.CountBytes() > 0) {
parameters.Modulus = GetModulus();
}
if (includePrivate) {
if (privateExponent.CountBytes() > 0) {
parameters.D = GetPrivateExponent();
}
if (primeP.CountBytes() > 0) {
parameters.P = GetPrimeP();
}
if (primeQ.CountBytes() > 0) {
parameters.Q = GetPrimeQ();
}
if (exponentP.CountBytes() > 0) {
parameters.DP = GetExponentP();
}
if (exponentQ.CountBytes() > 0) {
parameters.DQ = GetExponentQ();
}
if (coefficient.CountBytes() > 0) {
parameters.InverseQ = GetCoefficient();
}
}
KeyCodec.ToEdDsaSigningKey(ref parameters);
}
public void Reset() {
exponent.Reset();
modulus.Reset();
primeP.Reset();
primeQ.Reset();
exponentP.Reset();
exponentQ.Reset();
coefficient.Reset();
privateExponent.Reset();
publicKeyText.Reset();
privateKeyText.Reset();
}
public bool IsEmpty() {
// Only the eight key-part buffers count here, not the cached text buffers.
if (modulus.CountBytes() <= 0 && exponent.CountBytes() <= 0 && primeP.CountBytes() <= 0 && primeQ.CountBytes() <= 0 && exponentP.CountBytes() <= 0 && exponentQ.CountBytes() <= 0 && coefficient.CountBytes() <= 0 && privateExponent.CountBytes() <= 0) {
return true;
}
return false;
}
public bool IsMissingPrivateKey() {
if (!IsEmpty()) {
// && binds tighter than ||, so this reads as: private exponent present, or P, Q, DP and DQ all
// present. The coefficient is not required. Example: P and Q alone, without DP, still count as
// missing.
if (privateExponent.CountBytes() > 0 || primeP.CountBytes() > 0 && primeQ.CountBytes() > 0 && exponentP.CountBytes() > 0 && exponentQ.CountBytes() > 0) {
return false;
}
}
return true;
}
public void CopyPublicKeyFrom(RsaKeyStore other) {
modulus.SetFromStart(other.modulus.GetBuffer(), other.modulus.CountBytes());
exponent.SetFromStart(other.exponent.GetBuffer(), other.exponent.CountBytes());
}
public void CopyKeysFrom(RsaKeyStore other) {
// The private parts are appended to this instance's current contents, and the public parts then go
// through CopyPublicKeyFrom.
privateExponent.AppendBuffer(other.privateExponent);
primeP.AppendBuffer(other.primeP);
primeQ.AppendBuffer(other.primeQ);
exponentP.AppendBuffer(other.exponentP);
exponentQ.AppendBuffer(other.exponentQ);
coefficient.AppendBuffer(other.coefficient);
CopyPublicKeyFrom(other);
}
private byte[] GetBytes(ByteBuffer2 buffer) {
return buffer.GetBuffer();
}
private void SetParameter(ByteBuffer2 target, byte[] data, int offset, int count) {
// A null array or a non-positive count clears the part instead of failing.
if (data == null || count <= 0) {
target.Reset();
return;
}
// A range that runs past the end of data throws CodedException.
if (offset + count > data.Length) {
throw new CodedException(105, "RSA key parameters incorrect.");
}
target.Append(StringUtil2.CopyRange(data, offset, count));
}
private void WriteDefaultFormat(bool includePrivate, ByteBuffer2 output) {
RSAParameters parameters = default(RSAParameters);
ExportParameters(ref parameters, includePrivate);
EncodeParameters(parameters, output);
}
private void ImportEncodedParameters(string key, bool includePrivate) {
ByteBuffer2 text = new ByteBuffer2();
text.SetText(key);
if (text.CountBytes() > 0) {
RSAParameters parameters = DecodeParameters(key);
ImportParameters(parameters, includePrivate);
}
}
public void WriteStandardFormat(bool includePrivate, ByteBuffer2 output) {
// ExportPublicKey and ExportPrivateKey both check before calling here, so this throw is reached
// only by a direct call on an empty store.
if (IsEmpty()) {
throw new CodedException(102, "No Key specified.");
}
RSAParameters parameters = default(RSAParameters);
ExportParameters(ref parameters, includePrivate);
output.SetText(KeyCodec.u(parameters, includePrivate));
}
public void ImportTaggedParameters(string key, bool includePrivate) {
RSAParameters parameters = (RSAParameters)KeyCodec.N(new CertificateHolder(17, key, "", "*"));
ImportParameters(parameters, includePrivate);
}
private void WritePkcs8Format(bool includePrivate, ByteBuffer2 output) {
RSAParameters parameters = default(RSAParameters);
ExportParameters(ref parameters, includePrivate);
output.SetText(KeyCodec.RsaPkcs8Pem(parameters));
}
private void ValidateKeyText(string key, bool isPrivate) {
bool valid = false;
string rsaHeader, genericHeader, xmlHeader;
ByteBuffer2 text = new ByteBuffer2();
text.SetText(key);
text.Trim();
if (isPrivate) {
rsaHeader = "-----BEGIN RSA PRIVATE";
genericHeader = "-----BEGIN PRIVATE";
xmlHeader = "<RSAKeyValue>";
// Private text must start with an RSA PRIVATE or a generic PRIVATE PEM header, or be RSAKeyValue
// XML that contains a D element in either case.
valid = text.StartsWith(rsaHeader) || text.StartsWith(genericHeader);
if (!valid && text.StartsWith(xmlHeader)) {
valid = text.IndexOf("<D>") > 0 || text.IndexOf("<d>") > 0;
}
} else {
// "-----BEGIN RSA" also matches an RSA private header, so private PEM text passes the public
// check.
rsaHeader = "-----BEGIN RSA";
genericHeader = "-----BEGIN PUBLIC";
xmlHeader = "<RSAKeyValue>";
valid = text.StartsWith(rsaHeader) || text.StartsWith(genericHeader) || text.StartsWith(xmlHeader);
}
if (!valid) {
throw new CodedException(122, "The specified key is invalid.");
}
}
public static void EncodeParameters(RSAParameters parameters, ByteBuffer2 output) {
output.AppendString(KeyCodec.RsaPrivateKeyPem(parameters));
}
public static RSAParameters DecodeParameters(string key) {
return (RSAParameters)KeyCodec.N(new CertificateHolder(7, key, "", "*"));
}
public override object Clone() {
// Each buffer is copied, so changing a part through either instance leaves the other unchanged.
RsaKeyStore copy = (RsaKeyStore)MemberwiseClone();
copy.exponent = CopyBuffer(exponent);
copy.modulus = CopyBuffer(modulus);
copy.primeP = CopyBuffer(primeP);
copy.primeQ = CopyBuffer(primeQ);
copy.exponentP = CopyBuffer(exponentP);
copy.exponentQ = CopyBuffer(exponentQ);
copy.coefficient = CopyBuffer(coefficient);
copy.privateExponent = CopyBuffer(privateExponent);
copy.publicKeyText = CopyBuffer(publicKeyText);
copy.privateKeyText = CopyBuffer(privateKeyText);
return copy;
}
}
}
