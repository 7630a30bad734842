/*
 * Maps option names to bit flags in three byte-wide groups and builds one combined flag value from
 * a comma-separated list of names. Lookup tables filled once in the static constructor translate
 * names to flags and back. FromOptionName and ParseOrDefault pass the names to Build, which ORs in
 * each name's flag through AddItems and AddItem, then for each group adds a default flag when the
 * group is empty or throws when it holds more than one flag. When the input fails the initial
 * check, a preset instance is returned instead.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using EvdeFen.Sql;
using execmodel;
using nsoftware.IPWorks;
using TDS.Core;

namespace DataAccess
{
	internal sealed class OptionFlags
	{
		private static JavaHashtable<string, int> NameToFlag;
		private static JavaHashtable<int, string> FlagToName;
		public static OptionFlags StandardFlags;
		public static OptionFlags ExtendedFlags;
		internal int Value;

		static OptionFlags()
		{
			QueryNormalizer2.RegisterResourceResolver();
			NameToFlag = new JavaHashtable<string, int>();
			FlagToName = new JavaHashtable<int, string>();
			// 65793 is 0x10101, the first flag of each group (65536, 256 and 1).
			StandardFlags = new OptionFlags(65793);
			// 131586 is 0x20202, the second flag of each group (131072, 512 and 2).
			ExtendedFlags = new OptionFlags(131586);
			// Flags 65536 and 131072 form the high group, 256, 512 and 1024 the middle group, and
			// 1, 2 and 4 the low group; Build's per-byte checks rely on this layout.
			NameToFlag.Put(ConnectionOption.DecodeString(4, 1116032599, 6), 65536);
			NameToFlag.Put(ECertMgr.Ⴍ(6, 8, 675258346), 131072);
			NameToFlag.Put(TDS_Token.DecodeCachedString(typeof(BinaryBuffer), 3, 1094175677), 256);
			NameToFlag.Put(ResponseParser.DecodeStringAlternate(5, 333523590, 'È'), 512);
			NameToFlag.Put(MIMEPart.Ⴃ(null, 5, 'Ä', 278964267), 1024);
			NameToFlag.Put(ReturnValueCommand.DecodeTableEntry(1079443725, 17, 4, 6L), 1);
			NameToFlag.Put(TDS_Token.DecodeCachedString(typeof(DeviceListHeader), 7, 1094175656), 2);
			NameToFlag.Put(toitalic.Ⴃ(991559147, '\u000B', 1), 4);

			// Reverse mapping for the same eight flag values.
			FlagToName.Put(65536, ConnectionOption.DecodeString(2, 1116032601, 8));
			FlagToName.Put(131072, ECertMgr.Ⴍ(15, 1, 675258339));
			FlagToName.Put(256, TDS_Token.DecodeCachedString(typeof(ProviderKindD), 0, 1094175678));
			FlagToName.Put(512, ResponseParser.DecodeStringAlternate(2, 333523585, 'e'));
			FlagToName.Put(1024, MIMEPart.Ⴃ(null, 2, ']', 278964268));
			FlagToName.Put(1, ReturnValueCommand.DecodeTableEntry(1079443726, 18, 7, 3L));
			FlagToName.Put(2, TDS_Token.DecodeCachedString(typeof(SqlOffsetFetch), 5, 1094175658));
			FlagToName.Put(4, toitalic.Ⴃ(991559138, '¯', 8));
		}

		private OptionFlags(int a)
		{
			Value = a;
		}

		public static OptionFlags FromOptionName(string a)
		{
			// The three defaults are looked up by name in NameToFlag and are passed in high,
			// middle, low order to match b[0], b[1] and b[2] in Build.
			return a != null && ExistsExecutor.ParseOrLength<string>(a, 'ų', 'Ň') > 0
				? Build(a, new int[3]
						{
							NameToFlag.Get(ECertMgr.Ⴍ(13, 8, 675258346)), NameToFlag.Get(ResponseParser.DecodeStringAlternate(0, 333523587,
								'E')), NameToFlag.Get(TDS_Token.DecodeCachedString(typeof(SpecificationType), 6, 1094175657))
						})
				: ExtendedFlags;
		}

		public static OptionFlags ParseOrDefault(string a)
		{
			bool b = a != null && ExistsExecutor.ParseOrLength<string>(a, '\u008A', '¾') > 0;
			return b
				? Build(a, new int[3]
						{
							NameToFlag.Get(ConnectionOption.DecodeString(12, 1116032601, 8)), NameToFlag.Get(TDS_Token.DecodeCachedString(
								typeof(ProviderKindE), 3, 1094175677)), NameToFlag.Get(ReturnValueCommand.DecodeTableEntry(1079443723, 4, 2,
									2L))
						})
				: StandardFlags;
		}

		/// <summary>
		/// Example: names mapping to 256 and 1 give Value 257; the high byte is 0, so b[0] is
		/// added, while the middle and low bytes each hold one bit and are kept. Names mapping to 1
		/// and 2 make the low byte 3, which has two bits, so it throws.
		/// </summary>
		private static OptionFlags Build(string a, int[] b)
		{
			OptionFlags c = new OptionFlags(0);
			c.AddItems(a);
			int d = c.GetHighByte();
			if (d == 0)
				c.Value |= b[0];
			else if (CountBits(d) > 1)
				throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(6, 1116021669, 4), ResponseParser.DecodeStringFromTable(7, 851960481
					, '½'));
			int e = c.GetMiddleByte();
			if (e == 0)
				c.Value |= b[1];
			else if (CountBits(e) > 1)
				throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(15, 1116021666, 3), toitalic.Ⴃ(991559160,
					'°', 5));
			int f = c.GetLowByte();
			if (f == 0)
				c.Value |= b[2];
			else if (CountBits(f) > 1)
				throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(11, 1116021668, 5), ConnectionOption.DecodeString(0,
					1116032589, 5));
			return c;
		}

		/// <summary>
		/// Each pass clears the lowest set bit with a &amp; (a - 1), so the number of passes is the
		/// number of set bits; for example, 6 becomes 4, then 0, which gives 2.
		/// </summary>
		private static int CountBits(int a)
		{
			int b;
			for (b = 0; a != 0; b++)
				a &= a - 1;
			int c = b;
			return c;
		}

		public void AddItems(string a)
		{
			string[] b = Utilities.SplitString(a, true, ",");
			for (int c = 0; c < b.Length; c++)
				AddItem(b[c]);
		}

		private void AddItem(string a)
		{
			// The name is converted before lookup, so NameToFlag keys must match the converted
			// form. Unknown names throw with the original text, and repeated names change nothing
			// because the flags are ORed.
			string b = (string)InfoConsts.ToUpperText<string>(a, 389, 'Ƽ');
			bool c = ShellChannel.ContainsKeyOf<Hashtable, object>(NameToFlag, b, 652, 670);
			if (!c)
				throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(2, 1116021664, 1), ConnectionOption.DecodeString(3,
					1116032726, 6), a);
			Value |= NameToFlag.Get(b);
		}

		private int GetHighByte()
		{
			// Only bits 16 and 17 are used by the defined flags.
			int a = Value >> 16 & 255;
			return a;
		}

		private int GetMiddleByte()
		{
			int a = Value;
			int b = 8;
			int c = a >> b & 255;
			return c;
		}

		private int GetLowByte()
		{
			int a = Value & 255;
			return a;
		}
	}
}
