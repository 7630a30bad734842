/*
 * Holds an int level, a text flag, a byte array, a set of strings and an ObjectList3, all exposed
 * through Get/Set pairs with no checks. Every string starts empty and the data starts as
 * PlatformInfo.EmptyBytes, so a getter returns null only after a setter has stored null. The
 * setters keep the reference they are given, except SetData, which stores a copy. The object holds
 * values only and does no work of its own.
 */
namespace App.Messaging
{
	/// <summary>
	/// Holds the descriptive details of an entry.
	/// </summary>
	internal sealed class CertificateInfo
	{
		private int level;
		private bool isText;
		private byte[] data = PlatformInfo.EmptyBytes;
		private string name = "";
		private string comment = "";
		private string owner = "";
		private string group = "";
		private string path = "";
		private string title = "";
		private string version = "";
		private string host = "";
		private string tag = "";
		private string hash = "";
		private string mode = "";
		private string label = "";
		private string note = "";
		/// <summary>
		/// Each instance gets its own list object, so entries added to one instance's list never
		/// appear in another's.
		/// </summary>
		private ObjectList3 extraField = new ObjectList3();

		internal CertificateInfo()
		{
		}

		/// <summary>
		/// Returns the stored array itself. A caller that changes its bytes also changes what this
		/// object holds.
		/// </summary>
		public byte[] GetData()
		{
			return data;
		}

		public void SetData(byte[] value)
		{
			// The stored array comes from StringUtilities.CloneBytes rather than being the given
			// reference.
			data = StringUtilities.CloneBytes(value);
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		public ObjectList3 GetExtraField()
		{
			return extraField;
		}

		/// <summary>
		/// Stores the list reference as given. Later changes made through either the caller's
		/// reference or GetExtraField are shared.
		/// </summary>
		public void SetExtraField(ObjectList3 value)
		{
			extraField = value;
		}

		public string GetOwner()
		{
			return owner;
		}

		public void SetOwner(string value)
		{
			owner = value;
		}

		public string GetGroup()
		{
			return group;
		}

		public void SetGroup(string value)
		{
			group = value;
		}

		public string GetPath()
		{
			return path;
		}

		public void SetPath(string value)
		{
			path = value;
		}

		public int GetLevel()
		{
			return level;
		}

		public void SetLevel(int value)
		{
			level = value;
		}

		public string GetTitle()
		{
			return title;
		}

		public void SetTitle(string value)
		{
			title = value;
		}

		public string GetVersion()
		{
			return version;
		}

		public void SetVersion(string value)
		{
			version = value;
		}

		public string GetHost()
		{
			return host;
		}

		public void SetHost(string value)
		{
			host = value;
		}

		public string GetTag()
		{
			return tag;
		}

		public void SetTag(string value)
		{
			tag = value;
		}

		public string GetHash()
		{
			return hash;
		}

		public void SetHash(string value)
		{
			hash = value;
		}

		public string GetMode()
		{
			return mode;
		}

		public void SetMode(string value)
		{
			mode = value;
		}

		public string GetNote()
		{
			return note;
		}

		public void SetNote(string value)
		{
			note = value;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public bool IsText()
		{
			return isText;
		}

		/// <summary>
		/// Sets the flag that IsText reads. No other member looks at it.
		/// </summary>
		public void SetText(bool value)
		{
			isText = value;
		}
	}
}
