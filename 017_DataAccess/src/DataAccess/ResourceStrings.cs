using System;

namespace DataAccess
{
	[Serializable]
	internal sealed class ResourceStrings
	{
		public static string ConstantText01;
		public static string ConstantText02;
		public static string ConstantText03;
		public static string ConstantText04;
		public static string ConstantText05;
		public static string ConstantText06;
		public static string ConstantText07;
		public static string ConstantText08;
		public static string ConstantText09;
		public static string ConstantText10;

		public static string ConstantText11;
		public static string ConstantText12;
		public static string ConstantText13;
		public static string ConstantText14;
		public static string ConstantText15;
		public static string ConstantText16;
		public static string ConstantText17;
		public static string ConstantText18;

		/// <summary>
		/// The resolver must be registered before any decode call below, so it comes first.
		/// </summary>
		static ResourceStrings()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Each field is set once here, before first use of the class, and stays null only if
			// its decode returns null.
			ConstantText01 = ResponseParser.DecodeStringFromTable(2, 851953139, '(');
			ConstantText02 = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ServiceForm.ServiceFormPart), 3, 1094167507);
			ConstantText03 = ReturnValueCommand.DecodeTableEntry(1079493958, 28, 8, 8L);
			ConstantText04 = ReturnValueCommand.DecodeTableEntry(1079494015, 24, 4, 11L);
			ConstantText05 = ReturnValueCommand.DecodeTableEntry(1079493986, 31, 1, 3L);
			ConstantText06 = ReturnValueCommand.DecodeTableEntry(1079493997, 2, 2, 4L);
			ConstantText07 = ReturnValueCommand.DecodeTableEntry(1079494018, 4, 1, 13L);
			ConstantText08 = ReturnValueCommand.DecodeTableEntry(1079494079, 19, 7, 14L);
			ConstantText09 = ReturnValueCommand.DecodeTableEntry(1079494057, 4, 4, 11L);
			ConstantText10 = ReturnValueCommand.DecodeTableEntry(1079494103, 16, 1, 7L);
			// Same first argument as the line above but other parameters, so the two results need
			// not match.
			ConstantText11 = ReturnValueCommand.DecodeTableEntry(1079494103, 22, 8, 7L);
			ConstantText12 = ReturnValueCommand.DecodeTableEntry(1079494091, 29, 0, 4L);
			ConstantText13 = ReturnValueCommand.DecodeTableEntry(1079494137, 24, 7, 3L);
			ConstantText14 = ReturnValueCommand.DecodeTableEntry(1079494117, 13, 8, 1L);
			ConstantText15 = ReturnValueCommand.DecodeTableEntry(1079494174, 21, 2, 15L);
			ConstantText16 = ReturnValueCommand.DecodeTableEntry(1079494157, 3, 0, 14L);
			ConstantText17 = ReturnValueCommand.DecodeTableEntry(1079494192, 7, 5, 11L);
			ConstantText18 = ReturnValueCommand.DecodeTableEntry(1079494177, 12, 5, 14L);
		}

		public ResourceStrings()
		{
		}
	}
}
