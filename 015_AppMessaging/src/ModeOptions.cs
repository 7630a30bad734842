/*
 * Parses comma-separated mode names into one int of bit flags that says how null or empty values
 * are handled when reading, updating and inserting. Each group owns one byte: read modes sit in
 * bits 16–23, update modes in bits 8–15 and insert modes in bits 0–7. The two static maps turn
 * names into flags and back. Parse checks each byte separately: an empty group takes a default
 * flag, and a group with more than one flag set throws. ParseNull and ParseEmpty differ only in
 * their defaults and in the preset they return for null or empty input.
 */
using System;
using App.Messaging;

namespace App.Messaging
{
	internal sealed class ModeOptions
	{
		public const string UpdateToNull = "UPDATETONULL";

		public const string UpdateToEmpty = "UPDATETOEMPTY";

		public const string IgnoreInUpdate = "IGNOREINUPDATE";

		public const string InsertAsNull = "INSERTASNULL";

		public const string InsertAsEmpty = "INSERTASEMPTY";

		public const string IgnoreInInsert = "IGNOREININSERT";

		public const string ReadAsNull = "READASNULL";

		public const string ReadAsEmpty = "READASEMPTY";

		/// <summary>
		/// Names are stored upper-cased, which is why AddMode upper-cases its input before the
		/// lookup.
		/// </summary>
		private static KeyValueMap<string, int> modeByName;

		private static KeyValueMap<int, string> nameByMode;

		public static ModeOptions DefaultOptions;

		public static ModeOptions EmptyOptions;

		internal int bits;

		static ModeOptions()
		{
			modeByName = new KeyValueMap<string, int>();
			nameByMode = new KeyValueMap<int, string>();
			// 0x10101 sets ReadAsNull, UpdateToNull and InsertAsNull; 0x20202 sets the three Empty
			// flags.
			DefaultOptions = new ModeOptions(0x10101);
			EmptyOptions = new ModeOptions(0x20202);
			modeByName.Put(ReadAsNull, 65536);
			modeByName.Put(ModeOptions.ReadAsEmpty, 131072);
			modeByName.Put(ModeOptions.UpdateToNull, 256);
			modeByName.Put(UpdateToEmpty, 512);
			modeByName.Put(IgnoreInUpdate, 1024);
			modeByName.Put(ModeOptions.InsertAsNull, 1);
			modeByName.Put(InsertAsEmpty, 2);
			modeByName.Put(ModeOptions.IgnoreInInsert, 4);
			nameByMode.Put(65536, ReadAsNull);
			nameByMode.Put(131072, ModeOptions.ReadAsEmpty);
			nameByMode.Put(256, ModeOptions.UpdateToNull);
			nameByMode.Put(512, UpdateToEmpty);
			nameByMode.Put(1024, IgnoreInUpdate);
			nameByMode.Put(1, ModeOptions.InsertAsNull);
			nameByMode.Put(2, InsertAsEmpty);
			nameByMode.Put(4, ModeOptions.IgnoreInInsert);
		}

		private ModeOptions(int value)
		{
			bits = value;
		}

		public static ModeOptions ParseEmpty(string value)
        {
            if (value == null || value.Length <= 0)
            {
                return EmptyOptions;
            }
            // Defaults are passed unshifted, in read, update, insert order, so Parse can OR them
            // straight into bits.
            return Parse(value, new int[3]
            {
                modeByName.Get(ModeOptions.ReadAsEmpty),
                modeByName.Get(UpdateToEmpty),
                modeByName.Get(InsertAsEmpty) });
        }

        public static ModeOptions ParseNull(string value)
        {
			if (value == null || value.Length <= 0)
			{
				return DefaultOptions;
			}
            return Parse(value, new int[3]
            {
                modeByName.Get(ReadAsNull),
                modeByName.Get(ModeOptions.UpdateToNull),
                modeByName.Get(ModeOptions.InsertAsNull)
        });
        }

        private static ModeOptions Parse(string value, int[] defaults)
        {
            ModeOptions options = new ModeOptions(0);
            options.ParseModes(value);
            // ReadBits is shifted down, so ReadAsNull reads as 1 and ReadAsEmpty as 2. Example:
            // ParseNull("readasempty") sets 0x20000. The read group holds one flag, while the
            // update and insert groups are empty and take 256 and 1, giving 0x20101.
            int num = options.ReadBits();
			if (num == 0)
			{
				options.bits |= defaults[0];
			}
			else if (CountBits(num) > 1)
			{
				// "ReadAsNull,ReadAsEmpty" makes the read group 3, which has two bits set, so this
				// throws.
				throw ErrorFactory2.Create("ConnectionException", "Only one value can be specified. Possible values are ReadAsNull and ReadAsEmpty.");
			}
			int num2 = options.UpdateBits();
			if (num2 == 0)
			{
				options.bits |= defaults[1];
			}
			else if (CountBits(num2) > 1)
			{
				throw ErrorFactory2.Create("ConnectionException", "Only one value can be specified. Possible values are UpdateToNull, UpdateToEmpty, and IgnoreInUpdate.");
			}
			int num3 = options.InsertBits();
            if (num3 == 0)
            {
                options.bits |= defaults[2];
            }
			else if (CountBits(num3) > 1)
			{
				throw ErrorFactory2.Create("ConnectionException", "Only one value can be specified. Possible values are InsertAsNull, InsertAsEmpty, and IgnoreInInsert.");
			}
			return options;
		}

		/// <summary>
		/// Counts set bits by clearing the lowest one on each pass: 6 (110) becomes 4 and then 0,
		/// giving 2.
		/// </summary>
		private static int CountBits(int value)
		{
			int num = 0;
			while (value != 0)
			{
				num++;
				value &= value - 1;
			}
			return num;
		}

		public void ParseModes(string value)
		{
			string[] array = StringUtil.Split(value, true, ',');
			string[] array2 = array;
			foreach (string mode in array2)
			{
				this.AddMode(mode);
			}
		}

		private void AddMode(string mode)
		{
			// Matching is case-insensitive. An unknown name throws with its original spelling, and
			// a repeated name only sets the same bit again.
			string key = mode.ToUpper();
			if (!modeByName.ContainsKey(key))
			{
				throw ErrorFactory2.Create("ConnectionException", "Unknown mode encountered: [{0}]", mode);
			}
			bits |= modeByName.Get(key);
		}

		private int ReadBits()
		{
			return (bits >> 16) & 0xFF;
		}

		private int UpdateBits()
		{
			return (bits >> 8) & 0xFF;
		}

		private int InsertBits()
		{
			return bits & 0xFF;
		}

        public string GetReadName()
		{
			// Masks without shifting, so the key matches the flag values stored in nameByMode; for
			// example 0x20101 gives 0x20000, which maps to READASEMPTY.
			return nameByMode.Get(bits & 0xFF0000);
		}

		public string GetUpdateName()
		{
			return nameByMode.Get(bits & 0xFF00);
		}

		public string GetInsertName()
		{
			return nameByMode.Get(bits & 0xFF);
		}
	}
}
