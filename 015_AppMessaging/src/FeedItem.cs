/*
 * An RSS "item" element keeps each field as a child value, under a plain tag or a "tag@attribute"
 * key, and caches its serialized XML until a setter records a change. Two stream wrappers run a
 * block codec over data: one decrypts on read and one encrypts on write. Both buffer in multiples
 * of the codec's block size and hold back the last block so the codec's final Process call sees
 * it. Credential builders turn a user name, password and third value into login strings in plain,
 * bearer or digest form. Each builder can encode its result when a security level other than -1 is
 * set.
 */
using System.IO.Compression;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;


#pragma warning disable 1591

namespace App.Messaging
{
	/// <summary>
	/// Every accessor passes one of the key constants below to the base GetChildValue or
	/// SetChildValue. The accessor names do not always match the key they use, so check the key
	/// rather than the name.
	/// </summary>
	internal sealed class FeedItem : RssElement
	{
		public const string TitleTag = "title";

		public const string DescriptionTag = "description";

		public const string LinkTag = "link";

		public const string AuthorTag = "author";

		public const string CommentsTag = "comments";

		public const string PubDateTag = "pubDate";

		public const string SourceTag = "source";

		/// <summary>
		/// Keys containing "@" join an element name and an attribute name. The base child-value
		/// methods receive them unchanged.
		/// </summary>
		public const string SourceUrlAttr = "source@url";

		public const string CategoryTag = "category";

		public const string CategoryDomainAttr = "category@domain";

		public const string GuidTag = "guid";

		public const string GuidIsPermaLinkAttr = "guid@isPermaLink";

		public const string EnclosureLengthAttr = "enclosure@length";

		public const string EnclosureTypeAttr = "enclosure@type";

		public const string EnclosureUrlAttr = "enclosure@url";

		public FeedItem() : this("", "", "")
		{
		}

		public FeedItem(string title, string description) : this(title, description, "")
		{
		}

		/// <summary>
		/// Holds the cached XML text. GetXml rebuilds it only while hasChanges is set. LoadXml and
		/// the parsing constructor fill it directly.
		/// </summary>
		private string xml = "";

		/// <summary>
		/// Raw text that WriteContent emits after the children, followed by CRLF, when it is
		/// non-empty.
		/// </summary>
		private string trailer = "";

		/// <summary>
		/// Remembered isPermaLink flag, true by default. GetAttribute uses it when a guid is
		/// stored, and IsPermaLink returns it when no attribute value is present.
		/// </summary>
		private bool permaLink = true;

		/// <summary>
		/// Marks the item as changed so the first GetXml serializes it. It then stores title,
		/// description and link; CountChildren is the setter that writes the link.
		/// </summary>
		public FeedItem(string title, string description, string link) : base("item", "")
		{
			base.hasChanges = true;
			SetTitle(title);
			this.SetDescription(description);
			this.CountChildren(link);
		}

		/// <summary>
		/// Rebuilds the item's source text. Each node attribute is written as a namespace
		/// declaration and the raw source range is placed inside. For example, an attribute named
		/// "a" with value "u" gives &lt;item xmlns:a="u"&gt;…&lt;/item&gt;, while an unnamed one
		/// gives xmlns="u".
		/// </summary>
		internal FeedItem(XmlMarkupParser parser, XmlNode2 node, bool deep) : base(parser, node, deep)
		{
			TextBuffer2 builder = new TextBuffer2("<item");
			ObjectList attributes = node.attributes;
			for (int index = 0; index < attributes.Size(); index++)
			{
				XmlAttribute attribute = (XmlAttribute)attributes.Get(index);
				if (attribute.GetName().Length > 0)
				{
					builder.Append(" xmlns:" + attribute.GetName() + "=\"" + attribute.GetValue() + "\"");
				}
				else
				{
					builder.Append(" xmlns=\"" + attribute.GetValue() + "\"");
				}
			}
			builder.Append(">" + parser.GetBufferRange(node.sourceOffset, node.sourceLength) + "</item>");
			xml = builder.ToString();
		}

		/// <summary>
		/// Serializes through WriteElement only when a change is recorded; otherwise it returns the
		/// cached text unchanged.
		/// </summary>
		public string GetXml()
		{
			if (base.hasChanges)
			{
				TextBuffer2 builder = new TextBuffer2();
				WriteElement(builder);
				xml = builder.ToString();
			}
			return xml;
		}

		/// <summary>
		/// Replaces the content by parsing text as a fragment. Root attributes are read shallowly
		/// and each child node becomes a deep RssElement. The input is kept verbatim as the cache,
		/// and the change flag is cleared last, so GetXml returns exactly this text until the next
		/// setter call.
		/// </summary>
		public void LoadXml(string text)
		{
			this.Reset();
			XmlMarkupParser parser = new XmlMarkupParser(this, new object());
			parser.WriteFragment(text, true);

			XmlNode2 root = parser.DocumentRoot;
			ReadFrom(parser, root, false);

			for (XmlNode2 child = root.GetFirstChild(); child != null; child = child.GetNextSibling())
			{
				RssElement element = new RssElement(parser, child, true);

				if(element != null)
				{
					Add(element);
				}
			}
			xml = text;
			base.hasChanges = false;
		}

		public string GetAuthor()
		{
			return GetChildValue(FeedItem.AuthorTag);
		}
		public string GetCategory()
		{
			return GetChildValue(CategoryTag);
		}

		public string GetCategoryDomain()
		{
			return GetChildValue(CategoryDomainAttr);
		}

		/// <summary>
		/// Returns the comments value, not a boolean.
		/// </summary>
		public string HasContent()
		{
			return GetChildValue("comments");
		}

		public string GetDescription()
		{
			return GetChildValue(FeedItem.DescriptionTag);
		}

		/// <summary>
		/// Returns the enclosure length value.
		/// </summary>
		public string ToXmlString()
		{
			return GetChildValue(EnclosureLengthAttr);
		}

		public string GetEnclosureType()
		{
			return GetChildValue(EnclosureTypeAttr);
		}

		public string GetEnclosureUrl()
		{
			return GetChildValue(EnclosureUrlAttr);
		}

		public string GetGuid()
		{
			return GetChildValue(GuidTag);
		}

		/// <summary>
		/// A non-empty stored attribute overrides the remembered flag. The comparison is exact, so
		/// "TRUE" or "1" yields false.
		/// </summary>
		public bool IsPermaLink()
		{
			if (GetChildValue(FeedItem.GuidIsPermaLinkAttr).Length > 0)
			{
				this.permaLink = GetChildValue(FeedItem.GuidIsPermaLinkAttr).Equals("true");
			}
			return this.permaLink;
		}

		/// <summary>
		/// Returns the link value.
		/// </summary>
		public string GetIndent()
		{
			return GetChildValue(LinkTag);
		}

		/// <summary>
		/// Returns the pubDate value.
		/// </summary>
		public string GetName()
		{
			return GetChildValue("pubDate");
		}

		public string GetSource()
		{
			return GetChildValue(SourceTag);
		}

		public string GetSourceUrl()
		{
			return GetChildValue(SourceUrlAttr);
		}

		public string GetTitle()
		{
			return GetChildValue(TitleTag);
		}

		public void SetAuthor(string value)
		{
			this.SetChildValue(FeedItem.AuthorTag, value);
		}

		public void SetCategory(string value)
		{
			this.SetChildValue(CategoryTag, value);
		}

		public void SetCategoryDomain(string value)
		{
			this.SetChildValue(CategoryDomainAttr, value);
		}

		public void SetComments(string value)
		{
			this.SetChildValue("comments", value);
		}

		public void SetDescription(string value)
		{
			this.SetChildValue(FeedItem.DescriptionTag, value);
		}

		public void SetEnclosureLength(string value)
		{
			this.SetChildValue(EnclosureLengthAttr, value);
		}

		public void SetEnclosureType(string value)
		{
			this.SetChildValue(EnclosureTypeAttr, value);
		}

		public void SetEnclosureUrl(string value)
		{
			this.SetChildValue(EnclosureUrlAttr, value);
		}

		/// <summary>
		/// Stores the guid. An empty value also clears isPermaLink. Otherwise the remembered flag
		/// is written, so after SetIsPermaLink(false), GetAttribute("x") stores guid "x" with
		/// isPermaLink "false".
		/// </summary>
		public void GetAttribute(string value)
		{
			this.SetChildValue(GuidTag, value);
			if (value.Length == 0)
			{
				this.SetChildValue(FeedItem.GuidIsPermaLinkAttr, "");
				return;
			}
			this.SetChildValue(FeedItem.GuidIsPermaLinkAttr, this.permaLink ? "true" : "false");
		}

		/// <summary>
		/// The flag is always remembered but written as an attribute only when a guid exists;
		/// otherwise GetAttribute applies it later.
		/// </summary>
		public void SetIsPermaLink(bool value)
		{
			this.permaLink = value;
			if (GetGuid().Length > 0)
			{
				this.SetChildValue(FeedItem.GuidIsPermaLinkAttr, value ? "true" : "false");
			}
		}

		/// <summary>
		/// Stores the link value.
		/// </summary>
		public void CountChildren(string value)
		{
			this.SetChildValue(LinkTag, value);
		}

		public void SetPubDate(string value)
		{
			this.SetChildValue("pubDate", value);
		}

		public void SetSource(string value)
		{
			this.SetChildValue(SourceTag, value);
		}

		public void SetSourceUrl(string value)
		{
			this.SetChildValue(SourceUrlAttr, value);
		}

		public void SetTitle(string value)
		{
			this.SetChildValue(TitleTag, value);
		}

		/// <summary>
		/// Sets the change flag so the next GetXml includes the new trailer.
		/// </summary>
		public void SetTrailer(string value)
		{
			trailer = value;
			base.hasChanges = true;
		}

		/// <summary>
		/// Builds a new item and copies its children: cloneable ones are cloned and the others are
		/// shared by reference. The trailer is carried over, but the permaLink flag and the cached
		/// XML are not.
		/// </summary>
		public override object Clone()
		{
			FeedItem copy = new FeedItem();
			for (int index = 0; index < Size(); index++)
			{
				if (Get(index) is System.ICloneable)
				{
					copy.Add(((RssElement)Get(index)).Clone());
				}
				else
				{
					copy.Add(Get(index));
				}
			}
			copy.SetTrailer(trailer);
			return copy;
		}

		public override void WriteContent(TextBuffer2 output)
		{
			base.WriteContent(output);
			if (trailer.Length > 0)
			{
				output.Append(trailer + "\r\n");
			}
		}
	}

	/// <summary>
	/// The source is read in large chunks and every whole block except the last is decoded with
	/// Transform. The trailing bytes stay at tailOffset, and at the end they pass to the codec's
	/// final Process call.
	/// </summary>
	internal sealed class DecryptingStream2 : ByteStream
	{
		private ByteStream source;

		private IStreamCodec codec;

		/// <summary>
		/// Holds raw ciphertext after a read. After decoding, its front holds plaintext and the
		/// held-back tail still sits at tailOffset.
		/// </summary>
		private byte[] buffer;

		private int position;

		/// <summary>
		/// Number of readable bytes in buffer; it is -1 once the final block has been decoded and
		/// consumed.
		/// </summary>
		private int length;

		/// <summary>
		/// Size of the held-back tail, from 1 to blockSize. An exact multiple holds back a whole
		/// block rather than nothing.
		/// </summary>
		private int remainder;

		private int blockSize;

		private bool finished;

		/// <summary>
		/// -1 until the first fill; afterwards it is the start of the held-back tail.
		/// </summary>
		private int tailOffset = -1;

		public DecryptingStream2(ByteStream source, IStreamCodec codec)
		{
			this.source = source;
			this.codec = codec;
			blockSize = CryptographyHelper.GetTransformBlockSize(codec);
			buffer = new byte[CryptographyHelper.GetTransformBlockSize(codec) * 10000];
		}

		/// <summary>
		/// Runs the final decode on the held-back bytes and replaces buffer with the result. The
		/// finished flag makes the next fill report end of data. Any codec failure becomes error
		/// 2803.
		/// </summary>
		public void DecryptAll()
		{
			try
			{
				buffer = codec.Process(buffer, tailOffset, remainder);
				length = buffer.Length;
				finished = true;
			}
			catch (System.Exception)
			{
				throw new CodedException(2803, "Could not decode message.");
			}
		}

		/// <summary>
		/// With a block size of 16, a first read of 100 bytes gives remainder 4 and tailOffset 96,
		/// so 96 bytes are transformed and 4 are held. A read of 96 bytes gives remainder 16 and
		/// tailOffset 80. The next fill moves the held tail to the front and reads new data after
		/// it.
		/// </summary>
		private void FillBuffer()
		{
			length = position = 0;
			if (finished)
			{
				length = -1;
				return;
			}
			if (tailOffset > -1)
			{
				ArrayUtil.Copy(buffer, tailOffset, buffer, 0, remainder);
				length = source.Read(buffer, remainder, buffer.Length - remainder);
				// A negative read at end of source counts as zero, so length becomes just the held
				// tail.
				if (length < 0)
				{
					length = 0;
				}
				length += remainder;
				remainder = length % blockSize;
				if (remainder == 0)
				{
					remainder = blockSize;
				}
				tailOffset = ((length == 0) ? 0 : (length - remainder));
			}
			else
			{
				length = source.Read(buffer, 0, buffer.Length);
				remainder = length % blockSize;
				if (remainder == 0)
				{
					remainder = blockSize;
				}
				tailOffset = length - remainder;
			}
			// When nothing precedes the tail, or no data came in, only the final block remains and
			// it goes to DecryptAll.
			if (length > 0 && tailOffset > 0)
			{
				byte[] decoded = new byte[tailOffset];
				try
				{
					// The codec may return fewer bytes than it was given, so length becomes the
					// decoded count rather than tailOffset.
					length = codec.Transform(buffer, 0, tailOffset, decoded, 0);
				}
				catch (System.Exception ex)
				{
					throw new CodedException(2801, "Unknown crypto error: " + CodedException.GetMessage(ex));
				}
				// decoded is exactly tailOffset bytes long, so the copy never touches the held
				// tail.
				ArrayUtil.Copy(decoded, 0, buffer, 0, decoded.Length);
				if (length == 0)
				{
					// If no output was produced yet, it refills at once so callers do not see a
					// false end of data.
					FillBuffer();
					return;
				}
			}
			else
			{
				DecryptAll();
			}
		}

		public override int ReadByte()
		{
			if (position >= length)
			{
				FillBuffer();
				if (length <= 0)
				{
					return -1;
				}
			}
			return buffer[position++];
		}

		/// <summary>
		/// Copies across as many refills as needed. When nothing is copied it returns -1 rather
		/// than 0.
		/// </summary>
		public override int Read(byte[] target, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				if (position >= length)
				{
					FillBuffer();
				}
				if (length <= 0)
				{
					break;
				}
				int chunk = System.Math.Min(count - total, length - position);
				ArrayUtil.Copy(buffer, position, target, offset + total, chunk);
				total += chunk;
				position += chunk;
			}
			if (total != 0)
			{
				return total;
			}
			return -1;
		}

		/// <summary>
		/// Rounds buffered plus source-available bytes up to the next block multiple, adding a
		/// whole block when the total is already a multiple. With a block size of 16, 20 becomes 32
		/// and 32 becomes 48.
		/// </summary>
		public override int Available()
		{
			int available = length - position + source.Available();
			int excess = available % CryptographyHelper.GetTransformBlockSize(codec);
			if (excess > 0)
			{
				available = available - excess + CryptographyHelper.GetTransformBlockSize(codec);
			}
			else
			{
				available += CryptographyHelper.GetTransformBlockSize(codec);
			}
			if (available <= 0)
			{
				return 0;
			}
			return available;
		}

		public override long Seek(long offset)
		{
			return source.Seek(offset);
		}

		public override void Flush()
		{
			source.Flush();
		}
	}

	/// <summary>
	/// Buffers plaintext up to blockSize times 10000 bytes. Full buffers go through Transform, and
	/// the last data goes through the codec's final Process call when Finish runs.
	/// </summary>
	internal sealed class EncryptingStream : ByteStream
	{
		private ByteStream target;

		private IStreamCodec codec;

		private byte[] buffer;

		/// <summary>
		/// Number of plaintext bytes currently buffered.
		/// </summary>
		private int count;

		public EncryptingStream(ByteStream target, IStreamCodec codec)
		{
			this.target = target;
			this.codec = codec;
			buffer = new byte[CryptographyHelper.GetTransformBlockSize(codec) * 10000];
		}

		/// <summary>
		/// Must be called to emit the final, padded block before the target is finished.
		/// </summary>
		public override void Finish()
		{
			FlushBuffer(true);
			target.Finish();
		}

		/// <summary>
		/// A full buffer is flushed only when another byte arrives. A buffer that ends exactly full
		/// therefore waits for Finish and is processed as final data.
		/// </summary>
		public override void WriteByte(int value)
		{
			if (count >= buffer.Length)
			{
				FlushBuffer(false);
			}
			buffer[count++] = (byte)value;
		}

		public override void WriteBytes(byte[] data)
		{
			Write(data, 0, data.Length);
		}

		/// <summary>
		/// Uses the same lazy flushing as WriteByte, copying as much as fits on each pass.
		/// </summary>
		public override void Write(byte[] data, int offset, int length)
		{
			int total = 0;
			while (total < length)
			{
				if (count >= buffer.Length)
				{
					FlushBuffer(false);
				}
				int chunk = System.Math.Min(length - total, buffer.Length - count);
				ArrayUtil.Copy(data, offset + total, buffer, count, chunk);
				total += chunk;
				count += chunk;
			}
		}

		/// <summary>
		/// Does nothing when the buffer is empty. Only a full, non-final buffer uses Transform;
		/// every other case uses Process. Failures become error 2801, and count is reset only after
		/// a successful write.
		/// </summary>
		public void FlushBuffer(bool final)
		{
			if (count == 0)
			{
				return;
			}
			try
			{
				if (count == buffer.Length && !final)
				{
					byte[] encoded = new byte[CryptographyHelper.GetTransformOutputSize(codec) * 10000];
					int written = codec.Transform(buffer, 0, count, encoded, 0);
					target.Write(encoded, 0, written);
				}
				else
				{
					target.WriteBytes(codec.Process(buffer, 0, count));
				}
			}
			catch (System.Exception ex)
			{
				throw new CodedException(2801, "Error Encrypting data: " + CodedException.GetMessage(ex));
			}
			count = 0;
		}

		/// <summary>
		/// Flushing finishes the encryption, writing the final block, before it flushes the target.
		/// </summary>
		public override void Flush()
		{
			Finish();
			target.Flush();
		}
	}

	internal abstract class CredentialBuilder
	{
		public abstract string BuildCredentials(string userName, string password, string authorizationId);

		public int GetSecurityLevel()
		{
			return securityLevel;
		}

		public void SetSecurityLevel(int level)
		{
			securityLevel = level;
		}

		/// <summary>
		/// -1 means BuildCredentials returns its string unencoded; any other value is used as the
		/// encoding format.
		/// </summary>
		protected internal int securityLevel = -1;

		protected CredentialBuilder()
		{
		}
	}

	internal sealed class BasicCredentialBuilder : CredentialBuilder
	{
		/// <summary>
		/// Joins the values with NUL separators, so authorizationId "", userName "u" and password
		/// "p" give "\0u\0p". A set security level passes the result through StringUtil2.Encode
		/// with that level.
		/// </summary>
		public override string BuildCredentials(string userName, string password, string authorizationId)
		{
			string credentials = authorizationId + "\0" + userName + "\0" + password;
			if (securityLevel != -1)
			{
				credentials = StringUtil2.Encode(securityLevel, credentials);
			}
			return credentials;
		}
	}

	internal sealed class BearerCredentialBuilder : CredentialBuilder
	{
		internal static byte[] sharedBuffer;
		public override string BuildCredentials(string userName, string password, string token)
		{
			if (!token.StartsWith("Bearer "))
			{
				token = "Bearer " + token;
			}
			string credentials = "user=" + userName + "\u0001auth=" + token + "\u0001\u0001";
			if (securityLevel != -1)
			{
				credentials = StringUtil2.ToLatin1String(StringUtil2.EncodeBase64(StringUtil2.GetLatin1Bytes(credentials), false));
			}
			return credentials;
		}
	}

	/// <summary>
	/// Tracks a two-step exchange: step 1 reads the server challenge and step 2 reads rspauth.
	/// BuildCredentials computes the response from the values gathered in step 1 using digest-style
	/// A1/A2 hashing.
	/// </summary>
	internal sealed class DigestCredentialBuilder : CredentialBuilder
	{
		private static byte[] colon = new byte[]
		{
			58
		};

		/// <summary>
		/// A single codec is shared by all instances. Encode and Decode lock it because they set
		/// format and data, then read the result, in separate calls on the same object.
		/// </summary>
		private static Base64Codec codec = null;

		public const int ChallengeStep = 1;

		public const int ResponseStep = 2;

		static DigestCredentialBuilder()
		{
			codec = new Base64Codec(null, new object());
			codec.SetUppercaseHex(false);
		}

		/// <summary>
		/// Converts text to bytes in charset, decodes them with the given format, and converts the
		/// result back to a string.
		/// </summary>
		private static string DecodeString(int format, string text, string charset)
		{
			byte[] data = StringUtil2.GetBytes(text, charset);
			return DecodeToString(format, data, charset);
		}

		private static string DecodeToString(int format, byte[] data, string charset)
		{
			data = Decode(format, data);
			return StringUtil2.GetString(data, charset);
		}

		private static byte[] Decode(int format, byte[] data)
		{
			lock (codec)
			{
				codec.SetFormat(format);
				codec.SetEncoded(data);
				codec.DecodeEncoded();
				return codec.GetPlain();
			}
		}

		private static string EncodeToString(int format, byte[] data, string charset)
		{
			data = Encode(format, data);
			return StringUtil2.GetString(data, charset);
		}

		private static byte[] Encode(int format, byte[] data)
		{
			lock (codec)
			{
				codec.SetFormat(format);
				codec.SetPlain(data);
				codec.EncodePlain();
				return codec.GetEncoded();
			}
		}

		private static byte[] EncodeHex(byte[] data)
		{
			return Encode(8, data);
		}

		/// <summary>
		/// Identical to Encode: the effect depends only on the format number passed.
		/// </summary>
		private static byte[] Digest(int format, byte[] data)
		{
			return Encode(format, data);
		}

		public string GetAlgorithm()
		{
			return algorithm;
		}

		public string GetEntityHash()
		{
			return entityHash;
		}

		public string GetClientNonce()
		{
			return this.clientNonce;
		}

		public string GetDigestUri()
		{
			return digestUri;
		}

		public string GetMethod()
		{
			return method;
		}

		/// <summary>
		/// Returns rspAuth. This hides the base int method with the same name, so calls made
		/// through a CredentialBuilder reference still get the security level.
		/// </summary>
		public string GetSecurityLevel()
		{
			return this.rspAuth;
		}

		public void SetAlgorithm(string value)
		{
			algorithm = value;
		}

		public void SetEntityHash(string value)
		{
			entityHash = value;
		}

		/// <summary>
		/// Restarts the nonce count at 1 for the new client nonce.
		/// </summary>
		public void SetClientNonce(string value)
		{
			this.clientNonce = value;
			nonceCount = 1;
		}

		public void SetDigestUri(string value)
		{
			digestUri = value;
		}

		public void SetMethod(string value)
		{
			method = value;
		}

		public void SetRspAuth(string value)
		{
			this.rspAuth = value;
		}

		/// <summary>
		/// An empty challenge is ignored and does not advance the step. When a security level is
		/// set, the challenge is decoded first using the current charset, which is "utf-8" before
		/// step 1 reads the charset.
		/// </summary>
		public void ParseChallenge(string challenge)
		{
			if (challenge.Length == 0)
			{
				return;
			}
			if (securityLevel != -1)
			{
				challenge = DecodeString(securityLevel, challenge, charset);
			}
			ObjectList parameters = ContentTypeParam.ParseList(challenge, ',');
			if (this.step == 1)
			{
				charset = ContentTypeParam.FindValue(parameters, "charset");
				qop = ContentTypeParam.FindValue(parameters, "qop");
				algorithm = ContentTypeParam.FindValue(parameters, "algorithm");
				if (algorithm.Length == 0)
				{
					algorithm = "MD5";
				}
				realm = ContentTypeParam.FindValue(parameters, "realm");
				nonce = ContentTypeParam.FindValue(parameters, "nonce");
				this.opaque = ContentTypeParam.FindValue(parameters, "opaque");
				// Keeps the first offered "auth" or "auth-int" option, so "auth-conf,auth" yields
				// "auth"; with neither present, qop becomes empty.
				if (qop.Length > 0)
				{
					string[] options = StringUtil2.Split(qop, ",", true);
					qop = "";
					for (int index = 0; index < options.Length; index++)
					{
						if (options[index].Equals("auth") || options[index].Equals("auth-int"))
						{
							qop = options[index];
							break;
						}
					}
				}
				// A client nonce starting with "*" is kept as supplied. Otherwise one is derived
				// from the challenge values and a long from ArrayUtil.y(), digested with format 6
				// and encoded with format 1.
				if (qop.Length > 0 && !this.clientNonce.StartsWith("*"))
				{
					ByteBuffer4 buffer = new ByteBuffer4();
					buffer.SetEncoding(charset);
					buffer.AppendString(qop);
					buffer.AppendString(algorithm);
					buffer.AppendString(realm);
					buffer.AppendString(nonce);
					buffer.AppendString(this.opaque);
					buffer.AppendLong(ArrayUtil.y());
					this.SetClientNonce(EncodeToString(1, Digest(6, buffer.ToArray()), charset));
				}
			}
			else if (this.step == 2)
			{
				this.rspAuth = ContentTypeParam.FindValue(parameters, "rspauth");
			}
			// Advances on every non-empty challenge, so a third challenge updates nothing.
			this.step++;
		}

		public override string BuildCredentials(string userName, string password, string authorizationId)
		{
			string cnonce = this.clientNonce;
			if (cnonce.StartsWith("*"))
			{
				cnonce = StringUtil2.Substring(cnonce, 1);
			}
			// Post-increment, so each call uses the next nonce count.
			byte[] nonceCountText = Encode(8, StringUtil2.ToBigEndian(nonceCount++, 4));
			// Format 6 is used for any algorithm beginning with MD5, case-insensitively, which
			// includes md5-sess. Any other algorithm passes -1.
			int hashType = -1;
			if (algorithm.ToUpper().StartsWith("MD5"))
			{
				hashType = 6;
			}
			ByteBuffer4 buffer = new ByteBuffer4();
			buffer.SetEncoding(charset);
			buffer.AppendString(userName);
			buffer.Append(colon);
			buffer.AppendString(realm);
			buffer.Append(colon);
			buffer.AppendString(password);
			// For md5-sess, A1 becomes the raw digest of "user:realm:password", followed by
			// ":nonce:cnonce" and, when given, ":authorizationId".
			if (StringUtil2.EqualsIgnoreCase(algorithm, "md5-sess"))
			{
				buffer.AssignAll(Digest(hashType, buffer.ToArray()));
				buffer.Append(colon);
				buffer.AppendString(nonce);
				buffer.Append(colon);
				buffer.AppendString(cnonce);
				if (authorizationId != null && authorizationId.Length > 0)
				{
					buffer.Append(colon);
					buffer.AppendString(authorizationId);
				}
			}
			// A1 is copied out here because buffer is reused for A2 next.
			byte[] a1 = buffer.ToArray();
			buffer.AssignString(method);
			buffer.Append(colon);
			buffer.AppendString(digestUri);
			// The entity hash is appended only for these qop values; by default it is 32 zeros.
			if (StringUtil2.EqualsIgnoreCase(qop, "auth-int") || StringUtil2.EqualsIgnoreCase(qop, "auth-conf"))
			{
				buffer.Append(colon);
				buffer.AppendString(entityHash);
			}
			byte[] a2 = buffer.ToArray();
			// The response is hex(H(hex(H(A1)):nonce:nc:cnonce:qop:hex(H(A2)))). The qop field and
			// its colon appear even when qop is empty.
			buffer.AssignAll(EncodeHex(Digest(hashType, a1)));
			buffer.Append(colon);
			buffer.AppendString(nonce);
			buffer.Append(colon);
			buffer.Append(nonceCountText);
			buffer.Append(colon);
			buffer.AppendString(cnonce);
			buffer.Append(colon);
			buffer.AppendString(qop);
			buffer.Append(colon);
			buffer.Append(EncodeHex(Digest(hashType, a2)));
			byte[] response = EncodeHex(Digest(hashType, buffer.ToArray()));
			// qop and digest-uri are written only when non-empty, while charset is always written.
			buffer.AssignString("username=\"" + userName + "\"");
			buffer.AppendString(",realm=\"" + realm + "\"");
			buffer.AppendString(",nonce=\"" + nonce + "\"");
			buffer.AppendString(",cnonce=\"" + cnonce + "\"");
			buffer.AppendString(",nc=").Append(nonceCountText);
			if (qop.Length > 0)
			{
				buffer.AppendString(",qop=" + qop);
			}
			if (digestUri.Length > 0)
			{
				buffer.AppendString(",digest-uri=\"" + digestUri + "\"");
			}
			buffer.AppendString(",response=").Append(response);
			buffer.AppendString(",charset=" + charset);
			// The finished string is encoded as a whole with the security level as format.
			if (securityLevel != -1)
			{
				buffer.AssignAll(Encode(securityLevel, buffer.ToArray()));
			}
			return buffer.ToRawString();
		}

		/// <summary>
		/// Compared with the literals 1 and 2 in ParseChallenge.
		/// </summary>
		private int step = 1;

		private string method = "AUTHENTICATE";

		private string digestUri = "";

		private string realm = "";

		private string nonce = "";

		private string opaque = "";

		private string algorithm = "MD5";

		private string qop = "";

		private string clientNonce = "";

		private string charset = "utf-8";

		private int nonceCount = 1;

		private string entityHash = "00000000000000000000000000000000";

		private string rspAuth = "";
	}
}
