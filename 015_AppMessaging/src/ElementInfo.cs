namespace App.Messaging
{
	/// <summary>
	/// The name parts of an element or attribute: prefix (x), local name (o), namespace URI (G)
	/// and the name as written (dvl, prefix:local).
	/// </summary>
	internal sealed class ElementInfo
	{
		internal string x = "";
		internal string o = "";
		internal string G = "";
		internal string dvl = "";

		public ElementInfo()
		{
		}

		/// <summary>
		/// A name without prefix or namespace.
		/// </summary>
		public ElementInfo(string name)
		{
			o = name ?? "";
			dvl = o;
		}

		public ElementInfo(string prefix, string localName, string uri)
		{
			x = prefix ?? "";
			o = localName ?? "";
			G = uri ?? "";
			dvl = fJ();
		}

		public ElementInfo(string prefix, string localName, string uri, string name)
		{
			x = prefix ?? "";
			o = localName ?? "";
			G = uri ?? "";
			dvl = name ?? "";
		}

		/// <summary>
		/// A copy (of nothing: an empty name).
		/// </summary>
		public ElementInfo(ElementInfo source)
		{
			if (source != null)
			{
				x = source.x;
				o = source.o;
				G = source.G;
				dvl = source.dvl;
			}
		}

		/// <summary>
		/// The prefix; the written name follows.
		/// </summary>
		public void B(string prefix)
		{
			x = prefix ?? "";
			dvl = fJ();
		}

		/// <summary>
		/// The local name; the written name follows.
		/// </summary>
		public void O(string localName)
		{
			o = localName ?? "";
			dvl = fJ();
		}

		/// <summary>
		/// prefix:local, or the local name alone when there is no prefix.
		/// </summary>
		public string fJ()
		{
			return x.Length > 0 ? x + ":" + o : o;
		}

		/// <summary>
		/// Whether the name is this one: as written, or as the local name when it has no prefix.
		/// </summary>
		public bool j(string name)
		{
			if (name.Equals(dvl) || name.Equals(fJ()))
				return true;
			return name.IndexOf(':') < 0 && name.Equals(o);
		}
	}
}
