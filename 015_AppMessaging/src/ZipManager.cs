/*
 * Wraps three underlying components behind facade classes: a PGP message processor, a password key
 * derivation object and a Poly1305 MAC stream. Property reads go straight through, while setters
 * and operations turn CodedException into ProviderException. Each facade builds its component in
 * the constructor, passing itself as both constructor arguments, writes a fixed set of defaults,
 * and releases the component in Dispose. Work is done by setting properties, key or header lists
 * and streams first, then calling an operation method that takes no arguments. The Raise and On
 * callback methods forward to an optional listener only when one is set. The abstract sink classes
 * give empty virtual handlers for the IValidator, IConverter and IRelay interfaces, so a subclass
 * overrides only what it needs.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Resources;

namespace App.Messaging
{
	/// <summary>
	/// Facade over PgpMessageProcessor that also serves as its IPgpCallbacks. Besides the
	/// processor's scalar settings, it exposes four position-indexed lists: entries over GetKeys(),
	/// attachments over GetEncryptionKeys(), tags over GetPublicKeys(), all holding PgpKeyEditor
	/// objects, and headers over GetHeaders(), holding CertificateEntry2 objects.
	/// </summary>
	internal class ZipArchiveFacade: IPgpCallbacks, System.IDisposable
	{
		/// <summary>
		/// Owned by this facade: created in the constructor and disposed and set to null in
		/// Dispose. Every other member dereferences it, so none of them may be called after
		/// Dispose.
		/// </summary>
		private PgpMessageProcessor processor;
		
		/// <summary>
		/// Optional target of the Raise callbacks; while it is null, those callbacks do nothing.
		/// SetListener can replace it at any time.
		/// </summary>
		private IApplier listener;
		/// <summary>
		/// Chains to the listener constructor with no listener; the cast selects the IApplier
		/// overload.
		/// </summary>
		public ZipArchiveFacade(): this((IApplier) null)
		{
		}
		/// <summary>
		/// Defaults written here: not compressed, level 0, not encrypted, compression method "zip",
		/// no overwriting, encryption algorithm "AES128", empty input and output file names, empty
		/// input and output byte arrays, no streaming, and compression algorithm "SHA256".
		/// </summary>
		public ZipArchiveFacade(IApplier listener)
		{
			this.listener = listener;
			// A CodedException raised while building or configuring the processor is caught and
			// dropped, so this constructor never throws it. Defaults after the failing step are
			// simply not applied, and if the processor's own constructor throws, the field stays
			// null.
			try
			{
				processor = new PgpMessageProcessor(this, this);
				processor.SetCompressed(false);
				processor.SetCompressionLevel(0);
				processor.SetEncrypted(false);
				processor.SetCompressionMethod("zip");
				processor.SetOverwriting(false);
				processor.SetEncryptionAlgorithm("AES128");
				processor.SetInputFileName("");
				processor.SetInputBytes(new byte[0]);
				processor.SetOutputFileName("");
				processor.SetOutputBytes(new byte[0]);
				processor.SetStreaming(false);
				processor.SetCompressionAlgorithm("SHA256");
			}
			catch (CodedException)
			{
			}
		}
		/// <summary>
		/// Disposes the processor once and clears the field, so a second Dispose call finds null
		/// and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (processor != null)
			{
				processor.Dispose();
				processor = null;
			}
		}
		/// <summary>
		/// Passing null turns off forwarding of all Raise callbacks.
		/// </summary>
		public void SetListener(IApplier listener)
		{
			this.listener = listener;
		}
		/// <summary>
		/// Getters in this class have no try/catch, so anything the processor throws reaches the
		/// caller as it is. Setters and operations catch only CodedException and rethrow it as
		/// ProviderException; other exception types pass through unchanged.
		/// </summary>
		public bool IsCompressed()
		{
			return processor.IsCompressed();
		}
		public void SetCompressed(bool value)
		{
			try
			{
				processor.SetCompressed(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public int GetCompressionLevel()
		{
			return processor.GetCompressionLevel();
		}
		public void SetCompressionLevel(int level)
		{
			try
			{
				processor.SetCompressionLevel(level);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public bool IsEncrypted()
		{
			return processor.IsEncrypted();
		}
		public void SetEncrypted(bool value)
		{
			try
			{
				processor.SetEncrypted(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Reads the processor's compression method, which is the value SetCompressionMethod
		/// writes. SetSaltText writes the input bytes instead.
		/// </summary>
		public string GetSaltText()
		{
			return processor.GetCompressionMethod();
		}
		public void SetCompressionMethod(string method)
		{
			try
			{
				processor.SetCompressionMethod(method);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public bool IsOverwriting()
		{
			return processor.IsOverwriting();
		}
		public void SetOverwriting(bool value)
		{
			try
			{
				processor.SetOverwriting(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetEncryptionAlgorithm()
		{
			return processor.GetEncryptionAlgorithm();
		}
		public void SetEncryptionAlgorithm(string algorithm)
		{
			try
			{
				processor.SetEncryptionAlgorithm(algorithm);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The password is stored in, and read from, the processor's input file name setting.
		/// </summary>
		public string GetPassword()
		{
			return processor.GetInputFileName();
		}
		public void SetPassword(string password)
		{
			try
			{
				processor.SetInputFileName(password);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the processor's input bytes. All SetSalt overloads and SetSaltText write this
		/// same value, so the last call wins.
		/// </summary>
		public byte[] GetSalt()
		{
			return processor.GetInputBytes();
		}
		/// <summary>
		/// The array reference is handed on without being cloned here, unlike the byte[] overloads
		/// of AddEntry and SetEntryBytes.
		/// </summary>
		public void SetSalt(byte[] salt)
		{
			try
			{
				processor.SetInputBytes(salt);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Stores the result of StringUtil2.CopyRange over salt, offset and count instead of the
		/// whole array.
		/// </summary>
		public void SetSalt(byte[] salt, int offset, int count)
		{
			try
			{
				processor.SetInputBytes(StringUtil2.CopyRange(salt, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The stored bytes depend on the charset the processor reports at the moment of the call.
		/// </summary>
		public void SetSaltText(string text)
		{
			try
			{
				processor.SetInputBytes(StringEncoder.GetBytes(text, processor.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Entry members address processor.GetKeys() by position and cast each element to
		/// PgpKeyEditor. An element of any other type throws InvalidCastException. The add methods
		/// in this class only ever insert PgpKeyEditor objects.
		/// </summary>
		public void RemoveEntry(int index)
		{
			processor.GetKeys().RemoveAt(index);
		}
		public void ClearEntries()
		{
			processor.GetKeys().Clear();
		}
		/// <summary>
		/// Appends one new PgpKeyEditor built from source, so CountEntries grows by one.
		/// </summary>
		public void AddEntry(string source)
		{
			processor.GetKeys().Add(new PgpKeyEditor(source));
		}
		/// <summary>
		/// Clones data first, so later changes to the caller's array do not reach the stored key. A
		/// null array is passed on as null rather than rejected here.
		/// </summary>
		public void AddEntry(byte[] data)
		{
			processor.GetKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone())));
		}
		/// <summary>
		/// The strings go, in the same order, to the matching PgpKeyEditor constructor. The
		/// four-string overload below works the same way.
		/// </summary>
		public void AddEntry(string first, string second)
		{
			processor.GetKeys().Add(new PgpKeyEditor(first, second));
		}
		public void AddEntry(string first, string second, string third, string fourth)
		{
			processor.GetKeys().Add(new PgpKeyEditor(first, second, third, fourth));
		}
		/// <summary>
		/// Clones the bytes as the single-array overload does, and passes name along to the editor.
		/// </summary>
		public void AddEntry(byte[] data, string name)
		{
			processor.GetKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone()), name));
		}
		/// <summary>
		/// Reads the live size of the key list, so it reflects AddEntry, RemoveEntry and
		/// ClearEntries calls made before it.
		/// </summary>
		public int CountEntries()
		{
			return processor.GetKeys().Count;
		}
		/// <summary>
		/// The entry getters map onto PgpKeyEditor members as follows: Name to
		/// ExportPublicKeyArmor, Path to ExportPublicKeyBlock, Comment to ExportKeyIdentity, Extra
		/// to ExportArmoredKey, Crc to ExportKeyInfo, Date to GetPrimaryUserId, Method to
		/// GetPublicKeyExport, Password to GetKeyDescription, Size to GetKeyBitStrength, Encrypted
		/// to HasValidSubkeys, Target to GetSecretKeyExport, Directory to HasSecretKey, Label to
		/// GetKeyTrustLabel, Attributes to GetKeyValidity and Hash to GetSubkeyList.
		/// </summary>
		public string GetEntryName(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).ExportPublicKeyArmor();
		}
		/// <summary>
		/// Returns whatever GetKeyBytes gives back; unlike the byte[] input paths, no clone is made
		/// here.
		/// </summary>
		public byte[] GetEntryBytes(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetKeyBytes();
		}
		/// <summary>
		/// Decodes the key bytes with the processor's charset. This is the only entry getter that
		/// wraps CodedException.
		/// </summary>
		public string GetEntryText(int index)
		{
			try
			{
				return StringEncoder.GetString(((PgpKeyEditor) processor.GetKeys()[index]).GetKeyBytes(), processor.GetCharset());
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Replaces the key material of an existing entry through ImportKeyBytes, using a clone of
		/// data; null is passed on as null.
		/// </summary>
		public void SetEntryBytes(int index, byte[] data)
		{
			try
			{
				((PgpKeyEditor) processor.GetKeys()[index]).ImportKeyBytes((byte[]) (data == null?null:data.Clone()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Imports only the result of StringUtil2.CopyRange over data, offset and count.
		/// </summary>
		public void SetEntryBytes(int index, byte[] data, int offset, int count)
		{
			try
			{
				((PgpKeyEditor) processor.GetKeys()[index]).ImportKeyBytes(StringUtil2.CopyRange(data, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Converts text with StringUtil2.GetLatin1Bytes rather than the processor charset that
		/// GetEntryText decodes with, so writing and reading text go through different conversions.
		/// </summary>
		public void SetEntryText(int index, string text)
		{
			try
			{
				((PgpKeyEditor) processor.GetKeys()[index]).ImportKeyBytes(StringUtil2.GetLatin1Bytes(text));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetEntryPath(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).ExportPublicKeyBlock();
		}
		public string GetEntryComment(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).ExportKeyIdentity();
		}
		public string GetEntryExtra(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).ExportArmoredKey();
		}
		public string GetEntryCrc(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).ExportKeyInfo();
		}
		public string GetEntryDate(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetPrimaryUserId();
		}
		/// <summary>
		/// Sets the key's primary user id. That value is read back by GetEntryDate, while
		/// GetEntryPath returns ExportPublicKeyBlock.
		/// </summary>
		public void SetEntryPath(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetKeys()[index]).SetPrimaryUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetEntryMethod(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetPublicKeyExport();
		}
		public string GetEntryPassword(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetKeyDescription();
		}
		public int GetEntrySize(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetKeyBitStrength();
		}
		public bool IsEntryEncrypted(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).HasValidSubkeys();
		}
		public string GetEntryTarget(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetSecretKeyExport();
		}
		public bool IsEntryDirectory(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).HasSecretKey();
		}
		public string GetEntryLabel(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetKeyTrustLabel();
		}
		public int GetEntryAttributes(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetKeyValidity();
		}
		public string GetEntryHash(int index)
		{
			return ((PgpKeyEditor) processor.GetKeys()[index]).GetSubkeyList();
		}
		/// <summary>
		/// Calls AddUserId, so each call adds a user id to the key. GetEntryLabel reads
		/// GetKeyTrustLabel instead.
		/// </summary>
		public void SetEntryLabel(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetKeys()[index]).AddUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Header members address processor.GetHeaders() by position and cast each element to
		/// CertificateEntry2.
		/// </summary>
		public void RemoveHeader(int index)
		{
			processor.GetHeaders().RemoveAt(index);
		}
		public void ClearHeaders()
		{
			processor.GetHeaders().Clear();
		}
		/// <summary>
		/// Appends a header built with the parameterless constructor. Its name and value can then
		/// be filled in at its position with SetHeaderName and SetHeaderValue.
		/// </summary>
		public void AddHeader()
		{
			processor.GetHeaders().Add(new CertificateEntry2());
		}
		/// <summary>
		/// Appends a header already carrying both name and value, saving the two later setter
		/// calls.
		/// </summary>
		public void AddHeader(string name, string value)
		{
			processor.GetHeaders().Add(new CertificateEntry2(name, value));
		}
		public int CountHeaders()
		{
			return processor.GetHeaders().Count();
		}
		public string GetHeaderName(int index)
		{
			return ((CertificateEntry2) processor.GetHeaders()[index]).GetName();
		}
		public void SetHeaderName(int index, string name)
		{
			try
			{
				((CertificateEntry2) processor.GetHeaders()[index]).SetName(name);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetHeaderValue(int index)
		{
			return ((CertificateEntry2) processor.GetHeaders()[index]).GetValue();
		}
		/// <summary>
		/// Changes the value of an existing header in place; a CodedException from the header
		/// object becomes ProviderException.
		/// </summary>
		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((CertificateEntry2) processor.GetHeaders()[index]).SetValue(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The comment is kept in the processor's output file name setting.
		/// </summary>
		public string GetComment()
		{
			return processor.GetOutputFileName();
		}
		public void SetComment(string comment)
		{
			try
			{
				processor.SetOutputFileName(comment);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The IV is kept in the processor's output bytes. The byte[] setter stores the caller's
		/// array without cloning it, the ranged one stores the StringUtil2.CopyRange result, and
		/// the string one encodes with the processor's charset.
		/// </summary>
		public byte[] GetIv()
		{
			return processor.GetOutputBytes();
		}
		public void SetIv(byte[] iv)
		{
			try
			{
				processor.SetOutputBytes(iv);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetIv(byte[] iv, int offset, int count)
		{
			try
			{
				processor.SetOutputBytes(StringUtil2.CopyRange(iv, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetIv(string text)
		{
			try
			{
				processor.SetOutputBytes(StringEncoder.GetBytes(text, processor.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Reports the streaming flag, which the constructor sets to false.
		/// </summary>
		public bool IsStreaming()
		{
			return processor.IsStreaming();
		}
		public void SetStreaming(bool value)
		{
			try
			{
				processor.SetStreaming(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Attachment members mirror the entry members one for one but act on
		/// processor.GetEncryptionKeys(), with the same PgpKeyEditor casts and the same
		/// getter-to-member mapping.
		/// </summary>
		public void RemoveAttachment(int index)
		{
			processor.GetEncryptionKeys().RemoveAt(index);
		}
		public void ClearAttachments()
		{
			processor.GetEncryptionKeys().Clear();
		}
		public void AddAttachment(string source)
		{
			processor.GetEncryptionKeys().Add(new PgpKeyEditor(source));
		}
		/// <summary>
		/// Clones data so the caller keeps control of its own array; null stays null.
		/// </summary>
		public void AddAttachment(byte[] data)
		{
			processor.GetEncryptionKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone())));
		}
		public void AddAttachment(string first, string second)
		{
			processor.GetEncryptionKeys().Add(new PgpKeyEditor(first, second));
		}
		public void AddAttachment(string first, string second, string third, string fourth)
		{
			processor.GetEncryptionKeys().Add(new PgpKeyEditor(first, second, third, fourth));
		}
		public void AddAttachment(byte[] data, string name)
		{
			processor.GetEncryptionKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone()), name));
		}
		/// <summary>
		/// Counts the encryption key list; positions passed to the other attachment members refer
		/// to this list.
		/// </summary>
		public int CountAttachments()
		{
			return processor.GetEncryptionKeys().Count();
		}
		public string GetAttachmentName(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ExportPublicKeyArmor();
		}
		public byte[] GetAttachmentBytes(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyBytes();
		}
		/// <summary>
		/// Decodes with the processor's charset, which is not the conversion SetAttachmentText
		/// uses.
		/// </summary>
		public string GetAttachmentText(int index)
		{
			try
			{
				return StringEncoder.GetString(((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyBytes(), processor.GetCharset());
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetAttachmentBytes(int index, byte[] data)
		{
			try
			{
				((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ImportKeyBytes((byte[]) (data == null?null:data.Clone()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetAttachmentBytes(int index, byte[] data, int offset, int count)
		{
			try
			{
				((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ImportKeyBytes(StringUtil2.CopyRange(data, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Uses StringUtil2.GetLatin1Bytes, as SetEntryText does.
		/// </summary>
		public void SetAttachmentText(int index, string text)
		{
			try
			{
				((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ImportKeyBytes(StringUtil2.GetLatin1Bytes(text));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetAttachmentPath(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ExportPublicKeyBlock();
		}
		public string GetAttachmentComment(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ExportKeyIdentity();
		}
		public string GetAttachmentExtra(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ExportArmoredKey();
		}
		public string GetAttachmentCrc(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).ExportKeyInfo();
		}
		public string GetAttachmentDate(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetPrimaryUserId();
		}
		/// <summary>
		/// Writes the primary user id, which GetAttachmentDate returns.
		/// </summary>
		public void SetAttachmentPath(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetEncryptionKeys()[index]).SetPrimaryUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetAttachmentMethod(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetPublicKeyExport();
		}
		public string GetAttachmentPassword(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyDescription();
		}
		public int GetAttachmentSize(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyBitStrength();
		}
		public bool IsAttachmentEncrypted(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).HasValidSubkeys();
		}
		public string GetAttachmentTarget(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetSecretKeyExport();
		}
		public bool IsAttachmentDirectory(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).HasSecretKey();
		}
		public string GetAttachmentLabel(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyTrustLabel();
		}
		public int GetAttachmentAttributes(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetKeyValidity();
		}
		public string GetAttachmentHash(int index)
		{
			return ((PgpKeyEditor) processor.GetEncryptionKeys()[index]).GetSubkeyList();
		}
		/// <summary>
		/// Adds a user id through AddUserId rather than setting the value GetAttachmentLabel reads.
		/// </summary>
		public void SetAttachmentLabel(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetEncryptionKeys()[index]).AddUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Tag members mirror the entry members but act on processor.GetPublicKeys().
		/// </summary>
		public void RemoveTag(int index)
		{
			processor.GetPublicKeys().RemoveAt(index);
		}
		public void ClearTags()
		{
			processor.GetPublicKeys().Clear();
		}
		public void AddTag(string source)
		{
			processor.GetPublicKeys().Add(new PgpKeyEditor(source));
		}
		/// <summary>
		/// Clones data before wrapping it in a new PgpKeyEditor; null stays null.
		/// </summary>
		public void AddTag(byte[] data)
		{
			processor.GetPublicKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone())));
		}
		public void AddTag(string first, string second)
		{
			processor.GetPublicKeys().Add(new PgpKeyEditor(first, second));
		}
		public void AddTag(string first, string second, string third, string fourth)
		{
			processor.GetPublicKeys().Add(new PgpKeyEditor(first, second, third, fourth));
		}
		public void AddTag(byte[] data, string name)
		{
			processor.GetPublicKeys().Add(new PgpKeyEditor((byte[]) (data == null?null:data.Clone()), name));
		}
		/// <summary>
		/// Counts the public key list that all tag accessors index into.
		/// </summary>
		public int CountTags()
		{
			return processor.GetPublicKeys().Count();
		}
		public string GetTagName(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).ExportPublicKeyArmor();
		}
		public byte[] GetTagBytes(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyBytes();
		}
		/// <summary>
		/// Decodes the tag's key bytes with the processor's charset and wraps CodedException.
		/// </summary>
		public string GetTagText(int index)
		{
			try
			{
				return StringEncoder.GetString(((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyBytes(), processor.GetCharset());
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetTagBytes(int index, byte[] data)
		{
			try
			{
				((PgpKeyEditor) processor.GetPublicKeys()[index]).ImportKeyBytes((byte[]) (data == null?null:data.Clone()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetTagBytes(int index, byte[] data, int offset, int count)
		{
			try
			{
				((PgpKeyEditor) processor.GetPublicKeys()[index]).ImportKeyBytes(StringUtil2.CopyRange(data, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Converts with StringUtil2.GetLatin1Bytes before importing into the existing tag key.
		/// </summary>
		public void SetTagText(int index, string text)
		{
			try
			{
				((PgpKeyEditor) processor.GetPublicKeys()[index]).ImportKeyBytes(StringUtil2.GetLatin1Bytes(text));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetTagPath(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).ExportPublicKeyBlock();
		}
		public string GetTagComment(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).ExportKeyIdentity();
		}
		public string GetTagExtra(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).ExportArmoredKey();
		}
		public string GetTagCrc(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).ExportKeyInfo();
		}
		public string GetTagDate(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetPrimaryUserId();
		}
		/// <summary>
		/// Writes the primary user id, which GetTagDate returns.
		/// </summary>
		public void SetTagPath(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetPublicKeys()[index]).SetPrimaryUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public string GetTagMethod(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetPublicKeyExport();
		}
		public string GetTagPassword(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyDescription();
		}
		public int GetTagSize(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyBitStrength();
		}
		public bool IsTagEncrypted(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).HasValidSubkeys();
		}
		public string GetTagTarget(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetSecretKeyExport();
		}
		public bool IsTagDirectory(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).HasSecretKey();
		}
		public string GetTagLabel(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyTrustLabel();
		}
		public int GetTagAttributes(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetKeyValidity();
		}
		public string GetTagHash(int index)
		{
			return ((PgpKeyEditor) processor.GetPublicKeys()[index]).GetSubkeyList();
		}
		/// <summary>
		/// Adds a user id to the tag key; GetTagLabel reads the trust label instead.
		/// </summary>
		public void SetTagLabel(int index, string value)
		{
			try
			{
				((PgpKeyEditor) processor.GetPublicKeys()[index]).AddUserId(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the processor's compression algorithm setting, which the constructor initializes
		/// to "SHA256".
		/// </summary>
		public string GetHashAlgorithm()
		{
			return processor.GetCompressionAlgorithm();
		}
		public void SetHashAlgorithm(string algorithm)
		{
			try
			{
				processor.SetCompressionAlgorithm(algorithm);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Passes value to processor.Config and returns its result unchanged.
		/// </summary>
		public string ComputeHash(string value)
		{
			try
			{
				return processor.Config(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Each operation method below runs one processor mode with no arguments, so it acts on
		/// whatever settings, lists and streams were set earlier. Compress runs ModeDecrypt.
		/// </summary>
		public void Compress()
		{
			try
			{
				processor.ModeDecrypt();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeDecryptVerify.
		/// </summary>
		public void Decompress()
		{
			try
			{
				processor.ModeDecryptVerify();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeEncrypt.
		/// </summary>
		public void Encrypt()
		{
			try
			{
				processor.ModeEncrypt();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeDecryptRecursive.
		/// </summary>
		public void Decrypt()
		{
			try
			{
				processor.ModeDecryptRecursive();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModePrepare.
		/// </summary>
		public void Verify()
		{
			try
			{
				processor.ModePrepare();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The stream must be a ByteStream. Any other type makes the cast throw
		/// InvalidCastException, which is not wrapped because only CodedException is caught. A null
		/// stream passes the cast as null.
		/// </summary>
		public void ReadFrom(System.IO.Stream stream)
		{
			try
			{
				processor.SetInputStream((ByteStream) stream);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The same ByteStream cast rule applies to the output stream.
		/// </summary>
		public void WriteTo(System.IO.Stream stream)
		{
			try
			{
				processor.SetOutputStream((ByteStream) stream);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeSign.
		/// </summary>
		public void Extract()
		{
			try
			{
				processor.ModeSign();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeEncryptSign.
		/// </summary>
		public void Test()
		{
			try
			{
				processor.ModeEncryptSign();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Runs ModeDecryptSign.
		/// </summary>
		public void Repair()
		{
			try
			{
				processor.ModeDecryptSign();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Forwards code and message unchanged to ApplyTagged. It is virtual, so a subclass can
		/// intercept it instead of setting a listener.
		/// </summary>
		public virtual void RaiseMessage(int code, string message)
		{
			if (this.listener != null)
				this.listener.ApplyTagged(code, message);
		}
		/// <summary>
		/// Forwards both strings and the items array to ApplyList without copying the array.
		/// </summary>
		public virtual void RaiseEntryList(string first, string second, string[] items)
		{
			if (this.listener != null)
				this.listener.ApplyList(first, second, items);
		}
		/// <summary>
		/// Passes the byte count, index, count and flags array as they are to ApplyFlags.
		/// </summary>
		public virtual void RaiseBytesProcessed(long bytes, int index, int count, bool[] flags)
		{
			if (this.listener != null)
				this.listener.ApplyFlags(bytes, index, count, flags);
		}
		/// <summary>
		/// Forwards both strings to ApplyPair.
		/// </summary>
		public virtual void RaiseEntryRenamed(string first, string second)
		{
			if (this.listener != null)
				this.listener.ApplyPair(first, second);
		}
		/// <summary>
		/// Forwards the three strings, in order, to ApplyTriple.
		/// </summary>
		public virtual void RaiseEntryExtracted(string first, string second, string third)
		{
			if (this.listener != null)
				this.listener.ApplyTriple(first, second, third);
		}
		/// <summary>
		/// Forwards the name to ApplyName.
		/// </summary>
		public virtual void RaiseFileStart(string name)
		{
			if (this.listener != null)
				this.listener.ApplyName(name);
		}
		/// <summary>
		/// Forwards the name and count to ApplyCount.
		/// </summary>
		public virtual void RaiseFileProgress(string name, int count)
		{
			if (this.listener != null)
				this.listener.ApplyCount(name, count);
		}
	}
	/// <summary>
	/// Do-nothing base for IValidator listeners such as the one CryptoOptions forwards to. A
	/// subclass overrides ValidateTagged only if it needs the messages.
	/// </summary>
	internal abstract class ArchiveEventSink: IValidator
	{
		public virtual void ValidateTagged(int code, string message)
		{
		}
		protected ArchiveEventSink()
		{
		}
	}
	/// <summary>
	/// Facade over PasswordKeyDerivation. It adds translation between integer codes and upper-case
	/// names for the hash algorithm and the derivation mode, and wraps CodedException as
	/// ProviderException.
	/// </summary>
	internal class CryptoOptions: CryptoComponentBase, System.IDisposable
	{
		/// <summary>
		/// Hash algorithm codes; the values 0 to 9 match the cases in GetHashAlgorithm and
		/// SetHashAlgorithm.
		/// </summary>
		public const int HmacSha1 = 0;
		public const int HmacSha224 = 1;
		public const int HmacSha256 = 2;
		public const int HmacSha384 = 3;
		public const int HmacSha512 = 4;
		public const int HmacMd5 = 5;
		public const int HmacRipemd160 = 6;
		public const int Sha1 = 7;
		public const int Md5 = 8;
		public const int Md2 = 9;
		/// <summary>
		/// Derivation mode codes. They reuse the values 0 and 1 but belong to the separate code
		/// space of Get/SetKdfAlgorithmCode.
		/// </summary>
		public const int Pbkdf1 = 0;
		public const int Pbkdf2 = 1;
		
		/// <summary>
		/// Owned here: created in the constructor, disposed and set to null in Dispose, and used by
		/// every other member.
		/// </summary>
		private PasswordKeyDerivation keyDerivation;
		/// <summary>
		/// Optional receiver for OnProgressMessage; null drops the messages.
		/// </summary>
		private IValidator listener;
		public CryptoOptions(): this((IValidator) null)
		{
		}
		/// <summary>
		/// Defaults: hash code 0 (HmacSha1), 10000 iterations, key length 1024, empty password and
		/// salt, and derivation mode 1 (Pbkdf2). A CodedException during setup is swallowed, as in
		/// the other facades.
		/// </summary>
		public CryptoOptions(IValidator listener)
		{
			this.listener = listener;
			try
			{
				keyDerivation = new PasswordKeyDerivation(this, this);
				keyDerivation.SetHashAlgorithm(0);
				keyDerivation.SetIterationCount(10000);
				keyDerivation.SetKeyLength(1024);
				keyDerivation.SetPassword(new byte[0]);
				keyDerivation.SetSalt(new byte[0]);
				keyDerivation.SetDerivationMode(1);
			}
			catch (CodedException)
			{
			}
		}
		/// <summary>
		/// Safe to call twice, because the second call finds the field already null.
		/// </summary>
		public void Dispose()
		{
			if (keyDerivation != null)
			{
				keyDerivation.Dispose();
				keyDerivation = null;
			}
		}
		public void SetListener(IValidator listener)
		{
			this.listener = listener;
		}
		public int GetHashAlgorithmCode()
		{
			return keyDerivation.GetHashAlgorithm();
		}
		/// <summary>
		/// Maps the stored code to its name; for example, code 2 gives "HMACSHA256". An unknown
		/// code throws CodedException inside the try, so the caller receives it as
		/// ProviderException.
		/// </summary>
		public string GetHashAlgorithm()
		{
			try
			{
				int code = GetHashAlgorithmCode();
				switch (code)
				{
					
					case 0: 
						return "HMACSHA1";
					
					case 1: 
						return "HMACSHA224";
					
					case 2: 
						return "HMACSHA256";
					
					case 3: 
						return "HMACSHA384";
					
					case 4: 
						return "HMACSHA512";
					
					case 5: 
						return "HMACMD5";
					
					case 6: 
						return "HMACRIPEMD160";
					
					case 7: 
						return "SHA1";
					
					case 8: 
						return "MD5";
					
					case 9: 
						return "MD2";
					
					default: 
						throw new CodedException("The Enum value '" + code + "' is invalid.");
					
				}
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The code is passed on as given; any range check is left to the derivation object.
		/// </summary>
		public void SetHashAlgorithmCode(int code)
		{
			try
			{
				keyDerivation.SetHashAlgorithm(code);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Upper-cases the name before matching, so "hmacsha512" selects code 4. A null or
		/// unmatched name throws CodedException, which becomes ProviderException, and the stored
		/// code is left unchanged.
		/// </summary>
		public void SetHashAlgorithm(string name)
		{
			try
			{
				if (name == null)
					throw new CodedException("The Enum string value can't be null.");
				switch (name.ToUpper())
				{
					
					case "HMACSHA1": 
						SetHashAlgorithmCode(0);
						break;
					
					case "HMACSHA224": 
						SetHashAlgorithmCode(1);
						break;
					
					case "HMACSHA256": 
						SetHashAlgorithmCode(2);
						break;
					
					case "HMACSHA384": 
						SetHashAlgorithmCode(3);
						break;
					
					case "HMACSHA512": 
						SetHashAlgorithmCode(4);
						break;
					
					case "HMACMD5": 
						SetHashAlgorithmCode(5);
						break;
					
					case "HMACRIPEMD160": 
						SetHashAlgorithmCode(6);
						break;
					
					case "SHA1": 
						SetHashAlgorithmCode(7);
						break;
					
					case "MD5": 
						SetHashAlgorithmCode(8);
						break;
					
					case "MD2": 
						SetHashAlgorithmCode(9);
						break;
					
					default: 
						throw new CodedException("The Enum string value '" + name + "' is invalid.");
					
				}
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the iteration count, 10000 unless changed.
		/// </summary>
		public int GetIterationCount()
		{
			return keyDerivation.GetIterationCount();
		}
		public void SetIterationCount(int count)
		{
			try
			{
				keyDerivation.SetIterationCount(count);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the key as the derivation object holds it. It has no try/catch, so its
		/// exceptions are not wrapped.
		/// </summary>
		public byte[] GetDerivedKey()
		{
			return keyDerivation.GetKey();
		}
		public int GetKeySize()
		{
			return keyDerivation.GetKeyLength();
		}
		/// <summary>
		/// Passes the length on unchanged; the constructor default is 1024.
		/// </summary>
		public void SetKeySize(int size)
		{
			try
			{
				keyDerivation.SetKeyLength(size);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The salt members read and write the derivation object's password slot, while the
		/// password members further down use its salt slot.
		/// </summary>
		public byte[] GetSalt()
		{
			return keyDerivation.GetPassword();
		}
		public void SetSalt(byte[] salt)
		{
			try
			{
				keyDerivation.SetPassword(salt);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetSalt(byte[] salt, int offset, int count)
		{
			try
			{
				keyDerivation.SetPassword(StringUtil2.CopyRange(salt, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Encodes text with the derivation object's own charset before storing it.
		/// </summary>
		public void SetSaltText(string text)
		{
			try
			{
				keyDerivation.SetPassword(StringEncoder.GetBytes(text, keyDerivation.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the derivation object's salt slot, which all SetPassword overloads write.
		/// </summary>
		public byte[] GetPassword()
		{
			return keyDerivation.GetSalt();
		}
		public void SetPassword(byte[] password)
		{
			try
			{
				keyDerivation.SetSalt(password);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetPassword(byte[] password, int offset, int count)
		{
			try
			{
				keyDerivation.SetSalt(StringUtil2.CopyRange(password, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Encodes the text with the derivation object's charset and stores the bytes in its salt
		/// slot.
		/// </summary>
		public void SetPassword(string text)
		{
			try
			{
				keyDerivation.SetSalt(StringEncoder.GetBytes(text, keyDerivation.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public int GetKdfAlgorithmCode()
		{
			return keyDerivation.GetDerivationMode();
		}
		/// <summary>
		/// Maps 0 to "PBKDF1" and 1 to "PBKDF2". Any other stored code surfaces as
		/// ProviderException.
		/// </summary>
		public string GetKdfAlgorithm()
		{
			try
			{
				int code = GetKdfAlgorithmCode();
				switch (code)
				{
					
					case 0: 
						return "PBKDF1";
					
					case 1: 
						return "PBKDF2";
					
					default: 
						throw new CodedException("The Enum value '" + code + "' is invalid.");
					
				}
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetKdfAlgorithmCode(int code)
		{
			try
			{
				keyDerivation.SetDerivationMode(code);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Case-insensitive through ToUpper, so "pbkdf1" selects code 0. Null or unknown names
		/// raise ProviderException.
		/// </summary>
		public void SetKdfAlgorithm(string name)
		{
			try
			{
				if (name == null)
					throw new CodedException("The Enum string value can't be null.");
				switch (name.ToUpper())
				{
					
					case "PBKDF1": 
						SetKdfAlgorithmCode(0);
						break;
					
					case "PBKDF2": 
						SetKdfAlgorithmCode(1);
						break;
					
					default: 
						throw new CodedException("The Enum string value '" + name + "' is invalid.");
					
				}
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Calls Config on the derivation object through its AuthenticatorSettings type and returns
		/// the string.
		/// </summary>
		public string ComputeDigest(string value)
		{
			try
			{
				return ((AuthenticatorSettings) keyDerivation).Config(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Calls keyDerivation.Derive.
		/// </summary>
		public void Initialize()
		{
			try
			{
				keyDerivation.Derive();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Calls keyDerivation.Reset, not keyDerivation.Derive.
		/// </summary>
		public void Derive()
		{
			try
			{
				keyDerivation.Reset();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Forwards to ValidateTagged only when a listener is set.
		/// </summary>
		public virtual void OnProgressMessage(int code, string message)
		{
			if (this.listener != null)
				this.listener.ValidateTagged(code, message);
		}
	}
	/// <summary>
	/// Do-nothing base for IConverter listeners such as the one ArchiveBuffer forwards to. Both
	/// handlers are empty virtual methods.
	/// </summary>
	internal abstract class ArchiveProgressSink: IConverter
	{
		public virtual void ConvertTagged(int code, string message)
		{
		}
		public virtual void ConvertTimed(long value, int count)
		{
		}
		protected ArchiveProgressSink()
		{
		}
	}
	/// <summary>
	/// Facade over Poly1305MacStream with the same ownership, default and exception-wrapping
	/// pattern as the other facades.
	/// </summary>
	internal class ArchiveBuffer: BufferComponentBase, System.IDisposable
	{
		/// <summary>
		/// Created in the constructor with auto-finalize on, and disposed and set to null in
		/// Dispose.
		/// </summary>
		private Poly1305MacStream macStream;
		private IConverter listener;
		public ArchiveBuffer(): this((IConverter) null)
		{
		}
		/// <summary>
		/// Defaults: auto-finalize true, an empty input string, an empty output buffer and an empty
		/// key. A CodedException during setup is swallowed.
		/// </summary>
		public ArchiveBuffer(IConverter listener)
		{
			this.listener = listener;
			try
			{
				macStream = new Poly1305MacStream(this, this);
				macStream.SetAutoFinalize(true);
				macStream.SetInputString("");
				macStream.SetOutputBuffer(new byte[0]);
				macStream.SetKey(new byte[0]);
			}
			catch (CodedException)
			{
			}
		}
		public void Dispose()
		{
			if (macStream != null)
			{
				macStream.Dispose();
				macStream = null;
			}
		}
		public void SetListener(IConverter listener)
		{
			this.listener = listener;
		}
		/// <summary>
		/// Reports the MAC stream's auto-finalize flag, which the constructor sets to true.
		/// </summary>
		public bool IsSealed()
		{
			return macStream.GetAutoFinalize();
		}
		public void SetSealed(bool value)
		{
			try
			{
				macStream.SetAutoFinalize(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The label is the MAC stream's input string.
		/// </summary>
		public string GetLabel()
		{
			return macStream.GetInputString();
		}
		public void SetLabel(string label)
		{
			try
			{
				macStream.SetInputString(label);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The key members read and write the MAC stream's output buffer, not its key.
		/// </summary>
		public byte[] GetKey()
		{
			return macStream.GetOutputBuffer();
		}
		public void SetKey(byte[] key)
		{
			try
			{
				macStream.SetOutputBuffer(key);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetKey(byte[] key, int offset, int count)
		{
			try
			{
				macStream.SetOutputBuffer(StringUtil2.CopyRange(key, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetKey(string text)
		{
			try
			{
				macStream.SetOutputBuffer(StringEncoder.GetBytes(text, macStream.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The IV members read the MAC stream's key bytes and write its key.
		/// </summary>
		public byte[] GetIv()
		{
			return macStream.GetKeyBytes();
		}
		public void SetIv(byte[] iv)
		{
			try
			{
				macStream.SetKey(iv);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetIv(byte[] iv, int offset, int count)
		{
			try
			{
				macStream.SetKey(StringUtil2.CopyRange(iv, offset, count));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		public void SetIv(string text)
		{
			try
			{
				macStream.SetKey(StringEncoder.GetBytes(text, macStream.GetCharset()));
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Returns the MAC the stream currently holds.
		/// </summary>
		public byte[] GetNonce()
		{
			return macStream.GetMac();
		}
		/// <summary>
		/// Calls macStream.ProcessStream.
		/// </summary>
		public void Reset()
		{
			try
			{
				macStream.ProcessStream();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Passes data and the last flag to ComputeMac and returns the bytes it produces.
		/// </summary>
		public byte[] TransformBytes(byte[] data, bool last)
		{
			try
			{
				return macStream.ComputeMac(data, last);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Passes value to the MAC stream's Config and returns its result.
		/// </summary>
		public string TransformText(string value)
		{
			try
			{
				return macStream.Config(value);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Calls macStream.Reset.
		/// </summary>
		public void Finish()
		{
			try
			{
				macStream.Reset();
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// The stream must be a ByteStream. Any other type throws an unwrapped InvalidCastException
		/// from the cast.
		/// </summary>
		public void ProcessStream(System.IO.Stream stream)
		{
			try
			{
				macStream.SetDataSource((ByteStream) stream);
			}
			catch (CodedException ex)
			{
				throw new ProviderException(ex);
			}
		}
		/// <summary>
		/// Forwards to ConvertTagged only when a listener is set.
		/// </summary>
		public virtual void OnMessage(int code, string message)
		{
			if (this.listener != null)
				this.listener.ConvertTagged(code, message);
		}
		/// <summary>
		/// Forwards the byte count and percent to ConvertTimed.
		/// </summary>
		public virtual void OnBytesProcessed(long bytes, int percent)
		{
			if (this.listener != null)
				this.listener.ConvertTimed(bytes, percent);
		}
	}
	/// <summary>
	/// Do-nothing base for IRelay implementations, with empty virtual RelayTagged and RelayTimed
	/// handlers.
	/// </summary>
	internal abstract class ArchiveNotifier: IRelay
	{
		public virtual void RelayTagged(int code, string message)
		{
		}
		public virtual void RelayTimed(long value, int count)
		{
		}
		protected ArchiveNotifier()
		{
		}
	}
}
