using System;

namespace App.Messaging
{
	/// <summary>
	/// A header field of a message or an HTTP exchange: its name (matched ignoring case) and its
	/// value, which continuation lines add to (separated by a space). The mail and HTTP classes
	/// use short names: H/t the name, y/A the value, g a name match, N a continuation.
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

		public string H()
		{
			return name;
		}

		public void SetName(string name)
		{
			this.name = name ?? "";
		}

		public void t(string name)
		{
			SetName(name);
		}

		public string GetValue()
		{
			return value;
		}

		public string y()
		{
			return value;
		}

		public void SetValue(string value)
		{
			this.value = value ?? "";
		}

		public void A(string value)
		{
			SetValue(value);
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

		public void N(string text)
		{
			AppendValue(text);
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

		public bool g(string other)
		{
			return NameEquals(other);
		}
	}
}
