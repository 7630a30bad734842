using System;

namespace App.Messaging
{
	/// <summary>
	/// A header: its name (matched ignoring case) and a value that folded lines add to.
	/// </summary>
	internal sealed class HeaderEntry2
	{
		private string name;
		private string value;

		public HeaderEntry2() : this("", "")
		{
		}

		public HeaderEntry2(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		public string GetName()
		{
			return name;
		}

		public string GetValue()
		{
			return value;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

		/// <summary>
		/// Adds a continuation line; a space separates it from a value already there.
		/// </summary>
		public void AppendValue(string text)
		{
			if (value.Length > 0)
			{
				value += " ";
			}
			value += text;
		}

		public bool HasName(string other)
		{
			return string.Equals(name, other, StringComparison.OrdinalIgnoreCase);
		}
	}
}
