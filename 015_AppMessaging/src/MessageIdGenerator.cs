/*
 * Builds message identifiers from a clock reading and hash codes passed through two
 * StringUtil2.Encode steps, and attaches a domain taken from an address.
 */
using System;

namespace App.Messaging
{
	internal sealed class MessageIdGenerator
	{
		public static string Generate(AuthenticatorSettings settings)
		{
			return MessageIdGenerator.Generate(settings, 6);
		}

		public static string Generate(AuthenticatorSettings settings, int length)
		{
			long seed = ArrayUtil.CurrentTimeMillis() + settings.GetHashCode() + new object().GetHashCode();
			byte[] data = StringUtil2.GetLatin1Bytes(settings.GetHashCode().ToString() + seed);
			return StringUtil2.ToLatin1String(StringUtil2.Encode(8, StringUtil2.Encode(length, data)));
		}

		/// <summary>
		/// Keeps the part between '&lt;' and '&gt;' when present. Then, if id has no '@', the
		/// address from its '@' onward is appended, or '@' plus the whole address, unless id
		/// already contains it. Example: id abc with address X &lt;u@h&gt; becomes abc@h.
		/// </summary>
		public static string AppendDomain(string id, string address)
		{
			if (address.IndexOf("<") >= 0)
			{
				int start = address.IndexOf("<") + 1;
				if (start > 0)
				{
					int end = address.IndexOf(">", start);
					if (end > start)
					{
						address = StringUtil2.Substring(address, start, end);
					}
					else
					{
						address = StringUtil2.Substring(address, start);
					}
				}
			}
			if (id.IndexOf("@") < 0)
			{
				int at = address.IndexOf("@");
				address = ((at < 0) ? ("@" + address) : StringUtil2.Substring(address, at));
				if (id.IndexOf(address) < 0)
				{
					id += address;
				}
			}
			return id;
		}
	}
}
