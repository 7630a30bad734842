using System;

namespace App.Messaging
{
	/// <summary>
	/// A header field of a message or an HTTP exchange: its name (matched ignoring case) and its
	/// value, which continuation lines add to (separated by a space).
	/// </summary>
	internal sealed class CertificateEntry2
	{
		private string name;
		private string value;

		public CertificateEntry2() : this("", "")
		{
		}

		public CertificateEntry2(string name, string value)
		{
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name ?? "";
		}

		public string GetValue()
		{
			return value;
		}

		public void SetValue(string value)
		{
			this.value = value ?? "";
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

		/// <summary>
		/// Adds a continuation line: a plain one after a space, a decoded one (from encoded words)
		/// directly.
		/// </summary>
		public void AppendContinuation(string text, bool plain)
		{
			if (plain)
			{
				AppendValue(text);
			}
			else
			{
				value += text;
			}
		}

		public bool NameEquals(string other)
		{
			return string.Equals(name, other, StringComparison.OrdinalIgnoreCase);
		}
	}
}
