/*
 * Holds shared line-break, separator and empty-array values as static fields, all filled once by
 * the static constructor. The byte arrays are literals, while the strings come from helper calls;
 * CrLfString, LineBreakBytes and Terminator are computed through the static getters, so those
 * getters must work while the type is still initialising.
 */
using System;
using System.Configuration;
using EvdeFen.Sql;
using nsoftware.IPWorksEncrypt;

namespace DataAccess {
	internal class TextFormatSettings {
		public static byte[] EmptyBytes;
		public static char[] EmptyChars;
		public static string LineFeed;
		public static string Separator;
		public static string NewLine;
		public static string CarriageReturn;
		public static byte[] CarriageReturnBytes;
		public static byte[] LineFeedBytes;
		public static byte[] SpaceBytes;
		public static byte[] TabBytes;
		public static byte[] CrLfBytes;
		public static byte[] DoubleCrLfBytes;
		public static string CrLfString;
		public static byte[] LineBreakBytes;
		public static string Terminator;

		public static string GetCrLf() {
			return (string)DefaultEHashEvents.BuildRandomToken(503, 493);
		}

		public static string GetHeaderSeparator() {
			return string.Concat(StringResolver.DecodeString(13L, null, 994125999, 6), TransformEventArgs.CastValue<Version>(KeyVersionLoader.GetRuntimeVersion('Ϻ', 957), 'ʴ', '˂'));
		}

		public static string GetQuoteString() {
			return (string)DaemonDataSourceFactory.ResolveName('Ñ', 7, 1485112119, typeof(BlockEncoder));
		}

		/// <summary>
		/// Reads the running OS major version on each call; nothing is cached.
		/// </summary>
		public static int GetOsMajorVersion() {
			return Environment.OSVersion.Version.Major;
		}

		static TextFormatSettings() {
			QueryNormalizer2.RegisterResourceResolver();
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CarriageReturn = SubExpressionWrapper.ToText<object>('\r', 'é', 170);
			LineFeed = SubExpressionWrapper.ToText<object>('\n', 'ʄ', 711);
			Separator = SubExpressionWrapper.ToText<object>(':', 'm', 46);
			// Must follow the two assignments above; with either still null the concatenation
			// would treat it as empty.
			NewLine = CarriageReturn + LineFeed;
			CarriageReturnBytes = new byte[] { 13 };
			LineFeedBytes = new byte[] { 10 };
			SpaceBytes = new byte[] { 32 };
			TabBytes = new byte[] { 9 };
			CrLfBytes = new byte[] { 13, 10 };
			DoubleCrLfBytes = new byte[] { 13, 10, 13, 10 };
			CrLfString = GetCrLf();
			// Relies on CrLfString having been assigned on the line before.
			LineBreakBytes = StringDecoder.GetBytes(CrLfString);
			Terminator = GetHeaderSeparator();
			// Any exception from the configuration lookup is swallowed, so it cannot make the type
			// initializer fail and leave the class unusable with a TypeInitializationException.
			try {
				ConfigurationSettings.GetConfig(ResponseParser.DecodeStringAlternate(3, 333513041, '.'));
			} catch (Exception) {
			}
		}
	}
}
