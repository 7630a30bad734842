/*
 * Static helpers that format exceptions and the current time as text, throw or rethrow errors as
 * MIRORELException, pass text through a named encoding, and hand out a list clone or a ListView's
 * columns only when a key and salt match; the static constructor runs a registration call before
 * any member is first used.
 */
namespace DataAccess
{
	internal sealed class StringHelpers
	{
		public static string ExceptionText(global::System.Exception exception) => (string)prirolor.FileMakerDataAccess.GetExceptionMessage<global::System.Exception>(exception, 'ĉ', 256);

		public static string CurrentTimestamp() => global::MelmeTro.core.MIRORELDateTime.Now().ToString(DaemonDataSourceFactory.ResolveName('Y', 3, 1485120654, typeof(global::DataAccess.ListingCollector)));

		public static void ThrowError(string message) => throw new global::MelmeTro.MIRORELException((string)null, message);

		/// <summary>
		/// An existing MIRORELException is rethrown as is; any other exception is replaced by a new
		/// one carrying only message.
		/// </summary>
		public static void RethrowAsMirorelException(global::System.Exception exception, string message)
		{
			if (exception is global::MelmeTro.MIRORELException)
				throw (global::MelmeTro.MIRORELException)exception;
			else
				throw new global::MelmeTro.MIRORELException((string)null, message);
		}

		/// <summary>
		/// Encodes text with the encoding named by encodingName, then sends the bytes to
		/// DecodeBytes under the same name.
		/// </summary>
		public static string EncodeText(string text, string encodingName)
		{
			var encoding = (global::System.Text.Encoding)StreamAdapter.GetEncodingByName<string>(encodingName, 361, 378);
			var bytes = global::nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<global::System.Text.Encoding, string>(encoding, text, 896, 'υ');
			return DecodeBytes(bytes as byte[], encodingName);
		}

		public static string DecodeBytes(byte[] bytes, string encodingName)
		{
			var encoding = StreamAdapter.GetEncodingByName<string>(encodingName, 679, 692) as global::System.Text.Encoding;
			return global::nsoftware.IPWorksSSH.DefaultESFTPEvents.DecodeBytes<global::System.Text.Encoding>(encoding, bytes, 50, 36) as string;
		}

		public StringHelpers()
		{
		}

		static StringHelpers()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Clones only when key XOR salt is 13, e.g. key 13, salt 0; otherwise returns null.
		/// </summary>
		internal static object CloneList<T0>(T0 list, int key, short salt) where T0 : global::System.Collections.ArrayList
			=> ((key ^ salt) - 13 == 0) ? list.Clone() : null;

		internal static global::System.Windows.Forms.ListView.ColumnHeaderCollection GetColumnHeaders<T0>(T0 listView, int key, int salt) where T0 : global::System.Windows.Forms.ListView
			=> ((salt ^ key) - 86 == 0) ? listView.Columns : null;

		/// <summary>
		/// Auto layout lets the runtime order Name and Payload in memory.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct RecordState
		{
			internal string Name;
			internal ReportNode Payload;
		}
	}
}
