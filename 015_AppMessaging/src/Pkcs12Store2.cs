/*
 * Reads a PKCS#12 store into CertificateEntry objects for certificate bags and KeyEntry objects
 * for shrouded key bags. Key bags stay encrypted until a key getter asks for one. Load must run
 * first, because it sets the passphrase and RawData that decryption and SaveToStore use. The key
 * getters share the keyAlgorithmOid field, which the most recent key decryption sets. Alongside
 * the store, SyslogClient builds and parses syslog lines, ScopedNode holds a named node with
 * attribute children, and TelnetClient frames outgoing Telnet commands and runs a byte state
 * machine over incoming data, passing events to its owner when the owner implements the handler
 * interface.
 */
using System;
namespace App.Messaging
{
/// <summary>
/// One certificate bag. Alias holds the text of the 1.2.840.113549.1.9.21 bag attribute, which
/// ExportCertificates looks up among the key entries.
/// </summary>
internal sealed class CertificateEntry
{
internal CertificateChoice Certificate;
internal bool HasPrivateKey;
internal string Alias = "";
internal string LocalKeyId = "";
}
internal sealed class Pkcs12Store2 : PemKeyStore
{
/// <summary>
/// OID of the key algorithm from the latest key decryption. DecryptKeyBag, GetKeyType and
/// GetPrivateKeyParameters overwrite it, and GetPrivateKeyPem reads it right after.
/// </summary>
private string keyAlgorithmOid = "";
/// <summary>
/// Key entries in bag order, still encrypted. FindKeyEntry returns the first one whose alias
/// matches.
/// </summary>
private ObjectList keyEntries = new ObjectList();
protected internal Pkcs12Store2()
{
}
public override void Load(int format, byte[] data, string password)
{
Passphrase = password;
RawData = StringUtil2.CloneBytes(data);
this.Format = format;
// Format 2 means data is a UTF-8 file path. RawData keeps that path so SaveToStore can write back
// to the same file.
if (format == 2)
{
byte[] fileData = KeyCodec.ReadFileBytes(StringUtil2.DecodeUtf8(data));
// A missing or empty file, like empty input below, leaves the store with no entries and raises
// nothing.
if (fileData == null || fileData.Length == 0)
{
return;
}
data = fileData;
}
else
{
if (data.Length == 0)
{
return;
}
}
// Input that is not binary is treated as text and decoded into bytes before parsing.
if (!StringUtil2.IsBinary(data))
{
data = StringUtil2.Decode(1, data);
}
try
{
ParseStore(data);
}
catch (CodedException ex)
{
// Decryption failures also surface as CodedException, so one message covers both a damaged file
// and a wrong password.
throw new CodedException(ex, "Cannot open certificate store: Invalid format or the specified password is not correct.");
}
}
private void ParseStore(byte[] data)
{
AuthenticatedSafe safe = new AuthenticatedSafe();
safe.DecodeFrom(data);
ContentInfoSequence contents = new ContentInfoSequence();
// Only an octet-string outer content is read. Anything else leaves contents empty, so nothing is
// loaded.
if (safe.Content.ExplicitContent.Inner is ConstructedOctetString)
{
contents.DecodeFrom(((ConstructedOctetString)safe.Content.ExplicitContent.Inner).RawContent);
}
for (int i = 0; i < contents.ChildCount(); i++)
{
EncapsulatedContent content = (EncapsulatedContent)contents.GetChild(i);
if (content.ExplicitContent.Inner is ConstructedOctetString)
{
ParseSafeContents(((ConstructedOctetString)content.ExplicitContent.Inner).RawContent);
}
else
{
if (content.ExplicitContent.Inner is Asn1PlainContent)
{
Asn1PlainContent encrypted = (Asn1PlainContent)content.ExplicitContent.Inner;
string algorithmOid = encrypted.Algorithm.Algorithm.AlgorithmOid.Value;
AlgorithmParams parameters = encrypted.Algorithm.Algorithm.Parameters;
// Encrypted safe contents are decrypted with the store passphrase, which may be retried in its
// other empty form, and their bags are then parsed like plain ones.
byte[] decrypted = this.DecryptWithPasswordFallback(encrypted.Algorithm.Content.RawContent, algorithmOid, parameters);
ParseSafeContents(decrypted);
}
}
}
}
private void ParseSafeContents(byte[] data)
{
SafeContentsSequence bags = new SafeContentsSequence();
bags.DecodeFrom(data);
for (int i = 0; i < bags.ChildCount(); i++)
{
SafeBag bag = (SafeBag)bags.GetChild(i);
if (bag.BagValue.Inner is CertificateBag)
{
CertificateBag certificateBag = (CertificateBag)bag.BagValue.Inner;
// Only certificate bags of type 1.2.840.113549.1.9.22.1 are decoded; other certificate types are
// skipped.
if (certificateBag.TypeOid.Value.Equals("1.2.840.113549.1.9.22.1"))
{
CertificateChoice certificate = new CertificateChoice();
certificate.DecodeFrom(((CertificateValue)certificateBag.Value.Inner).RawContent);
CertificateEntry entry = new CertificateEntry();
entry.Alias = GetBagAttribute(bag.BagAttributes.Children, "1.2.840.113549.1.9.21");
entry.LocalKeyId = GetBagAttribute(bag.BagAttributes.Children, "1.2.840.113549.1.9.20");
entry.Certificate = certificate;
Entries.Add(entry);
}
}
else
{
// Shrouded key bags are kept undecrypted, and bag types other than these two are ignored.
if (bag.BagValue.Inner is ShroudedKeyBagValue)
{
KeyEntry keyEntry = new KeyEntry();
keyEntry.KeyAlias = GetBagAttribute(bag.BagAttributes.Children, "1.2.840.113549.1.9.21");
keyEntry.FriendlyName = GetBagAttribute(bag.BagAttributes.Children, "1.2.840.113549.1.9.20");
keyEntry.KeyBag = (ShroudedKeyBagValue)bag.BagValue.Inner;
keyEntries.Add(keyEntry);
}
}
}
}
/// <summary>
/// Returns the text of the first attribute with the given OID whose first value has the expected
/// tag, or "" when none qualifies.
/// </summary>
private string GetBagAttribute(ObjectList attributes, string oid)
{
for (int i = 0; i < attributes.Size(); i++)
{
BagAttribute attribute = (BagAttribute)attributes.Get(i);
if (attribute.AttributeType.Value.Equals(oid))
{
AlgorithmParams value = attribute.Values.GetChild(0);
byte[] bytes = value.RawContent;
// The 9.21 attribute is accepted only as an octet string (tag 4) and is returned as the decimal
// text of the integer its bytes form.
if (oid.Equals("1.2.840.113549.1.9.21") && value.Tag == 4)
{
return StringUtil2.GetInt(bytes, 0, bytes.Length) + "";
}
// The 9.20 attribute is accepted only as a BMPString (tag 30) and is decoded as UTF-16BE.
if (oid.Equals("1.2.840.113549.1.9.20") && value.Tag == 30)
{
string name = StringUtil2.GetString(bytes, "UTF-16BE");
// Trailing NUL characters are removed one at a time, so a name ending in two NULs loses both.
for (; name.Length > 0 && name[name.Length - 1] == 0; name = StringUtil2.Substring(name, 0, name.Length - 1))
{
}
return name;
}
}
}
return "";
}
/// <summary>
/// Picks the last certificate entry that matches by subject substring, by "*", or by identical
/// certificate bytes, since the loop never stops early.
/// </summary>
public override string GetPublicKeyPem(string subject, byte[] certificateData)
{
CertificateEntry found = null;
for (int i = 0; i < Entries.Size(); i++)
{
CertificateEntry entry = (CertificateEntry)Entries.Get(i);
// "*" matches every entry, so the last certificate in the store is chosen.
if (subject.Equals("*"))
{
found = entry;
}
else
{
if (PemKeyStore.GetSubjectName(entry.Certificate).IndexOf(subject) > -1)
{
found = entry;
}
}
// An exact byte match also selects the entry, but a later entry matching by subject still replaces
// it.
if (StringUtil2.BytesEqual(certificateData, GetCertificateData(entry.Certificate)))
{
found = entry;
}
}
if (found == null)
{
return "";
}
// Returns what GetPublicKeyOid yields for the chosen certificate, or "" when nothing matched.
return PemKeyStore.GetPublicKeyOid(found.Certificate);
}
/// <summary>
/// Decrypts once with the current passphrase. Only when that passphrase is empty or a single NUL
/// character does it retry with the other of those two.
/// </summary>
private byte[] DecryptWithPasswordFallback(byte[] data, string algorithmOid, AlgorithmParams parameters)
{
byte[] result = DecryptContent(data, algorithmOid, parameters);
if (Passphrase.Equals("") || Passphrase.Equals("\u0000"))
{
if (!Asn1Writer.IsWellFormed(result))
{
string savedPassphrase = Passphrase;
try
{
Passphrase = Passphrase.Equals("") ? "\u0000" : "";
byte[] retry = DecryptContent(data, algorithmOid, parameters);
// The retry is kept only if it is well-formed. Otherwise, or if it throws, the first result is
// returned, while an exception from the first attempt propagates.
if (Asn1Writer.IsWellFormed(retry))
{
result = retry;
}
}
catch (Exception)
{
}
finally
{
// Restoring the passphrase keeps later decryptions and SaveToStore on the original value.
Passphrase = savedPassphrase;
}
}
}
return result;
}
/// <summary>
/// Handles PBES2 (1.2.840.113549.1.5.13) through KeyCodec, and the PKCS#12 PBE OIDs
/// 1.2.840.113549.1.12.1.1 to .6 through a SHA1 PKCS#12 key derivation.
/// </summary>
private byte[] DecryptContent(byte[] data, string algorithmOid, AlgorithmParams parameters)
{
int keyBits;
byte[] encodedParameters;
AlgorithmIdentifier2 pbeParameters;
Pkcs12KeyDerivation derivation;
if (algorithmOid.Equals("1.2.840.113549.1.5.13"))
{
// Reads the key-derivation child's salt, iteration count and PRF OID, then the scheme child's
// cipher OID and IV.
Asn1Writer pbes2 = new Asn1Writer(parameters.RawContent);
Asn1Writer kdfParameters = pbes2.ReadChildAt(0).ReadChildAt(1);
byte[] salt = kdfParameters.ReadContentBytes();
int iterations = kdfParameters.ReadInteger();
string hashName = kdfParameters.ReadChild().ReadOidString();
Asn1Writer scheme = pbes2.ReadChildAt(1);
string cipherName = scheme.ReadOidString();
byte[] cipherIv = scheme.ReadContentBytes();
// Only the PRF OID mapped here is accepted. Any other PRF, or a cipher not listed below, raises
// code 271 before anything is decrypted.
if (hashName.Equals("1.2.840.113549.2.9"))
{
hashName = "hmacsha256";
}
else
{
throw new CodedException(271, "Cannot open certificate store: The specified hash algorithm is not supported for PBES2, oid=" + hashName + "");
}
if (cipherName.Equals("2.16.840.1.101.3.4.1.42"))
{
cipherName = "AES-256-CBC";
}
else
{
if (cipherName.Equals("2.16.840.1.101.3.4.1.2"))
{
cipherName = "AES-128-CBC";
}
else
{
if (cipherName.Equals("1.2.840.113549.3.7"))
{
cipherName = "DES-EDE3-CBC";
}
else
{
throw new CodedException(271, "Cannot open certificate store: The specified encryption algorithm is not supported for PBES2, oid=" + cipherName + "");
}
}
}
// Exceptions from this PBES2 call are not rewrapped with the password message used below.
return KeyCodec.Decrypt(data, Passphrase, cipherName, salt, false, hashName, iterations, cipherIv);
}
// Key bits per PBE OID: .1, .4 and .5 give 128, .2 and .6 give 40, .3 gives 192, and an unlisted
// OID keeps 0.
keyBits = 0;
if (algorithmOid.Equals("1.2.840.113549.1.12.1.1"))
{
keyBits = 128;
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
{
keyBits = 40;
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.3"))
{
keyBits = 192;
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
{
keyBits = 128;
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.5"))
{
keyBits = 128;
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
{
keyBits = 40;
}
}
}
}
}
}
encodedParameters = parameters.GetEncodedBytes();
pbeParameters = new AlgorithmIdentifier2();
pbeParameters.DecodeFrom(encodedParameters);
derivation = new Pkcs12KeyDerivation();
// Salt and count come from the decoded PBE parameters, and the key is derived from the current
// passphrase.
derivation.SetSalt(pbeParameters.Oid.RawContent);
derivation.SetHashName("SHA1");
derivation.SetPassword(Passphrase);
try
{
// The key is keyBits/8 bytes, so .3 gives 192/8 = 24 bytes and .6 gives 40/8 = 5 bytes. The IV is
// 8 bytes.
byte[] key = derivation.DeriveKey(pbeParameters.Parameters.Value, keyBits / 8);
byte[] iv = derivation.DeriveIv(pbeParameters.Parameters.Value, 8);
if (algorithmOid.Equals("1.2.840.113549.1.12.1.1") || algorithmOid.Equals("1.2.840.113549.1.12.1.2"))
{
// In FIPS mode the .1 and .2 OIDs are refused, and the catch below turns that into code 271.
if (AuthenticatorSettings.FipsMode)
{
throw new CryptoException("Error decrypting. RC4 is not supported in FIPS compliance mode.");
}
return Rc4Unavailable.Decrypt(data, key);
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.3") || algorithmOid.Equals("1.2.840.113549.1.12.1.4"))
{
SymmetricAlgorithm tripleDes = CryptographyHelper.CreateSymmetricAlgorithm("3des");
CryptographyHelper.SetPaddingMode(tripleDes, CacheLevel.Memory);
CryptographyHelper.SetInitialVector(tripleDes, CipherMode2.y);
return tripleDes.CreateDecryptor(key, iv).Process(data, 0, data.Length);
}
else
{
if (algorithmOid.Equals("1.2.840.113549.1.12.1.5") || algorithmOid.Equals("1.2.840.113549.1.12.1.6"))
{
SymmetricAlgorithm rc2 = CryptographyHelper.CreateSymmetricAlgorithm("rc2");
CryptographyHelper.SetPaddingMode(rc2, CacheLevel.Memory);
CryptographyHelper.SetInitialVector(rc2, CipherMode2.y);
// The RC2 key size follows keyBits, so .5 uses 128 bits and .6 uses 40.
CryptographyHelper.SetKeySize(rc2, keyBits);
return rc2.CreateDecryptor(key, iv).Process(data, 0, data.Length);
}
else
{
// An unlisted OID returns the empty array without decrypting.
return AuthenticatorSettings.EmptyBytes;
}
}
}
}
catch (Exception ex)
{
// Any failure in derivation or decryption is reported as a wrong password, code 271.
throw new CodedException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
}
}
public override void ThrowNotImplemented(string name)
{
throw new CodedException(702, "Not implemented.");
}
/// <summary>
/// Exact, case-sensitive match on KeyAlias; returns null when no key bag carries that alias.
/// </summary>
private KeyEntry FindKeyEntry(string alias)
{
for (int i = 0; i < keyEntries.Size(); i++)
{
KeyEntry entry = (KeyEntry)keyEntries.Get(i);
if (entry.KeyAlias.Equals(alias))
{
return entry;
}
}
return null;
}
public override string GetPrivateKeyPem(string alias, string password)
{
KeyEntry entry = FindKeyEntry(alias);
if (entry == null)
{
throw new CodedException(289, "Unable to parse private key");
}
try
{
// DecryptKeyBag sets keyAlgorithmOid, so it must run before the algorithm checks below.
byte[] keyData = this.DecryptKeyBag(entry.KeyBag);
if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
{
// RSA bytes are the rebuilt PrivateKeyInfo from DecryptKeyBag. DSA receives the whole decrypted
// structure, and EC or EdDSA receive the inner private key octets.
return StringUtil2.ToLatin1String(StringUtil2.ToPem(keyData, "RSA PRIVATE KEY"));
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
{
return StringUtil2.ToLatin1String(StringUtil2.ToPem(keyData, "DSA PRIVATE KEY"));
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10045.2.1") || keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
{
return StringUtil2.ToLatin1String(StringUtil2.ToPem(keyData, "PRIVATE KEY"));
}
else
{
// An unlisted algorithm yields "" rather than an error.
return "";
}
}
}
}
catch (Exception)
{
// Password failures and parse failures alike become code 289.
throw new CodedException(289, "Unable to parse private key");
}
}
/// <summary>
/// Decrypts a key bag, records its algorithm in keyAlgorithmOid, and returns bytes shaped per
/// algorithm, or null for an unlisted algorithm.
/// </summary>
private byte[] DecryptKeyBag(ShroudedKeyBagValue keyBag)
{
byte[] decrypted = null;
PrivateKeyInfo keyInfo;
if (keyBag != null)
{
string algorithmOid = keyBag.ContentTypeValue.AlgorithmOid.Value;
AlgorithmParams parameters = keyBag.ContentTypeValue.Parameters;
decrypted = this.DecryptWithPasswordFallback(keyBag.ContentValue.RawContent, algorithmOid, parameters);
}
keyInfo = new PrivateKeyInfo();
keyInfo.DecodeFrom(decrypted);
keyAlgorithmOid = keyInfo.Algorithm.AlgorithmOid.Value;
if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
{
// The RSA result is a fresh PrivateKeyInfo holding only version 0, the algorithm OID and the
// copied inner key, so other fields of the decoded structure are dropped.
byte[] rsaKey = StringUtil2.CloneBytes(keyInfo.PrivateKey.RawContent);
keyInfo = new PrivateKeyInfo();
keyInfo.Version.Value = 0;
keyInfo.Algorithm.AlgorithmOid.Value = keyAlgorithmOid;
keyInfo.PrivateKey.RawContent = rsaKey;
return StringUtil2.CloneBytes(keyInfo.GetEncodedBytes());
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
{
return StringUtil2.CloneBytes(decrypted);
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10045.2.1") || keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
{
return StringUtil2.CloneBytes(keyInfo.PrivateKey.RawContent);
}
else
{
return null;
}
}
}
}
/// <summary>
/// Checks only for an alias match and decrypts nothing.
/// </summary>
public override bool HasPrivateKey(string alias)
{
return this.FindKeyEntry(alias) != null;
}
/// <summary>
/// Returns the matching key entry's FriendlyName, which is the 9.20 attribute text, or "".
/// </summary>
public override string GetPassphraseHint(string alias)
{
KeyEntry entry = FindKeyEntry(alias);
if (entry != null)
{
return entry.FriendlyName;
}
return "";
}
/// <summary>
/// Decrypts only the first key bag and returns 1 for RSA and 2 for DSA. Other algorithms, or a
/// store without keys, give -1. Decryption errors are not caught here.
/// </summary>
public override int GetKeyType()
{
if (keyEntries.Size() > 0)
{
ShroudedKeyBagValue keyBag = ((KeyEntry)keyEntries.Get(0)).KeyBag;
byte[] decrypted = null;
string algorithmOid = keyBag.ContentTypeValue.AlgorithmOid.Value;
AlgorithmParams parameters = keyBag.ContentTypeValue.Parameters;
decrypted = this.DecryptWithPasswordFallback(keyBag.ContentValue.RawContent, algorithmOid, parameters);
PrivateKeyInfo keyInfo = new PrivateKeyInfo();
keyInfo.DecodeFrom(decrypted);
keyAlgorithmOid = keyInfo.Algorithm.AlgorithmOid.Value;
if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
{
return 1;
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
{
return 2;
}
}
}
return -1;
}
public override IPrivateKey GetPrivateKeyParameters(string alias, string password)
{
KeyEntry entry = this.FindKeyEntry(alias);
if (entry == null)
{
throw new CodedException(289, "Unable to parse private key");
}
try
{
byte[] keyData = null;
PrivateKeyInfo keyInfo;
if (entry.KeyBag != null)
{
string algorithmOid = entry.KeyBag.ContentTypeValue.AlgorithmOid.Value;
AlgorithmParams parameters = entry.KeyBag.ContentTypeValue.Parameters;
keyData = this.DecryptWithPasswordFallback(entry.KeyBag.ContentValue.RawContent, algorithmOid, parameters);
}
keyInfo = new PrivateKeyInfo();
keyInfo.DecodeFrom(keyData);
keyAlgorithmOid = keyInfo.Algorithm.AlgorithmOid.Value;
if (keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
{
RsaPrivateKey rsaKey = new RsaPrivateKey();
rsaKey.ReadRequired(keyInfo.PrivateKey.RawContent);
// Each RSA component is read as a positive big integer (sign 1) from its raw content bytes.
BigNumber2 modulus = new BigNumber2(1, rsaKey.Modulus.Content);
BigNumber2 publicExponent = new BigNumber2(1, rsaKey.PublicExponent.Content);
BigNumber2 privateExponent = new BigNumber2(1, rsaKey.PrivateExponent.Content);
BigNumber2 prime1 = new BigNumber2(1, rsaKey.Prime1.Content);
BigNumber2 prime2 = new BigNumber2(1, rsaKey.Prime2.Content);
BigNumber2 exponent1 = new BigNumber2(1, rsaKey.Exponent1.Content);
BigNumber2 exponent2 = new BigNumber2(1, rsaKey.Exponent2.Content);
BigNumber2 coefficient = new BigNumber2(1, rsaKey.Coefficient.Content);
KeyParameters rsaParameters = new global::RsaKeyParameters(modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient);
return KeyFactory.GetInstance("RSA").GeneratePrivate(rsaParameters);
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
{
DssParameters domain = new DssParameters();
// DSA p, q and g come from the algorithm parameters, and x comes from the integer inside the
// PrivateKey octets.
domain.DecodeFrom(keyInfo.Algorithm.Parameters.GetEncodedBytes());
Asn1Primitive keyValue = new Asn1Primitive();
keyValue.DecodeFrom(keyInfo.PrivateKey.RawContent);
BigNumber2 x = new BigNumber2(1, keyValue.RawContent);
BigNumber2 p = new BigNumber2(1, domain.Prime.RawContent);
BigNumber2 q = new BigNumber2(1, domain.SubPrime.RawContent);
BigNumber2 g = new BigNumber2(1, domain.Generator.RawContent);
KeyParameters dsaParameters = new DsaKeyParameters2(x, p, q, g);
return KeyFactory.GetInstance("DSA").GeneratePrivate(dsaParameters);
}
else
{
if (keyAlgorithmOid.Equals("1.2.840.10045.2.1"))
{
// EC and EdDSA readers take the whole decrypted PKCS#8 bytes, not the inner key.
EcPkcs8KeyReader ecReader = new EcPkcs8KeyReader(keyData, null);
return ecReader.GetPrivateKey();
}
else
{
if (keyAlgorithmOid.Equals("1.3.101.112") || keyAlgorithmOid.Equals("1.3.101.113"))
{
EdDsaPkcs8KeyReader edDsaReader = new EdDsaPkcs8KeyReader(keyData, null);
return edDsaReader.GetPrivateKey();
}
}
}
}
// An unlisted algorithm returns null.
return null;
}
catch (Exception)
{
throw new CodedException(289, "Unable to parse private key");
}
}
public override void ExportCertificates(CertificateProvider provider)
{
for (int i = 0; i < Entries.Size(); i++)
{
CertificateChoice certificate = ((CertificateEntry)Entries.Get(i)).Certificate;
// The private-key flag comes from looking up the certificate's Alias among the key entries'
// aliases.
provider.WriteFlagEntry(StringUtil2.ToPem(GetCertificateData(certificate), "CERTIFICATE"), PemKeyStore.GetSubjectName(certificate), GetIssuerName(certificate), GetSerialNumberHex(certificate), this.HasPrivateKey(((CertificateEntry)Entries.Get(i)).Alias));
}
}
/// <summary>
/// Uses the same last-match selection as GetPublicKeyPem, and returns null when nothing matched.
/// </summary>
public override CertificateObject GetPublicKeyParameters(string subject, byte[] certificateData)
{
CertificateEntry found = null;
for (int i = 0; i < Entries.Size(); i++)
{
CertificateEntry entry = (CertificateEntry)Entries.Get(i);
if (subject.Equals("*"))
{
found = entry;
}
else
{
if (PemKeyStore.GetSubjectName(entry.Certificate).IndexOf(subject) > -1)
{
found = entry;
}
}
if (StringUtil2.BytesEqual(certificateData, GetCertificateData(entry.Certificate)))
{
found = entry;
}
}
if (found == null)
{
return null;
}
return GetPublicKeyFromCertificate(found.Certificate);
}
public override void SaveToStore(string name, int type, int keyLength, int validityDays, CertificateHolder holder, DocumentInfo info, ObjectList attributes, string label, int flags, string alias, string extra)
{
try
{
// The new store is built with the passphrase set by Load.
byte[] storeData = KeyCodec.CreatePfx(name, type, Passphrase, keyLength, validityDays, holder, info, attributes, flags, alias, extra);
// Format 2 writes to the file path kept in RawData. Other formats replace RawData with the new
// store bytes.
if (this.Format == 2)
{
FileOutputStream output = new FileOutputStream(StringUtil2.DecodeUtf8(RawData));
output.WriteBytes(storeData);
output.Close();
}
else
{
RawData = StringUtil2.CloneBytes(storeData);
}
}
catch (Exception ex)
{
// Any failure becomes code 291 with the inner exception's message.
throw new CodedException(291, CodedException.GetMessage(ex));
}
}
}
/// <summary>
/// One shrouded key bag. KeyAlias holds the 9.21 attribute text and FriendlyName the 9.20 text.
/// </summary>
internal sealed class KeyEntry
{
internal ShroudedKeyBagValue KeyBag;
internal string KeyAlias = "";
internal string FriendlyName = "";
}
internal sealed class SyslogClient : ConnectionBridge
{
private const string MessagePattern = "<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?) ([^ ]+) (.*)";
private bool useLocalTime;
private ISyslogEventSink eventSink;
private bool useHostname = true;
public SyslogClient(object owner, object context) : base(owner, context)
{
if (owner is ISyslogEventSink)
{
eventSink = (ISyslogEventSink)owner;
}
Initialize();
}
public override void ResetState4()
{
Initialize();
}
/// <summary>
/// Restores defaults: hostname on, UTC timestamps, port 514 at both ends and remote host
/// 255.255.255.255. CodedExceptions from the setters are ignored, so construction still succeeds.
/// </summary>
private void Initialize()
{
useHostname = true;
useLocalTime = false;
try
{
OnLock(0);
SetLocalPort(514);
SetRemotePort(514);
SetRemoteHost("255.255.255.255");
}
catch (CodedException)
{
}
}
/// <summary>
/// Handles the UseHostname and UseLocalTime settings and passes every other name to the base class.
/// A read returns "True" or "False", and a write returns "".
/// </summary>
protected internal override string GetContentText(ConfigRequest request)
{
if (request.IsNamed("UseHostname"))
{
if (request.IsRead())
{
return useHostname.ToString() + "";
}
useHostname = request.GetBool();
}
else if (request.IsNamed("UseLocalTime"))
{
if (request.IsRead())
{
return useLocalTime.ToString() + "";
}
useLocalTime = request.GetBool();
}
else
{
return base.GetContentText(request);
}
return "";
}
public void SendMessage(int facility, int severity, string message)
{
// Priority is facility*8 plus severity, masked to five and three bits. For example, facility 4
// with severity 2 gives 32|2 = 34, sent as "<34>".
byte priority = (byte)(facility << 3 & 0xF8 | severity & 7);
CommandEncoder clock = new CommandEncoder();
string format = "";
// Days below 10 are padded with a space instead of a zero, as in "Mar  5 14:02:11".
if (clock.GetDay() < 10)
{
format = "MMM  d HH:mm:ss";
}
else
{
format = "MMM dd HH:mm:ss";
}
string timestamp = "";
if (useLocalTime)
{
timestamp = clock.FormatAs(format);
}
else
{
timestamp = clock.FormatUtc(format);
}
string host = "";
try
{
// With UseHostname off, the local bound address is used, and the platform default name replaces it
// when it is empty or 0.0.0.0.
if (this.useHostname)
{
host = Platform.GetHostName();
}
else
{
host = GetLocalHost();
if (host.Length == 0 || host.Equals("0.0.0.0"))
{
host = Platform.GetLocalHostNameDefault();
}
}
}
catch (Exception)
{
// Any lookup failure leaves host empty, so the packet then has two spaces between timestamp and
// message.
host = "";
}
string packet = "<" + priority + ">" + timestamp + " " + host + " " + message + "";
lock (base.a)
{
if (!this.GetParseFlags())
{
SetControlActive(true);
}
// The packet is encoded with the encoding named by ArticleFormatter.
SendPayload(StringUtil2.GetBytes(packet, ArticleFormatter.GetEncodingName()));
}
}
public override void OnDataReceived(byte[] data, string sourceAddress, int sourcePort)
{
MatchEnumerator match = messageMatcher.Match(StringUtil2.GetString(data, ArticleFormatter.GetEncodingName()));
if (match.HasMatch())
{
// For example, "<13>Oct 11 22:14:15 host su: text" gives facility 13>>3 = 1 and severity 13&7 = 5.
int priority = int.Parse(match.GetGroupValue(1));
// Priority can reach 999 digits-wise, so facility spans 0 to 31. Values of 24 or more get the
// unknown name in RaiseMessage.
int facility = priority >> 3 & 0x1F;
int severity = priority & 7;
string timestamp = match.GetGroupValue(2);
// A line counts as conformant only when the day is present and both the optional year and the
// fractional seconds are absent.
bool conformant = match.GetGroupValue(3).Length > 0 && match.IsGroupEmpty(4) && match.IsGroupEmpty(5);
string hostname = match.GetGroupValue(6);
string text = match.GetGroupValue(7);
RaiseMessage(facility, severity, timestamp, hostname, text, conformant, data, sourceAddress, sourcePort);
return;
}
// Unparsed packets are still reported, with facility and severity 0, empty fields and conformant
// false.
RaiseMessage(0, 0, "", "", "", false, data, sourceAddress, sourcePort);
}
/// <summary>
/// Maps facility and severity to names, using placeholders outside the tables, and forwards
/// everything only when the owner implements ISyslogEventSink.
/// </summary>
public void RaiseMessage(int facility, int severity, string timestamp, string hostname, string message, bool conformant, byte[] packet, string sourceAddress, int sourcePort)
{
if (eventSink != null)
{
string facilityName = "<unknown facility>";
if (facility > -1 && facility < facilityNames.Length)
{
facilityName = facilityNames[facility];
}
string severityName = "<unknown severity>";
if (severity > -1 && severity < severityNames.Length)
{
severityName = severityNames[severity];
}
eventSink.R(facility, facilityName, severity, severityName, timestamp, hostname, message, conformant, packet, sourceAddress, sourcePort);
}
}
/// <summary>
/// Groups: 1 priority, 2 the full timestamp, 3 the day, 4 an optional year, 5 optional fractional
/// seconds, 6 the host and 7 the message text.
/// </summary>
private static PatternMatcher messageMatcher = new PatternMatcher("<(\\d{1,3})>((?:Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) ([ \\d]?\\d)( \\d{4})? \\d{2}:\\d{2}:\\d{2}(:\\d{2,3})?) ([^ ]+) (.*)", 5);
/// <summary>
/// 24 facility names indexed 0 to 23.
/// </summary>
private static string[] facilityNames = new string[]{"Kernel", "User-level", "Mail System", "System Daemons", "Security/authorization", "Internal", "Line Printer Subsystem", "Network News Subsystem", "UUCP Subsystem", "Clock Daemon", "Security/Authorization", "FTP", "NTP Subsystem", "Log Audit", "Log Alert", "Clock Daemon", "Local Use 0", "Local Use 1", "Local Use 2", "Local Use 3", "Local Use 4", "Local Use 5", "Local Use 6", "Local Use 7"};
/// <summary>
/// 8 severity names indexed 0 to 7.
/// </summary>
private static string[] severityNames = new string[]{"Emergency: System Is Unusable", "Alert: Action Must Be Taken Immediately", "Critical Condition", "Error Condition", "Warning Condition", "Notice: Normal But Significant Condition", "Informational Message", "Debug-level Messages"};
}
internal sealed class ScopedNode
{
public string Name;
public string Scope;
public string Value;
public bool IsFlagged;
public ScopedNode() : this("", "", "")
{
}
public ObjectList Children = new ObjectList();
public ScopedNode(string scope, string name, string value)
{
Name = name;
Value = value;
this.Scope = scope;
}
/// <summary>
/// Joins scope and name with a colon when a scope is set, so scope "ns" and name "item" give
/// "ns:item".
/// </summary>
public string GetQualifiedName()
{
if (this.Scope.Length > 0)
{
return this.Scope + ":" + Name + "";
}
return Name + "";
}
/// <summary>
/// Appends without checking for duplicates. Note that the XmlAttribute constructor takes value
/// first, then name.
/// </summary>
public XmlAttribute AddChild(string name, string value)
{
XmlAttribute attribute = new XmlAttribute(value, name);
this.Children.Add(attribute);
return attribute;
}
public XmlAttribute FindChild(string name)
{
// Searches from the end, so the most recently added child with that name wins.
for (int i = this.Children.Size() - 1; i >= 0; i--)
{
XmlAttribute attribute = (XmlAttribute)this.Children.Get(i);
if (attribute.GetName().Equals(name))
{
return attribute;
}
}
return null;
}
}
internal sealed class TelnetClient : TransferConnection
{
internal const int ErrorCodeBase = 4000;
public const int LastOptionCode = 191;
/// <summary>
/// ErrorCodeBase + 1, raised when a subnegotiation is not closed properly.
/// </summary>
public const int InvalidServerResponseError = 4001;
private const byte IacByte = 255;
private const byte DoCommand = 253;
private const byte DontCommand = 254;
private const byte WillCommand = 251;
private const byte WontCommand = 252;
private const byte SubnegotiationBegin = 250;
private const byte SubnegotiationEnd = 240;
private const int StateData = 1;
private const int StateCommand = 2;
private const int StateSubnegotiation = 3;
private const int StateSubnegotiationCommand = 4;
private const int StateDo = 5;
private const int StateDont = 6;
private const int StateWill = 7;
private const int StateWont = 8;
internal const int DefaultPort = 23;
internal const int DefaultWindowSize = 992;
/// <summary>
/// When true, incoming bytes skip Telnet parsing and go straight to the data event.
/// </summary>
private bool rawMode;
private ITelnetHandler handler;
/// <summary>
/// Parser state, using the StateData to StateWont values. It persists between ProcessBytes calls so
/// sequences split across chunks still parse.
/// </summary>
private int state = 1;
/// <summary>
/// Shared by plain data and subnegotiation payloads. Data is flushed before any command, so a
/// subnegotiation starts with an empty buffer.
/// </summary>
private ByteBuffer4 buffer = new ByteBuffer4();
public TelnetClient(object owner, object context) : base(owner, context)
{
if (owner is ITelnetHandler)
{
handler = (ITelnetHandler)owner;
}
Initialize();
}
public override void Reinitialize()
{
Initialize();
}
/// <summary>
/// Resets parser state, raw mode and buffer, and sets the remote port to 23. CodedExceptions from
/// the port setter are ignored.
/// </summary>
private void Initialize()
{
state = 1;
rawMode = false;
buffer = new ByteBuffer4();
try
{
SetRemotePort(DefaultPort);
}
catch (CodedException)
{
}
base.role = DefaultPort;
}
public void SendLine2(string line)
{
SetIfModifiedSince(line);
SetConnected(true);
}
internal void GetTimeout2()
{
BeginReceive();
SetConnected(false);
}
/// <summary>
/// A zero value is replaced with 1, so the mode never stays 0.
/// </summary>
internal override void ComputeMode()
{
effectiveSslMode = GetSslStartMode();
if (effectiveSslMode == 0)
{
effectiveSslMode = 1;
}
}
public void WriteBytes(byte[] data, int offset, int count)
{
SendBytes(data, offset, count);
}
/// <summary>
/// Sends a three-byte IAC, command, option sequence.
/// </summary>
public void SendCommand(byte command, byte option)
{
byte[] packet = new byte[]{255, command, option};
SendData(packet);
}
public void SetBindAsTransmitter(bool enabled)
{
rawMode = enabled;
}
public bool IsRawMode()
{
return rawMode;
}
public void SendBytes(byte[] data)
{
WriteBytes(data, 0, data.Length);
}
public void SendCommandByte(int command)
{
byte[] packet = new byte[]{255, ((byte)command)};
SendData(packet);
}
public void SendDo(int option)
{
SendCommand((byte)253, (byte)option);
}
public void SendDont(int option)
{
SendCommand((byte)254, (byte)option);
}
public void SendWill(int option)
{
SendCommand((byte)251, (byte)option);
}
public void SendWont(int option)
{
SendCommand((byte)252, (byte)option);
}
public void SendSubnegotiation(byte[] data)
{
SendSubnegotiationRange(data, 0, data.Length);
}
/// <summary>
/// Frames the bytes as IAC SB, the payload, then IAC SE, in three separate sends.
/// </summary>
public void SendSubnegotiationRange(byte[] data, int offset, int count)
{
byte[] begin = new byte[]{255, 250};
SendData(begin);
SendBytes(data, offset, count);
byte[] end = new byte[]{255, 240};
SendData(end);
}
private void FlushData()
{
if (buffer.GetLength() > 0)
{
RaiseData(buffer.ToArray());
buffer.Reset();
}
}
/// <summary>
/// Parses Telnet bytes one at a time. Plain data is collected and raised as one block, a doubled
/// 255 becomes a literal 255, and commands and options are raised as separate events.
/// </summary>
public override void ProcessBytes(byte[] data, bool last)
{
for (int i = 0; i < data.Length; i++)
{
if (rawMode)
{
// Raw mode sends the rest of the chunk as data at once and leaves the state unchanged.
buffer.AppendRange(data, i, data.Length - i);
FlushData();
return;
}
byte value = data[i];
switch (state)
{
case 1:
if (value == 255)
{
state = 2;
}
else
{
buffer.AppendByte(value);
}
break;
case 2:
if (value == 255)
{
buffer.AppendByte(255);
state = 1;
}
else
{
// Pending data is raised before the command so events keep their stream order. For example, "ab
// IAC WILL 1 c" raises "ab", then WILL 1, then "c".
FlushData();
if (value == 253)
{
state = 5;
}
else
{
if (value == 254)
{
state = 6;
}
else
{
if (value == 251)
{
state = 7;
}
else
{
if (value == 252)
{
state = 8;
}
else
{
if (value == 250)
{
state = 3;
}
else
{
RaiseCommand(value);
state = 1;
}
}
}
}
}
}
break;
// States 5 to 8 consume the option byte after DO, DONT, WILL or WONT and return to plain data.
case 5:
RaiseMessageCode(value);
state = 1;
break;
case 6:
RaiseOption(value);
state = 1;
break;
case 7:
RaiseEcho(value);
state = 1;
break;
case 8:
ExecuteAction(value);
state = 1;
break;
case 3:
// Inside a subnegotiation, bytes collect until IAC, and IAC IAC stores a literal 255.
if (value == 255)
{
state = 4;
}
else
{
buffer.AppendByte(value);
}
break;
case 4:
if (value == 255)
{
buffer.AppendByte(255);
state = 3;
}
else
{
if (value == 240)
{
// IAC SE ends the subnegotiation; an empty payload raises no event.
if (buffer.GetLength() > 0)
{
RaiseSubData(buffer.ToArray());
buffer.Reset();
}
state = 1;
}
else
{
// Any other byte after IAC here builds code 4001 and stops processing the rest of this chunk.
y(new CodedException(4001, "Invalid server response."));
return;
}
}
break;
}
}
// Data is flushed at the end of each chunk, except while inside a subnegotiation, whose payload
// must stay buffered until IAC SE arrives.
if (state != 3 && state != 4)
{
FlushData();
}
}
/// <summary>
/// Like the other event methods below, this forwards to the owner's handler only when the owner
/// implements ITelnetHandler, and does nothing otherwise.
/// </summary>
public void RaiseCommand(int command)
{
if (handler != null)
{
handler.OnQuitChannel(command);
}
}
public override void OnBound(int code, string description)
{
if (handler != null)
{
handler.OnStringPropertyNeeded(code, description);
}
}
public override void OnDeliverSm(string host, int port, string text, string extra)
{
if (handler != null)
{
handler.OnWebSite(host, port, text);
}
}
public override void OnDisconnected(int code, string description)
{
if (handler != null)
{
handler.OnIntegerPropertyNeeded(code, description);
}
}
public void RaiseData(byte[] data)
{
if (handler != null)
{
handler.OnInterServClose(data);
}
}
public void RaiseMessageCode(int option)
{
if (handler != null)
{
handler.OnSize(option);
}
}
public void RaiseOption(int option)
{
if (handler != null)
{
handler.OnFlag(option);
}
}
public override void OnStatus(int code, string description)
{
if (handler != null)
{
handler.OnNewChannel(code, description);
}
}
public override void OnIdle()
{
base.OnIdle();
if (handler != null)
{
handler.OnNotifyEOP();
}
}
public void RaiseSubData(byte[] data)
{
if (handler != null)
{
handler.OnShutdown(data);
}
}
public void RaiseEcho(int option)
{
if (handler != null)
{
handler.OnObjectPropertyNeeded(option);
}
}
public void ExecuteAction(int option)
{
if (handler != null)
{
handler.OnMasterDBClosed(option);
}
}
}
}
