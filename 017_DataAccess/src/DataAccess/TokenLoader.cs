using System.Collections.Specialized;

namespace DataAccess
{
	internal sealed class TokenLoader : MessagePart
	{
		public TokenLoader(ByteBuffer3 a, string b) : this(a, 3, b)
		{
		}

		public TokenLoader(ByteBuffer3 a, int b, string c) : base(b, a.ReadPrefixedBytes(), (byte[])null, ResponseParser.DecodeStringAlternate(7, 333513045, '-'), c)
		{
		}

		public static void WriteOptions(CipherTransform2 a, ByteBuffer3 b)
		{
			if (a != null && b != null)
			{
				string name = (a.Position == 3) ? TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.CriteriaExecutor.StringKey), 2, 1094133426) : StringResolver.DecodeString(14L, null, 994089341, 0);
				b.WriteString(name);
				b.WriteBlob(a.Checksum);
			}
		}

		internal sealed class ConnectionContext
		{
			internal MelmeTro.core.EvdeFenConnection Connection;

			internal EvdeFen.Sql.IDataAccess DataAccess;

			internal ConnectionContext()
			{
			}
		}

		internal sealed class ValueHolder
		{
			internal NameValueCollection Values;

			internal ValueHolder()
			{
			}
		}
	}
}
