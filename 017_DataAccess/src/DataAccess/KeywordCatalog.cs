using System;
using System.Collections.Generic;

namespace DataAccess
{
	/// <summary>
	/// The SSH key exchange's algorithm names: the fixed-group and group-exchange methods
	/// (ChannelStream.PrepareExchange, MessageBuilder3) and the lists the client offers. Hidden
	/// strings: the name tables are not part of the first commit and stay unfilled, so a lookup
	/// fails as the string decoders' do.
	/// </summary>
	internal static class KeywordCatalog
	{
		// The five fixed-group exchanges (1024, 2048, 2048, 4096 and 8192 bits) and the SHA-1
		// group exchange.
		private static string[] Names;

		private static string[] GroupExchanges;

		private static string[] CurveExchanges;

		private static string[] KexAlgorithms;

		private static string[] HostKeyAlgorithms;

		private static string[] Ciphers;

		private static string[] Macs;

		private static string[] Compressions;

		public static string FirstKeyword { get { return Names[1]; } }

		public static string SecondKeyword { get { return Names[0]; } }

		public static string AliasText { get { return Names[2]; } }

		public static string LabelText { get { return Names[3]; } }

		public static string TitleText { get { return Names[4]; } }

		public static string FooterText { get { return Names[5]; } }

		// A Diffie-Hellman group exchange (the client asks for the group).
		public static bool IsHeaderMatch(string name)
		{
			return Array.IndexOf(GroupExchanges, name) >= 0;
		}

		// An elliptic-curve exchange.
		public static bool IsReservedWord(string name)
		{
			return Array.IndexOf(CurveExchanges, name) >= 0;
		}

		// The preferred group size a group exchange asks for, within the 1024 and 8192 bits the
		// request gives as its bounds (MessageBuilder3.SendGroupRequest).
		public static int ComputeBufferSize(int bits)
		{
			return Math.Max(1024, Math.Min(8192, bits));
		}

		public static string[] ExtendWithSelectKeywords(string[] list)
		{
			return Extend(list, KexAlgorithms);
		}

		public static string[] ExtendWithOperatorNames(string[] list)
		{
			return Extend(list, HostKeyAlgorithms);
		}

		public static string[] ExtendWithFunctionNames(string[] list)
		{
			return Extend(list, Ciphers);
		}

		public static string[] ExtendWithDataTypeNames(string[] list)
		{
			return Extend(list, Macs);
		}

		public static string[] ExtendWithTypeNames(string[] list)
		{
			return Extend(list, Compressions);
		}

		// The list followed by the table's names it does not hold yet.
		private static string[] Extend(string[] list, string[] names)
		{
			List<string> result = new List<string>(list);
			foreach (string name in names)
			{
				if (!result.Contains(name))
				{
					result.Add(name);
				}
			}
			return result.ToArray();
		}
	}
}
