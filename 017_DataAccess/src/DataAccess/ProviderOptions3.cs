/*
 * Holds provider settings as plain fields: many strings, an enabled flag, a JavaVector of tags, a
 * byte array and a revision number. Each field is set, and most are also read, through Get/Set
 * methods. The methods do no validation and create no link between fields. The constructor gives
 * every field a starting value, so an instance is usable before any setter is called.
 */
namespace DataAccess
{
	using JavaVector = MelmeTro.core.j2cs.JavaVector;

	internal sealed class ProviderOptions3
	{
		/// <summary>
		/// Each string field starts from a ResponseParser.DecodeStringAlternate call in the
		/// constructor. Its setter stores whatever reference it is given, null included.
		/// </summary>
		private string title;

		private string source;

		private string label;

		private string owner;

		private string code;

		private string keyword;

		private string name;

		private string path;

		private bool enabled;

		/// <summary>
		/// Starts as a new JavaVector. GetTags hands out this same object, so changes made through
		/// it change the stored tags.
		/// </summary>
		private JavaVector tags;

		/// <summary>
		/// Starts as DeferredResult.EmptyBytes rather than null.
		/// </summary>
		private byte[] blob;

		private string author;

		private string description;

		private string notes;

		private string summary;

		private string comment;

		private int revision;

		static ProviderOptions3()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal ProviderOptions3()
		{
			blob = DeferredResult.EmptyBytes;
			revision = 0;
			title = ResponseParser.DecodeStringAlternate(8, 333513050, '\u009F');
			author = ResponseParser.DecodeStringAlternate(8, 333513050, '\u00D2');
			description = ResponseParser.DecodeStringAlternate(6, 333513044, '\'');
			source = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00B1');
			notes = ResponseParser.DecodeStringAlternate(0, 333513042, '1');
			label = ResponseParser.DecodeStringAlternate(0, 333513042, ' ');
			owner = ResponseParser.DecodeStringAlternate(4, 333513046, '\u00E6');
			code = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0099');
			summary = ResponseParser.DecodeStringAlternate(8, 333513050, '}');
			// keyword and comment are initialized by identical calls with the same arguments.
			keyword = ResponseParser.DecodeStringAlternate(2, 333513040, '\u000B');
			comment = ResponseParser.DecodeStringAlternate(2, 333513040, '\u000B');
			name = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0001');
			path = ResponseParser.DecodeStringAlternate(6, 333513044, '\u00B1');
			enabled = false;
			tags = new JavaVector();
		}

		/// <summary>
		/// Returns the stored array reference, so writing into the result changes this object's
		/// blob.
		/// </summary>
		public byte[] GetBlob()
		{
			return blob;
		}

		/// <summary>
		/// Stores the result of ByteConverter.CopyBytes(value) rather than value directly.
		/// </summary>
		public void SetBlob(byte[] value)
		{
			blob = ByteConverter.CopyBytes(value);
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public string GetAuthor()
		{
			return author;
		}

		public void SetAuthor(string value)
		{
			author = value;
		}

		public JavaVector GetTags()
		{
			return tags;
		}

		/// <summary>
		/// Replaces the stored reference; a null value is kept as it is.
		/// </summary>
		public void SetTags(JavaVector value)
		{
			tags = value;
		}

		public string GetDescription()
		{
			return description;
		}

		public void SetDescription(string value)
		{
			description = value;
		}

		public string GetSource()
		{
			return source;
		}

		public void SetSource(string value)
		{
			source = value;
		}

		public string GetNotes()
		{
			return notes;
		}

		public void SetNotes(string value)
		{
			notes = value;
		}

		/// <summary>
		/// revision starts at 0 and changes only here; no method in this class reads it.
		/// </summary>
		public void SetRevision(int value)
		{
			revision = value;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public string GetOwner()
		{
			return owner;
		}

		public void SetOwner(string value)
		{
			owner = value;
		}

		public string GetCode()
		{
			return code;
		}

		public void SetCode(string value)
		{
			code = value;
		}

		public void SetSummary(string value)
		{
			summary = value;
		}

		public string GetKeyword()
		{
			return keyword;
		}

		public void SetKeyword(string value)
		{
			keyword = value;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string value)
		{
			path = value;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		/// <summary>
		/// enabled is false from construction until this is called.
		/// </summary>
		public void SetEnabled(bool value)
		{
			enabled = value;
		}
	}
}
