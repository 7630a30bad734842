using System.ServiceProcess;

namespace DataAccess
{
	/// <summary>
	/// Lookup table that rewrites a name to its alias. Entries are fixed when the type initializes
	/// and are never added to or removed afterwards.
	/// </summary>
	internal sealed class TypeMapEntry
	{
		/// <summary>
		/// Searched front to back, so if two entries share a Name, only the first one's Value is
		/// ever returned.
		/// </summary>
		private static TypeMapEntry[] Entries;

		/// <summary>
		/// These field defaults are replaced by the constructor arguments, so they only hold if an
		/// entry is built some other way.
		/// </summary>
		public string Name = ResponseParser.DecodeStringAlternate(2, 333513040, '\u009B');

		public string Value = ResponseParser.DecodeStringAlternate(0, 333513042, 'u');

		public TypeMapEntry(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		/// <summary>
		/// Registration must run before any entry is built, because every Name and Value below is
		/// produced by a decoding call.
		/// </summary>
		static TypeMapEntry()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Each pair is Name then Value. Order matters only when two Names compare equal.
			Entries = new TypeMapEntry[]
			{
				new TypeMapEntry(MelmeTro.Formatters.toitalic.Ⴃ(991496807, '\u0091', 6), DaemonDataSourceFactory.ResolveName('Q', 4, 1485168822, typeof(PageCache))),
				new TypeMapEntry(MelmeTro.Formatters.toitalic.Ⴃ(991508141, '\u0090', 6), DaemonDataSourceFactory.ResolveName('¶', 7, 1485168821, typeof(BufferedDataStream))),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('k', 4, 1485157027, typeof(TDS.Core.TDS_MsgToken)), DaemonDataSourceFactory.ResolveName('\u0004', 1, 1485168819, typeof(Community.CsharpSqlite.Sqlite3.WhereAndInfo))),
				new TypeMapEntry(ReturnValueCommand.DecodeTableEntry(1079318653, 8, 2, 13L), DaemonDataSourceFactory.ResolveName('Q', 3, 1485168817, typeof(MelmeTro.Formatters.isupper))),
				new TypeMapEntry(ReturnValueCommand.DecodeTableEntry(1079448480, 4, 3, 9L), MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'V', 278921413)),
				new TypeMapEntry(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlIntervalFieldTypes), 8, 1094129464), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675237937)),
				new TypeMapEntry(ReturnValueCommand.DecodeTableEntry(1079458860, 17, 1, 8L), DaemonDataSourceFactory.ResolveName('\u009D', 6, 1485153832, typeof(ShellEventRelay))),
				new TypeMapEntry(TDS.Core.TDS_Token.DecodeCachedString(typeof(PackageEntry), 3, 1094154572), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexAlloc), 5, 1094134448)),
				new TypeMapEntry(MelmeTro.core.ConnectionOption.DecodeString(14, 1116075147, 6), ResponseParser.DecodeStringFromTable(1, 851920229, '®')),
				new TypeMapEntry(MelmeTro.Formatters.toitalic.Ⴃ(991507936, 'þ', 5), TDS.Core.TDS_Token.DecodeCachedString(typeof(SemiJoinNormalizer), 2, 1094134364)),
				new TypeMapEntry(ResponseParser.DecodeStringFromTable(3, 851915037, 'F'), TDS.Core.TDS_Token.DecodeCachedString(typeof(DeviceListHeader), 0, 1094134343)),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('#', 5, 1485157501, typeof(MelmeTro.core.ProviderCheckCache)), DaemonDataSourceFactory.ResolveName('j', 1, 1485168819, typeof(PasswordEncoder))),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('T', 5, 1485173904, typeof(MelmeTro.core.DaemonConnectionInfo)), StringResolver.DecodeString(1L, null, 994093211, 5)),
				new TypeMapEntry(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'N', 278943622), ReturnValueCommand.DecodeTableEntry(1079440484, 4, 7, 6L)),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('\u0081', 3, 1485173704, typeof(ProtocolWriter)), ReturnValueCommand.DecodeTableEntry(1079440146, 7, 4, 0L)),
				new TypeMapEntry(ResponseParser.DecodeStringAlternate(5, 333565848, '\u0091'), ReturnValueCommand.DecodeTableEntry(1079440482, 14, 1, 0L)),
				new TypeMapEntry(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.FuncUnwinder.ႷႥ<>), 3, 1094154901), ReturnValueCommand.DecodeTableEntry(1079440484, 25, 7, 5L)),
				new TypeMapEntry(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 8, 675237971), ReturnValueCommand.DecodeTableEntry(1079440158, 11, 8, 8L)),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('\u0081', 4, 1485172983, typeof(Sha224Algorithm2)), StringResolver.DecodeString(4L, null, 994109875, 1)),
				new TypeMapEntry(ResponseParser.DecodeStringAlternate(7, 333565382, '\u0017'), StringResolver.DecodeString(10L, null, 994109877, 7)),
				new TypeMapEntry(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 3, 675239497), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'Ó', 278949844)),
				new TypeMapEntry(MelmeTro.Formatters.toitalic.Ⴃ(991508131, 'Ù', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0092', 278947169)),
				new TypeMapEntry(ResponseParser.DecodeStringAlternate(4, 333546369, '\u009E'), TDS.Core.TDS_Token.DecodeCachedString(typeof(SelectStatementRewriter), 5, 1094128502)),
				new TypeMapEntry(ReturnValueCommand.DecodeTableEntry(1079458880, 30, 8, 10L), TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnTypeDbFactory), 1, 1094128498)),
				new TypeMapEntry(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675225977), MelmeTro.core.ConnectionOption.DecodeString(10, 1116045373, 6)),
				new TypeMapEntry(ResponseParser.DecodeStringAlternate(8, 333519613, 'õ'), MelmeTro.core.ConnectionOption.DecodeString(14, 1116045373, 6)),
				new TypeMapEntry(MelmeTro.Formatters.toitalic.Ⴃ(991511218, 'ÿ', 8), ResponseParser.DecodeStringFromTable(1, 851926526, 'Q')),
				new TypeMapEntry(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675263073), ResponseParser.DecodeStringFromTable(4, 851926523, '¿')),
				new TypeMapEntry(DaemonDataSourceFactory.ResolveName('\u0012', 5, 1485170891, typeof(IPacketSink)), StringResolver.DecodeString(4L, null, 994136240, 5)),
				new TypeMapEntry(MelmeTro.core.ConnectionOption.DecodeString(15, 1116051213, 8), StringResolver.DecodeString(5L, null, 994136253, 8))
			};
		}

		/// <summary>
		/// Returns the mapped Value, or the input unchanged when there is no match, so a caller
		/// always gets a string back unless it passed null.
		/// </summary>
		internal static string ResolveAlias(string name)
		{
			// Null and inputs that fail the length-style check skip the scan and are returned as
			// given.
			if (name != null && execmodel.ExistsExecutor.ParseOrLength<string>(name, '͜', 'ͨ') > 0)
			{
				// A linear scan is enough for a table this small, and no lookup index is kept.
				for (int index = 0; index < Entries.Length; index++)
				{
					if (SmpSessionTable.KeysEqual<string, string>(name, Entries[index].Name, 'Ņ', 'ī'))
					{
						return Entries[index].Value;
					}
				}
			}
			// Unmapped names pass through unchanged, so callers can't tell a miss from an identity
			// mapping.
			return name;
		}
	}
}
