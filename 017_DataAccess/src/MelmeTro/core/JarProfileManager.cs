/*
 * Reads a profile archive from a local path or an http(s) location, lists its ".profile" entries,
 * parses its info entry into name/value pairs, and returns a named entry as UTF-8 text, optionally
 * checking it against digests in the archive's signer and info entries first. Remote archives are
 * downloaded once into a temp file that later calls reuse and Close deletes. Each public call
 * opens its own ProfileSession and must call AttachStream, then LoadEntries, then WriteContent for
 * the wanted names, then GetProfileBytes, and finally CloseStreams. ProfileRecord splits "name:
 * value" text into records for the info and digest lookups, and ProfileData carries one digest
 * name with its decoded bytes.
 */
using System;
using System.IO;
using DataAccess;
using nsoftware.IPWorks;
using nsoftware.IPWorksEncrypt;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace MelmeTro.core{
/// <summary>
/// Holds one archive location plus results cached across calls; the caches are never cleared, so
/// changes to the archive after the first read are not seen.
/// </summary>
public class JarProfileManager : IProfileManager {

	/// <summary>
	/// Codes passed to EHash.SetAlgorithm by VerifyContentHash, chosen by the prefix of a digest
	/// name.
	/// </summary>
	private const int HashAlgorithmSha1 = 0;
	private const int HashAlgorithmSha256 = 2;

	private String location;
	/// <summary>
	/// Filled by the first successful ListProfiles call and returned as is afterwards.
	/// </summary>
	private JavaArrayList<String> list;
	/// <summary>
	/// Filled either by GetProfileInfo or by a verified ReadProfileContent, whichever runs first.
	/// </summary>
	private JavaHashtable<String, String> infos;
	/// <summary>
	/// Path of the downloaded copy of a remote archive; it is set only after the whole download
	/// succeeded.
	/// </summary>
	private String tempFile;

	public JarProfileManager(String location) {
		this.location = location;
	}

	/// <summary>
	/// Uses a fresh session on the first call only; errors from closing are swallowed so they
	/// neither hide an exception from the load nor discard the result.
	/// </summary>
	public JavaArrayList<String> ListProfiles() {
		if (list == null){
			ProfileSession session = new ProfileSession();
			try{
				session.AttachStream(OpenStream());
				session.LoadEntries();
				list = session.GetProfileList();
			}finally{
				try{
					session.CloseStreams();
				}catch(Exception){
				}
			}
		}
		return list;
	}

	/// <summary>
	/// With no info entry in the archive an empty table is cached, so the archive is not reread on
	/// later calls.
	/// </summary>
	public JavaHashtable<String, String> GetProfileInfo() {
		if (infos == null) {
			ProfileSession session = new ProfileSession();
			try{
				session.AttachStream(OpenStream());
				session.LoadEntries();
				String name = session.GetProfilePath();
				if (!Utilities.IsNullOrEmpty(name)) {
					// The entry must be extracted through WriteContent before GetProfileBytes can
					// return its bytes; without this step the lookup yields null.
					session.WriteContent(name);
					byte[] content = session.GetProfileBytes(name);
					infos = ReadInfo(content);
				} else {
					infos = new JavaHashtable<String, String>();
				}
			}finally{
				try{
					session.CloseStreams();
				}catch(Exception){
				}
			}
		}
		return infos;
	}

	/// <summary>
	/// Returns null when the archive has no signer entry; otherwise it returns the string produced
	/// by GetSignatureHash, either from the signer bytes alone or, when verify is set, from the
	/// certificate and signer entries together.
	/// </summary>
	public String GetSignatureInfo(bool verify) {
		ProfileSession session = new ProfileSession();
		try {
			session.AttachStream(OpenStream());
			session.LoadEntries();
			String signer = session.GetSignerName();
			if (Utilities.IsNullOrEmpty(signer)) {
				return null;
			}
			if (!verify) {
				session.WriteContent(signer);
				byte[] signerData = session.GetProfileBytes(signer);
				if (signerData == null) {
					throw new Exception(ECertMgr.Ⴍ(15, 7, 675278436));
				}
				return GetSignatureHash(null, signerData);
			}
			String cert = session.GetSignerCert();
			if (Utilities.IsNullOrEmpty(cert)) {
				throw new Exception(ECertMgr.Ⴍ(2, 5, 675278378));
			}
			// Both entry names go into one WriteContent request so that a single extraction pass
			// fills the two entries.
			session.WriteContent(cert + ResponseParser.DecodeStringFromTable(4, 851951766, '©') + signer);
			byte[] certData = session.GetProfileBytes(cert);
			byte[] signerBytes = session.GetProfileBytes(signer);
			if (certData == null || signerBytes == null) {
				throw new Exception(ResponseParser.DecodeStringFromTable(5, 851939549, '\u0014'));
			}
			return GetSignatureHash(certData, signerBytes);
		}finally{
			try{
				session.CloseStreams();
			}catch(Exception){
			}
		}
	}

	/// <summary>
	/// Throws on an empty name; without verify, LoadEntries is never called, so signer stays null,
	/// the check block is skipped and the entry is read directly.
	/// </summary>
	public String ReadProfileContent(String name, bool verify) {
		if (Utilities.IsNullOrEmpty(name)) {
			throw new Exception("File name is missing");
		}

		ProfileSession session = new ProfileSession();
		try {
			session.AttachStream(OpenStream());
			String signer = null;
			if (verify) {
				session.LoadEntries();
				signer = session.GetSignerName();
			}

			byte[] content = null;
			if (!Utilities.IsNullOrEmpty(signer)) {
				String cert = session.GetSignerCert();
				String infoPath = session.GetProfilePath();
				if (Utilities.IsNullOrEmpty(cert) || Utilities.IsNullOrEmpty(infoPath)) {
					throw new Exception(StringResolver.DecodeString(6L, null, 994176776, 4));
				}
				// All four entries are requested together so one extraction pass fills them before
				// any check runs.
				session.WriteContent(Utilities.FormatString(ECertMgr.Ⴍ(1, 2, 675278546),
						new String[] { name, signer, cert, infoPath }));
				byte[] signerData = session.GetProfileBytes(signer);
				byte[] certData = session.GetProfileBytes(cert);
				byte[] infoData = session.GetProfileBytes(infoPath);
				if (signerData == null || certData == null || infoData == null) {
					throw new Exception(ResponseParser.DecodeStringFromTable(4, 851939467, 'm'));
				}
				// The checks run in a fixed chain: the certificate entry must hold a digest
				// matching the whole info entry, the section of the info entry for this name must
				// match its digest in the certificate entry, and the content must match the digest
				// listed in that section.
				if (!VerifySignature(certData, signerData)) {
					throw new Exception(ConnectionOption.DecodeString(8, 1116036903, 5));
				}
				if (!VerifyProfileInfo(infoData, certData)) {
					throw new Exception(TDS_Token.DecodeCachedString(typeof(ResourceAnchor), 5, 1094179908));
				}
				content = session.GetProfileBytes(name);
				if (content == null) {
					throw new Exception(ReturnValueCommand.DecodeTableEntry(1079451004, 17, 6, 1L) + name
							+ DaemonDataSourceFactory.ResolveName(';', 1, 1485121880, typeof(ResponseBuilder)));
				}
				if (!VerifyContents(name, content, certData, infoData)) {
					throw new Exception(TDS_Token.DecodeCachedString(typeof(FlushStage), 4, 1094179868) + name
							+ ECertMgr.Ⴍ(12, 3, 675278541));
				}
				// The info bytes read for verification also seed the info cache if GetProfileInfo
				// has not filled it yet.
				if (infos == null) {
					infos = ReadInfo(infoData);
				}
			}

			session.WriteContent(name);
			content = session.GetProfileBytes(name);
			if (content == null) {
				throw new Exception(ReturnValueCommand.DecodeTableEntry(1079451000, 6, 2, 12L) + name
						+ DaemonDataSourceFactory.ResolveName('Ò', 4, 1485121885, typeof(EvdeFen.Sql.SqlToken)));
			}
			// The returned text is always decoded as UTF-8, whatever the entry holds.
			return Utilities.GetString(content, "UTF-8");
		}finally{
			try{
				session.CloseStreams();
			}catch(Exception){
			}
		}
	}

	/// <summary>
	/// Deletes the downloaded copy if one exists and ignores any error from the delete.
	/// </summary>
	public void Close() {
		if (tempFile != null) {
			try{
			Utilities.DeleteFile(tempFile);
			}catch(Exception){
			}
		}
	}

	/// <summary>
	/// Collects records until one named "end" (case-insensitive) or the end of data; the "end"
	/// record itself is not stored.
	/// </summary>
	private JavaHashtable<String, String> ReadInfo(byte[] content) {
		JavaHashtable<String, String> results = new JavaHashtable<String, String>();

		ProfileRecord record = new ProfileRecord(content);
		while (record.TryParseRecord()) {
			if (Utilities.EqualIgnoreCase("end", record.GetName())) {
				break;
			}
			results.Put(record.GetName(), record.GetValue());
		}
		return results;
	}

	/// <summary>
	/// A location that System.Uri cannot parse, such as a relative path, is treated as local; any
	/// scheme starting with "http" (case-insensitive), so https too, counts as remote.
	/// </summary>
	private CoreStream OpenStream() {
		String path = location;
		if (Utilities.IsNullOrEmpty(path)) {
			throw new Exception("File location is missing");
		}

		bool remote = false;
		try {
			Uri url = new Uri(path);
			remote = Utilities.StartsWith(url.Scheme, "http", true);
		} catch (Exception) {
		}
		if (remote){
			if (Utilities.IsNullOrEmpty(tempFile)){
				// The check is repeated under the lock so concurrent callers download the archive
				// only once.
				lock (this) {
					if (Utilities.IsNullOrEmpty(tempFile)) {
						// The temp file name comes from a MurmurHash3 of the location, so the same
						// location always maps to the same file, and a stale copy is deleted
						// first.
						MurmurHash3 hash = new MurmurHash3();
						hash.Add(location);
						String file = Utilities.PathCombine(Path.GetTempPath(), hash.FinalHash());
						if (Utilities.IsExists(file)) {
							Utilities.DeleteFile(file);
						}

						CoreStream input = null;
						FileWriteStream fos = null;
						try {
							try {
								input = new CoreStream(new HttpFileService3().Open(path,
										MelmeTro.Formatters.toitalic.Ⴃ(991548640, ',', 1), false));
								fos = new FileWriteStream(file, true);
								// Copies in 10240-byte chunks until Read returns zero or less.
								byte[] buf = new byte[1024 * 10];
								int size;
								while ((size = input.Read(buf, 0, buf.Length)) > 0) {
									fos.Write(buf, 0, size);
								}
								// tempFile is assigned only after the full copy, so a failed
								// download leaves it empty and the next call retries.
								tempFile = file;
							} catch (Exception e) {
								try {
									// A partial file is deleted before the exception propagates.
									Utilities.DeleteFile(file);
								} catch (Exception) {
								}
								throw e;
							}
						} finally {
							if (input != null) {
								try {
								input.Close();
								} catch (Exception) {
								}
							}
							if (fos != null) {
								try {
								fos.Close();
								} catch (Exception) {
								}
							}
						}
					}
				}
			}
			path = tempFile;
		}

		return new CoreStream(new RoutingFileService(null).Open(path,
				MelmeTro.Formatters.toitalic.Ⴃ(991548649, 'g', 8), false));
	}

	/// <summary>
	/// With no signature bytes it returns the result of Config directly; otherwise it returns the
	/// SHA-256 thumbprint of the signer certificate built from both encoded parts.
	/// </summary>
	private String GetSignatureHash(byte[] signature, byte[] signer) {
		ESMIME sm = null;
		if (signature == null) {
			sm = new ESMIME();
			return sm.Config(MIMEPart.Ⴃ(null, 3, '|', 278976342) + Utilities.BASE64Encode(signer));
		}
		sm = new ESMIME();
		sm.Config(ECertMgr.Ⴍ(7, 2, 675278582) + Utilities.BASE64Encode(signature)
				+ ECertMgr.Ⴍ(2, 0, 675265674) + Utilities.BASE64Encode(signer));
		return sm.GetSignerCert_ThumbprintSHA256();
	}

	private bool VerifySignature(byte[] signature, byte[] signer)
	{
		ESMIME sm = new ESMIME();
		sm.Config(ECertMgr.Ⴍ(0, 0, 675278580) + Utilities.BASE64Encode(signature)
				+ ECertMgr.Ⴍ(6, 2, 675265672) + Utilities.BASE64Encode(signer));
		return true;
	}

	/// <summary>
	/// Takes the first record in the certificate entry whose name ends with a fixed suffix,
	/// base64-decodes its value as a digest and compares it against a hash of the whole info entry;
	/// a missing record or empty value throws.
	/// </summary>
	private bool VerifyProfileInfo(byte[] info, byte[] signature) {
		String name = null;
		String value = null;
		ProfileRecord record = new ProfileRecord(signature);
		while (record.TryParseRecord()) {
			if (Utilities.EndsWith(record.GetName(), ResponseParser.DecodeStringAlternate(3, 333527287, 'p'), true)) {
				name = record.GetName();
				value = record.GetValue();
				break;
			}
		}
		if (Utilities.IsNullOrEmpty(name) || Utilities.IsNullOrEmpty(value)) {
			throw new Exception(DaemonDataSourceFactory.ResolveName('°', 0, 1485121973,
					typeof(nsoftware.IPWorksSSH.IEPSClientEvents)));
		}
		byte[] hash = Utilities.BASE64DecodeB(value);
		ProfileData data = new ProfileData();
		data.name = name;
		data.content = hash;
		return VerifyContentHash(data, info);
	}

	/// <summary>
	/// Gets the digest listed in the info entry for this name (checked by VerifyEntry) and compares
	/// it with a hash of the content.
	/// </summary>
	private bool VerifyContents(String file, byte[] content, byte[] signature, byte[] info) {
		ProfileData data = VerifyEntry(file, info, signature);
		if (data == null || data.name == null || data.content == null) {
			throw new Exception(Utilities.FormatString(
					DaemonDataSourceFactory.ResolveName('C', 3, 1485122040, typeof(TDS_MsgToken)),
					new String[] { file }));
		}
		return VerifyContentHash(data, content);
	}

	/// <summary>
	/// The algorithm is picked by a case-insensitive prefix of the digest name, and an unknown
	/// prefix throws; the raw hash bytes (SetEncodeHash(false)) are compared with the expected
	/// digest byte by byte.
	/// </summary>
	private bool VerifyContentHash(ProfileData pi, byte[] content) {
		EHash sm = new EHash();
		if (Utilities.StartsWith(pi.name, ReturnValueCommand.DecodeTableEntry(1079448484, 9, 7, 5L), true)) {
			sm.SetAlgorithm(HashAlgorithmSha1);
		} else if (Utilities.StartsWith(pi.name, ReturnValueCommand.DecodeTableEntry(1079458893, 21, 5, 8L), true)) {
			sm.SetAlgorithm(HashAlgorithmSha256);
		} else {
			throw new Exception(Utilities.FormatString(MelmeTro.Formatters.toitalic.Ⴃ(991530725, 'ð', 1),
					new String[] { pi.name }));
		}

		sm.SetInputMessage(content, 0, content.Length);
		sm.SetEncodeHash(false);
		sm.ComputeHash();
		byte[] contentHash = sm.GetHashValueB();
		return BytesEqual(pi.content, contentHash);
	}

	/// <summary>
	/// The info section for the file must hash to the digest recorded for the file in the
	/// certificate entry; only then is the file's own digest read from the info entry and returned.
	/// </summary>
	private ProfileData VerifyEntry(String file, byte[] info, byte[] signature) {
		byte[] section = ExtractSection(info, file);
		if (section == null) {
			throw new Exception(Utilities.FormatString(
					DaemonDataSourceFactory.ResolveName('¨', 3, 1485121993, typeof(prirolor.AccessDataAccess)),
					new String[] { file }));
		}
		ProfileData signed = FindSignedEntry(file, signature);
		if (signed == null || signed.name == null || signed.content == null) {
			throw new Exception(Utilities.FormatString(MIMEPart.Ⴃ(null, 1, '\u008E', 278976435),
					new String[] { file }));
		}
		if (!VerifyContentHash(signed, section)) {
			throw new Exception(StringResolver.DecodeString(1L, null, 994176890, 2));
		}
		return FindEntry(file, info);
	}

	/// <summary>
	/// Finds the record whose value equals the file name, such as "Name: x.y", and reads the record
	/// after it as the digest name and base64 value; null if the name is absent or is the last
	/// record.
	/// </summary>
	private ProfileData FindSignedEntry(String file, byte[] signature) {
		ProfileRecord record = new ProfileRecord(signature);
		while (record.TryParseRecord()) {
			if (Utilities.EqualIgnoreCase(record.GetValue(), file)) {
				if (!record.TryParseRecord()) {
					return null;
				}
				ProfileData data = new ProfileData();
				data.name = record.GetName();
				data.content = Utilities.BASE64DecodeB(record.GetValue());
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// Works like FindSignedEntry, but over the info entry.
	/// </summary>
	private ProfileData FindEntry(String file, byte[] info) {
		ProfileRecord record = new ProfileRecord(info);
		while (record.TryParseRecord()) {
			if (Utilities.EqualIgnoreCase(record.GetValue(), file)) {
				if (!record.TryParseRecord()) {
					return null;
				}
				ProfileData data = new ProfileData();
				data.name = record.GetName();
				data.content = Utilities.BASE64DecodeB(record.GetValue());
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// Takes the first case-insensitive byte match of the name and copies from the start of its
	/// line to the end of the section. For "Name: x.y\nK: v\n\nName: z" the match is at 6, the
	/// start is 0, the end is 15 (the blank line's LF), so 16 bytes are copied.
	/// </summary>
	private byte[] ExtractSection(byte[] info, String file) {
		int index = IndexOfIgnoreCase(info, Utilities.GetBytes(file, ResponseParser.DecodeStringFromTable(1, 851957641, 'ÿ')));
		if (index <= -1) {
			return null;
		}
		int start = FindLineStart(info, index);
		int end = FindSectionEnd(info, index);
		if (end <= -1) {
			return null;
		}
		byte[] section = new byte[end + 1 - start];
		Array.Copy(info, start, section, 0, section.Length);
		return section;
	}

	/// <summary>
	/// Returns the position just after the nearest CR or LF at or before index, or 0 when the line
	/// is the first one.
	/// </summary>
	private static int FindLineStart(byte[] data, int index) {
		for (int i = index; i > -1; i--) {
			byte b = data[i];
			if (b == 13 || b == 10) {
				return i + 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Steps from line end to line end until the next line starts with CR or LF, a blank line, and
	/// returns that blank line's terminator; it returns -1 if a line has no terminator.
	/// </summary>
	private static int FindSectionEnd(byte[] data, int index) {
		int end = FindLineEnd(data, index);
		while (end != -1 && end + 1 < data.Length) {
			byte next = data[end + 1];
			end = FindLineEnd(data, end + 1);
			if (next == 13 || next == 10) {
				break;
			}
		}
		return end;
	}

	/// <summary>
	/// Returns the index of an LF, of the LF in a CRLF pair, or of a lone CR; -1 if none follows
	/// index.
	/// </summary>
	private static int FindLineEnd(byte[] data, int index) {
		for (int i = index; i < data.Length; i++) {
			byte b = data[i];
			if (b == 10) {
				return i;
			}
			if (b == 13) {
				if (i + 1 < data.Length && data[i + 1] == 10) {
					return i + 1;
				}
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Folds only ASCII letters by flipping the data byte by 32 and comparing it with the pattern
	/// byte, so it matches whichever side is upper case; an empty pattern matches at 0 in non-empty
	/// data.
	/// </summary>
	private static int IndexOfIgnoreCase(byte[] data, byte[] pattern) {
		if (data == null || pattern == null) {
			return -1;
		}
		if (data.Length < pattern.Length) {
			return -1;
		}
		for (int i = 0; i < data.Length; i++) {
			int j;
			for (j = 0; j < pattern.Length; j++) {
				if (i + j >= data.Length) {
					return -1;
				}
				byte b = data[i + j];
				if (b == pattern[j]) {
					continue;
				}
				if (b >= 97 && b <= 122) {
					if (b - 32 != pattern[j]) {
						break;
					}
				} else if (b >= 65 && b <= 90) {
					if (b + 32 != pattern[j]) {
						break;
					}
				} else {
					break;
				}
			}
			if (j == pattern.Length) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Two null arrays count as equal; one null array never equals another.
	/// </summary>
	private static bool BytesEqual(byte[] first, byte[] second) {
		if (first == null && second == null) {
			return true;
		}
		if (first == null || second == null) {
			return false;
		}
		if (first.Length != second.Length) {
			return false;
		}
		for (int i = 0; i < first.Length; i++) {
			if (first[i] != second[i]) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Feeds the attached stream to a reader that calls back into this object for each entry, and
	/// buffers each extracted entry's bytes in contents; errors raised in callbacks are stored and
	/// rethrown by WriteContent.
	/// </summary>
	internal sealed class ProfileSession : ArchiveHandler, IProgressSink {
		private JavaArrayList<String> profiles;
		private String profilePath;
		private JavaHashtable<String, byte[]> contents;
		private Exception error;
		private CoreStream stream;
		private TelnetConnection reader;
		private String signerCert;
		private String signerName;
		private String currentName;
		private MIRORELByteBuffer currentData;

		public ProfileSession() {
			contents = new JavaHashtable<String, byte[]>();
		}

		/// <summary>
		/// Only the first call takes effect; a later stream is neither used nor closed here.
		/// </summary>
		public void AttachStream(CoreStream input) {
			if (reader == null) {
				reader = new TelnetConnection(this, this);
				reader.SetOutputStream(input);
				stream = input;
			}
		}

		public void CloseStreams() {
			if (reader != null) {
				reader.CloseWriter();
			}
			if (stream != null) {
				stream.Close();
			}
		}

		/// <summary>
		/// Runs once per session and sorts entry names by parent path: files ending in ".profile"
		/// under the root or two fixed folders are listed, and one other folder supplies the
		/// certificate, signer and info paths, where a later match overwrites an earlier one.
		/// </summary>
		public void LoadEntries() {
			if (profiles != null) {
				return;
			}
			profiles = new JavaArrayList<String>();
			reader.BeginBatch();
			JavaVector entries = reader.Entries;
			for (int i = 0; i < entries.Size(); i++) {
				ConnectionContext2 entry = (ConnectionContext2)entries.Get(i);
				String name = entry.GetPassword();
				String parent = Utilities.GetParentPath(name);
				if (Utilities.IsNullOrEmpty(parent)
						|| Utilities.EqualIgnoreCase(TDS_Token.DecodeCachedString(typeof(ChunkPool), 5, 1094167586), parent)
						|| Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(7, 333515559, '1'), parent)) {
					if (Utilities.EndsWith(name, ".profile", true)) {
						profiles.Add(entry.GetPassword());
					}
				} else if (Utilities.EqualIgnoreCase(ConnectionOption.DecodeString(3, 1116036810, 6), parent)) {
					if (Utilities.EndsWith(name, MelmeTro.Formatters.toitalic.Ⴃ(991530650, 'È', 1), true)) {
						signerCert = entry.GetPassword();
					} else if (Utilities.EndsWith(name, DaemonDataSourceFactory.ResolveName('Æ', 5, 1485133525, typeof(WebUploadEventForwarder)), true)) {
						signerName = entry.GetPassword();
					} else if (Utilities.EndsWith(name, ReturnValueCommand.DecodeTableEntry(1079448404, 15, 5, 3L), true)) {
						signerName = entry.GetPassword();
					} else if (Utilities.EndsWith(name, ResponseParser.DecodeStringAlternate(7, 333527061, '\u0011'), true)) {
						profilePath = entry.GetPassword();
					}
				}
			}
		}

		/// <summary>
		/// An empty name skips the extraction, but an error stored by earlier callbacks is still
		/// thrown, wrapped with the original as inner exception.
		/// </summary>
		public void WriteContent(String name) {
			if (!Utilities.IsNullOrEmpty(name)) {
				reader.SetSealed(true);
				((FileTransferBase)reader).SetShouldContinue(false);
				reader.NormalizeSeparators(name);
			}
			if (error != null) {
				throw new Exception(DaemonDataSourceFactory.ResolveName('Ê', 2, 1485133517,
						typeof(Community.CsharpSqlite.Sqlite3.VdbeFrame)), error);
			}
		}

		public JavaArrayList<String> GetProfileList() {
			return profiles;
		}

		public String GetSignerName() {
			return signerName;
		}

		public String GetSignerCert() {
			return signerCert;
		}

		public String GetProfilePath() {
			return profilePath;
		}

		/// <summary>
		/// The key uses the same transform as OnCount; absent or empty names give null.
		/// </summary>
		public byte[] GetProfileBytes(String name) {
			if (Utilities.IsNullOrEmpty(name)) {
				return null;
			}
			String key = InfoConsts.ToUpperText<String>(name, 383, 'ņ');
			if (!contents.ContainsKey(key)) {
				return null;
			}
			return contents.Get(key);
		}

		/// <summary>
		/// Remembers the entry name and appends the chunk; a failure is stored in error rather than
		/// thrown.
		/// </summary>
		public void OnChunk(byte[] data, String name, long position, int length) {
			currentName = name;
			try {
				currentData.Append(data);
			} catch (Exception e) {
				error = e;
			}
		}

		/// <summary>
		/// Keeps only the first reported error, formatted with the description, code and file.
		/// </summary>
		public void OnRecord(String file, int code, int subCode, String description, bool[] flags) {
			if (error == null) {
				error = new Exception(Utilities.FormatString(ResponseParser.DecodeStringAlternate(4, 333527056, 'U'),
						new String[] { description, code.ToString(), file }));
			}
		}

		public void OnList(String[] names, bool[] flags) {
		}

		/// <summary>
		/// Starts a fresh buffer for the next entry.
		/// </summary>
		public void OnCode(int code, bool[] flags) {
			currentName = null;
			currentData = new MIRORELByteBuffer();
		}

		/// <summary>
		/// Stores the finished entry only if a chunk named it, so entries that produced no chunks
		/// stay absent and later look up as null.
		/// </summary>
		public void OnCount(int count) {
			if (!Utilities.IsNullOrEmpty(currentName)) {
				contents.Put(InfoConsts.ToUpperText<String>(currentName, 376, 'Ł'), currentData.GetBytes());
			}
			currentName = null;
			currentData = null;
		}

		internal static void DisposeComponent<T0>(T0 component, int key1, int key2) where T0 : System.ComponentModel.Component
		{
			component.Dispose();
		}
	}

	/// <summary>
	/// Reads tokens one after another from a byte array; position carries over between calls, so
	/// records come out in file order.
	/// </summary>
	internal sealed class ProfileRecord {
		private byte[] data;
		private String name;
		private String value;
		private int position;
		private MIRORELByteBuffer buffer;

		public ProfileRecord(byte[] data) {
			this.data = data;
			position = 0;
			buffer = new MIRORELByteBuffer();
		}

		public String GetName() {
			return name;
		}

		public String GetValue() {
			return value;
		}

		/// <summary>
		/// Returns false only when no name remains; the value may be null if the data ends right
		/// after the name.
		/// </summary>
		public bool TryParseRecord() {
			name = ReadToken();
			if (name == null) {
				return false;
			}
			value = ReadToken();
			return true;
		}

		/// <summary>
		/// Leading spaces are skipped, a colon ends the token and is consumed, and a line break
		/// followed by a space continues the token. For "Name: ab\r\n cd\r\nX: 1" the tokens are
		/// "Name", then "abcd", and the next token starts at X; whitespace-only remains give ""
		/// rather than null.
		/// </summary>
		private String ReadToken() {
			if (position >= data.Length) {
				return null;
			}
			int end = -1;
			bool newLine = false;
			buffer.Reset();
			for (int i = position; i < data.Length; i++) {
				byte b = data[i];
				if (b == 32 && buffer.GetLength() == 0) {
					continue;
				}
				if (b == 58) {
					end = i + 1;
					break;
				}
				if (b == 13 || b == 10) {
					newLine = true;
					continue;
				}
				if (newLine) {
					if (b != 32) {
						end = i;
						break;
					}
					newLine = false;
					continue;
				}
				buffer.AppendByte(b);
			}
			if (end == -1) {
				end = data.Length;
			}
			position = end;
			return Utilities.GetString(buffer.GetBytes(), ResponseParser.DecodeStringFromTable(0, 851957640, 'ê'));
		}
	}

	/// <summary>
	/// Holds a digest name and its decoded digest bytes.
	/// </summary>
	internal sealed class ProfileData {
		public String name;
		public byte[] content;

		public ProfileData(){}

		/// <summary>
		/// char.ConvertToUtf32 throws if the two chars are not a valid surrogate pair.
		/// </summary>
		internal static int ConvertToCodePoint(char high, char low, int key1, int key2)
		{
			return char.ConvertToUtf32(high, low);
		}
	}

}
}
