/*
 * Builds all of MIRORELDateTime's static state on first use of the type. A resolver registration
 * runs first. Two strings then come from toitalic.DecodeString, five JavaHashtable instances are
 * created, and a string array is filled from TDS_Token.DecodeCachedString,
 * DaemonDataSourceFactory.ResolveName and toitalic.DecodeString calls. InitializeFormats runs only
 * after every one of these fields has been assigned, so the order of the statements matters.
 * Because everything here is static, one copy of these strings and tables is shared by every
 * caller in the AppDomain.
 */
using DataAccess;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace MelmeTro.core
{
	internal partial class MIRORELDateTime
	{
		/// <summary>
		/// Runs once per AppDomain, before the first use of MIRORELDateTime. If any step here throws,
		/// the runtime wraps the exception in a TypeInitializationException, and every later access
		/// to the type fails the same way for the rest of the AppDomain. So nothing in this body
		/// should be allowed to fail on ordinary input.
		/// </summary>
		static MIRORELDateTime()
		{
			// Static field initializers run before this body, so any value they give a field
			// assigned here is overwritten. The runtime also makes other threads that touch the
			// type wait until this body finishes, so none of them can see a half-built table. This
			// registration call comes before every string lookup below, so whatever it sets up is
			// already in place when the first DecodeString or DecodeCachedString call runs.
			QueryNormalizer2.RegisterResourceResolver();
			// The integer, character and small integer arguments go straight to
			// toitalic.DecodeString, and its return value is stored as-is. Nothing here checks the
			// result for null or empty, so code reading primaryFormat gets exactly what that call
			// produced.
			primaryFormat = toitalic.DecodeString(991548481, 'Ù', 5);
			// This uses the same call pattern as primaryFormat but with different arguments. The
			// two lookups are independent, and neither reads the other's result, so swapping these
			// two lines would not change either value.
			secondaryFormat = toitalic.DecodeString(991548521, 'k', 8);
			// formatAliases, parsedFormats and formattedValues are typed string-to-string tables.
			// Each gets its own instance, so an entry added to one never appears in the others.
			formatAliases = new JavaHashtable<string, string>();
			// parsedFormats is a separate instance from formatAliases. Code that reads one table
			// and writes the other never aliases them.
			parsedFormats = new JavaHashtable<string, string>();
			// formattedValues is the third typed string table. Like the other two, it is created
			// here before InitializeFormats runs, so that method never finds it unassigned.
			formattedValues = new JavaHashtable<string, string>();
			// timeZones uses the non-generic JavaHashtable, unlike the three tables above. Its
			// keys and values are therefore object-typed, and callers must cast whatever they read
			// from it.
			timeZones = new JavaHashtable();
			// The array's elements are evaluated left to right in source order, and each result
			// lands at the index matching its position. Three different lookup helpers are mixed
			// freely here. The same type argument sometimes appears more than once with different
			// numbers, for example GeneralDialectProcessor with 8 and with 2. An entry is
			// therefore identified by its position, not by the type passed to it. The field is
			// assigned only after every element has been computed. If any element call throws,
			// possibleDateFormats keeps whatever value it had before this line.
			possibleDateFormats = new string[]
			{
				TDS_Token.DecodeCachedString(typeof(SqlNode), 6, 1094167943),
				DaemonDataSourceFactory.ResolveName('\f', 4, 1485143660, typeof(ConnectionSettings12)),
				TDS_Token.DecodeCachedString(typeof(ValueBuilder), 5, 1094167977),
				DaemonDataSourceFactory.ResolveName('\u0001', 0, 1485143628, typeof(prirolor.IRealDbDataAccess)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator), 7, 1094167886),
				toitalic.DecodeString(991548486, 'k', 2), TDS_Token.DecodeCachedString(typeof(PairBuilder), 3, 1094167926),
				DaemonDataSourceFactory.ResolveName('õ', 3, 1485143733, typeof(isalphanum)),
				toitalic.DecodeString(991548448, 'e', 4), DaemonDataSourceFactory.ResolveName('Ì', 8, 1485143703, typeof(function)),
				TDS_Token.DecodeCachedString(typeof(TagScanner), 2, 1094167825), DaemonDataSourceFactory.ResolveName('-', 6, 1485143800, typeof(RequestState)),
				TDS_Token.DecodeCachedString(typeof(RemoteFileStream), 1, 1094167868), DaemonDataSourceFactory.ResolveName('\u0003', 5, 1485143782, typeof(execmodel.JoiningRowSet<>)),
				TDS_Token.DecodeCachedString(typeof(IKeyBlob), 4, 1094168285), DaemonDataSourceFactory.ResolveName('Þ', 4, 1485143759, typeof(ConnectionOptions3)),
				TDS_Token.DecodeCachedString(typeof(startswith2), 6, 1094168317), DaemonDataSourceFactory.ResolveName('Ñ', 5, 1485140269, typeof(TDS_LOGINACK)),
				TDS_Token.DecodeCachedString(typeof(RecordReader), 8, 1094168303), DaemonDataSourceFactory.ResolveName('²', 0, 1485140243, typeof(ColumnFormula)),
				TDS_Token.DecodeCachedString(typeof(DsaParametersDecoder), 3, 1094168206), DaemonDataSourceFactory.ResolveName('e', 6, 1485140338, typeof(match)),
				TDS_Token.DecodeCachedString(typeof(QueryParser4), 0, 1094168245), DaemonDataSourceFactory.ResolveName('N', 6, 1485140325, typeof(ChannelHandler)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEDNSEvents), 0, 1094168159), DaemonDataSourceFactory.ResolveName('\u0088', 6, 1485140302, typeof(BufferHolder)),
				TDS_Token.DecodeCachedString(typeof(tostring), 6, 1094168129), DaemonDataSourceFactory.ResolveName('\u0006', 3, 1485140405, typeof(DialogPresenter)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMemShutdown), 7, 1094168172), DaemonDataSourceFactory.ResolveName('o', 4, 1485140379, typeof(Subsystem.Entry)),
				TDS_Token.DecodeCachedString(typeof(ResultSetExporter), 1, 1094168161), DaemonDataSourceFactory.ResolveName('\'', 0, 1485140359, typeof(execmodel.CriteriaExecutor.Evaluator)),
				TDS_Token.DecodeCachedString(typeof(CryptoContext2), 4, 1094168076), DaemonDataSourceFactory.ResolveName('\u0015', 8, 1485140453, typeof(ParallelOpsPageProvider)),
				TDS_Token.DecodeCachedString(typeof(RowToken), 5, 1094168102), DaemonDataSourceFactory.ResolveName('\u008E', 1, 1485140451, typeof(execmodel.BaseValue.IntLongOperand)),
				TDS_Token.DecodeCachedString(typeof(StorageBackend), 6, 1094168538), DaemonDataSourceFactory.ResolveName('\u0018', 1, 1485140433, typeof(TreeNode)),
				TDS_Token.DecodeCachedString(typeof(INodeCollection), 6, 1094168523), DaemonDataSourceFactory.ResolveName('ð', 0, 1485140023, typeof(PseudoRandomGenerator)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxSelectCallback), 6, 1094168561), DaemonDataSourceFactory.ResolveName('Ë', 8, 1485139986, typeof(EvdeFen.Functions.OCTET_LENGTH)),
				TDS_Token.DecodeCachedString(typeof(AWSSignatureDateTime), 0, 1094168477), DaemonDataSourceFactory.ResolveName('\u00A0', 2, 1485139969, typeof(datepart)),
				TDS_Token.DecodeCachedString(typeof(CipherAlgorithm), 1, 1094168452), DaemonDataSourceFactory.ResolveName('\u0005', 5, 1485140064, typeof(space)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEWhoisEvents), 2, 1094168494), DaemonDataSourceFactory.ResolveName('i', 5, 1485140040, typeof(execmodel.BaseValue.NegatedFloat)),
				TDS_Token.DecodeCachedString(typeof(CoreTypeConverter), 0, 1094168405), DaemonDataSourceFactory.ResolveName('Â', 7, 1485140148, typeof(EvdeFen.Sql.CommandBehaviors)),
				TDS_Token.DecodeCachedString(typeof(current_date), 0, 1094168432), DaemonDataSourceFactory.ResolveName('\0', 3, 1485140116, typeof(ConnectionStringParser2)),
				TDS_Token.DecodeCachedString(typeof(CallContext), 5, 1094168344), DaemonDataSourceFactory.ResolveName('7', 1, 1485140216, typeof(IPBlocker)),
				TDS_Token.DecodeCachedString(typeof(Pipeline), 1, 1094168379), DaemonDataSourceFactory.ResolveName('Ü', 1, 1485140188, typeof(UpdateDeleteValidator)),
				TDS_Token.DecodeCachedString(typeof(FileHandle), 5, 1094168354), DaemonDataSourceFactory.ResolveName('P', 4, 1485140163, typeof(WrapperResultSet.ColumnIdentifier)),
				TDS_Token.DecodeCachedString(typeof(RightJoinNormalizer), 8, 1094164678), DaemonDataSourceFactory.ResolveName('×', 1, 1485140782, typeof(EvdeFen.Sql.SqlWildcardColumn)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEHTMLMailerEvents), 6, 1094164721), DaemonDataSourceFactory.ResolveName('¬', 5, 1485140752, typeof(TimeHelper)),
				TDS_Token.DecodeCachedString(typeof(DaemonMetadataProvider), 5, 1094164632), DaemonDataSourceFactory.ResolveName('\u0098', 1, 1485140736, typeof(SpCollection)),
				TDS_Token.DecodeCachedString(typeof(TDS_Token), 6, 1094164612), DaemonDataSourceFactory.ResolveName('\u0094', 2, 1485140852, typeof(InMemoryDataModel)),
				TDS_Token.DecodeCachedString(typeof(Accumulator), 3, 1094164651), DaemonDataSourceFactory.ResolveName('p', 3, 1485140828, typeof(YearRange)),
				TDS_Token.DecodeCachedString(typeof(SegmentedPayload), 3, 1094164561), DaemonDataSourceFactory.ResolveName('L', 6, 1485140805, typeof(ResultSetWrapper)),
				TDS_Token.DecodeCachedString(typeof(PageHandle), 6, 1094164601), DaemonDataSourceFactory.ResolveName('±', 4, 1485140911, typeof(EvdeFen.Functions.JSON_MAX)),
				TDS_Token.DecodeCachedString(typeof(StartupException), 8, 1094164578), DaemonDataSourceFactory.ResolveName('Ô', 4, 1485140885, typeof(execmodel.PushOptimizationContext.NestedRank)),
				TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCreateTableStatement), 6, 1094164504), DaemonDataSourceFactory.ResolveName('Y', 4, 1485140984, typeof(nsoftware.IPWorks.DefaultEAtomEvents)),
				TDS_Token.DecodeCachedString(typeof(TDSDataReader), 4, 1094164489), DaemonDataSourceFactory.ResolveName('¸', 5, 1485140978, typeof(XmlEventHandler)),
				TDS_Token.DecodeCachedString(typeof(GeneralDialectProcessor), 8, 1094164541), DaemonDataSourceFactory.ResolveName('·', 8, 1485140951, typeof(CheckBoxCommand)),
				TDS_Token.DecodeCachedString(typeof(MaskedTextSettings), 3, 1094164956), DaemonDataSourceFactory.ResolveName('·', 6, 1485140940, typeof(HandlerRegistry.ProxyHandler)),
				TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.WEEK), 8, 1094164930), DaemonDataSourceFactory.ResolveName('þ', 2, 1485140543, typeof(EvdeFen.Sql.SqlCrossApply)),
				TDS_Token.DecodeCachedString(typeof(NotSupportException), 0, 1094164935), DaemonDataSourceFactory.ResolveName('a', 4, 1485140498, typeof(log10)),
				TDS_Token.DecodeCachedString(typeof(CoreEngineContext), 5, 1094164890), DaemonDataSourceFactory.ResolveName('E', 3, 1485140590, typeof(Pkcs1Padder)),
				TDS_Token.DecodeCachedString(typeof(GeneralDialectProcessor), 2, 1094164915), DaemonDataSourceFactory.ResolveName('y', 0, 1485140554, typeof(SecureStreamWrapper)),
				TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.CONCAT), 7, 1094164818), DaemonDataSourceFactory.ResolveName('õ', 0, 1485140645, typeof(IDataBlockReader)),
				TDS_Token.DecodeCachedString(typeof(SChannelSession), 5, 1094164846), DaemonDataSourceFactory.ResolveName('\t', 6, 1485140608, typeof(TextCodec)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereLevel._u.__in), 0, 1094164746), DaemonDataSourceFactory.ResolveName('\u0011', 7, 1485140705, typeof(Community.CsharpSqlite.SQLiteClient.SqliteDataReader)),
				TDS_Token.DecodeCachedString(typeof(ByteBuffer7), 4, 1094164783), DaemonDataSourceFactory.ResolveName('1', 4, 1485141305, typeof(StatusHolder)),
				TDS_Token.DecodeCachedString(typeof(BatchOperation), 3, 1094165198), DaemonDataSourceFactory.ResolveName('x', 1, 1485141275, typeof(SqlBrokerServiceManager.ServiceEntry)),
				TDS_Token.DecodeCachedString(typeof(DataStatement), 7, 1094165222), DaemonDataSourceFactory.ResolveName('Í', 6, 1485141363, typeof(Community.CsharpSqlite.Sqlite3.yyStackEntry)),
				TDS_Token.DecodeCachedString(typeof(RecordItem), 2, 1094165125), DaemonDataSourceFactory.ResolveName('\u001D', 1, 1485141335, typeof(nsoftware.IPWorks.EWhois)),
				TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DEGREES), 6, 1094165155), DaemonDataSourceFactory.ResolveName('C', 3, 1485141413, typeof(ChainedCodec)),
				TDS_Token.DecodeCachedString(typeof(IQueryDispatcher), 4, 1094165058), DaemonDataSourceFactory.ResolveName('\u0092', 4, 1485141376, typeof(StoredProcedureStatement)),
				TDS_Token.DecodeCachedString(typeof(char2), 2, 1094165091), DaemonDataSourceFactory.ResolveName('ç', 3, 1485141471, typeof(regex)),
				TDS_Token.DecodeCachedString(typeof(SqlParserModifier.ConditionModifier), 3, 1094165049), DaemonDataSourceFactory.ResolveName('\u0098', 7, 1485141053, typeof(TableMatcher)),
				TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock30720), 6, 1094165467), DaemonDataSourceFactory.ResolveName('E', 4, 1485141010, typeof(ParameterSet)),
				TDS_Token.DecodeCachedString(typeof(SocketRelay), 8, 1094165498), DaemonDataSourceFactory.ResolveName('¡', 8, 1485141112, typeof(SpongeHashAlgorithm)),
				TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.ABS), 3, 1094165396), DaemonDataSourceFactory.ResolveName('\u0015', 6, 1485141076, typeof(ConnectionSettings7)),
				TDS_Token.DecodeCachedString(typeof(rjust), 2, 1094165429), DaemonDataSourceFactory.ResolveName('£', 1, 1485141168, typeof(FeedFormatterAdapter)),
				TDS_Token.DecodeCachedString(typeof(UserPrivilegeQuery), 0, 1094165329), DaemonDataSourceFactory.ResolveName('T', 5, 1485141130, typeof(highlightword)),
				TDS_Token.DecodeCachedString(typeof(execmodel.ExecModelOptions), 5, 1094165361), DaemonDataSourceFactory.ResolveName('V', 7, 1485141228, typeof(LookupTables.FixedBlock124)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.core.ITeaEvents), 6, 1094165263), DaemonDataSourceFactory.ResolveName('ë', 5, 1485141184, typeof(execmodel.SelectStatement.SourceList)),
				TDS_Token.DecodeCachedString(typeof(DaemonDataSource2), 6, 1094165294), DaemonDataSourceFactory.ResolveName('h', 0, 1485141797, typeof(SqlSelectStatement2)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxRowid), 5, 1094165706), DaemonDataSourceFactory.ResolveName('\u0012', 7, 1485141762, typeof(ContainerBase)),
				TDS_Token.DecodeCachedString(typeof(RsaPrivateKeyDecoder), 0, 1094165737), DaemonDataSourceFactory.ResolveName('F', 2, 1485141864, typeof(EvdeFen.Functions.REPLACE)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxPC_Truncate), 8, 1094165661), DaemonDataSourceFactory.ResolveName('>', 1, 1485141835, typeof(ReplicateStatement.CacheContext)),
				TDS_Token.DecodeCachedString(typeof(ByteAccumulator), 0, 1094165686), DaemonDataSourceFactory.ResolveName('Ñ', 1, 1485141929, typeof(EvdeFen.Functions.MONTH)),
				TDS_Token.DecodeCachedString(typeof(CoreTypeConverter.ConverterType), 5, 1094165588), DaemonDataSourceFactory.ResolveName('¤', 5, 1485141910, typeof(TreeNode4)),
				TDS_Token.DecodeCachedString(typeof(DaemonDataSource), 4, 1094165625), DaemonDataSourceFactory.ResolveName('Ä', 7, 1485142001, typeof(ProtocolSession4)),
				TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteConnectionStringBuilder), 5, 1094165152), DaemonDataSourceFactory.ResolveName('\u0007', 7, 1485141409, typeof(CryptoAlgorithmFactory)),
				TDS_Token.DecodeCachedString(typeof(TimedRecord), 6, 1094165056), DaemonDataSourceFactory.ResolveName('\u008B', 5, 1485141978, typeof(Community.CsharpSqlite.Sqlite3.InLoop)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.IEPOPSEvents), 1, 1094164842), DaemonDataSourceFactory.ResolveName('\u001D', 4, 1485140610, typeof(IniEntry)),
				TDS_Token.DecodeCachedString(typeof(ListComparer), 2, 1094164744), DaemonDataSourceFactory.ResolveName('È', 3, 1485141952, typeof(execmodel.IOperator)),
				DaemonDataSourceFactory.ResolveName('q', 3, 1485141413, typeof(ParentDirectoryColumnList)),
				TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.IEPSClientEvents), 1, 1094165063),
				DaemonDataSourceFactory.ResolveName('Ä', 5, 1485141978, typeof(EvdeFen.Functions.DEGREES)),
				DaemonDataSourceFactory.ResolveName('P', 2, 1485141539, typeof(googlemeter)),
				TDS_Token.DecodeCachedString(typeof(EncryptedKeyDecoder), 6, 1094165533), DaemonDataSourceFactory.ResolveName('¤', 3, 1485141512, typeof(DaemonType)),
				TDS_Token.DecodeCachedString(typeof(SemiAntiJoinInNormalizer), 5, 1094165504), DaemonDataSourceFactory.ResolveName('w', 4, 1485141603, typeof(execmodel.BaseValue.FloatOperand)),
				TDS_Token.DecodeCachedString(typeof(TlsHandshakePump.HandshakeState), 7, 1094165542), DaemonDataSourceFactory.ResolveName('\u0019', 3, 1485141578, typeof(TDS_LoginResponse)),
				TDS_Token.DecodeCachedString(typeof(TeaCipher3), 5, 1094165965), DaemonDataSourceFactory.ResolveName('\u0084', 5, 1485141678, typeof(MaskedTextSettings)),
				TDS_Token.DecodeCachedString(typeof(JsonWriter), 1, 1094166000), DaemonDataSourceFactory.ResolveName('\u0082', 4, 1485141654, typeof(ColumnConverter)),
				TDS_Token.DecodeCachedString(typeof(SessionConnectorBase), 0, 1094165915), DaemonDataSourceFactory.ResolveName('!', 0, 1485141759, typeof(TextStreamFormatter)),
				TDS_Token.DecodeCachedString(typeof(execmodel.IGroupValue), 5, 1094165898), DaemonDataSourceFactory.ResolveName('÷', 2, 1485141729, typeof(Community.CsharpSqlite.Sqlite3.PgHdr1)),
				TDS_Token.DecodeCachedString(typeof(PreviousQuarterRange), 4, 1094165936), DaemonDataSourceFactory.ResolveName('r', 4, 1485141697, typeof(BlockCipherTransform2)),
				TDS_Token.DecodeCachedString(typeof(XmlEventWriter), 4, 1094165847), DaemonDataSourceFactory.ResolveName('\u0001', 2, 1485130028, typeof(ProxyFormula)),
				TDS_Token.DecodeCachedString(typeof(MimeExportWriter), 6, 1094165885), DaemonDataSourceFactory.ResolveName('Q', 0, 1485130005, typeof(nsoftware.IPWorks.IEIPPortEvents)),
				TDS_Token.DecodeCachedString(typeof(TableNameResolver.TableMatcher), 2, 1094165871)
			};
			// preferredDateFormats is created after possibleDateFormats is filled. Like timeZones,
			// it is a non-generic JavaHashtable, so its contents are object-typed.
			preferredDateFormats = new JavaHashtable();
			// InitializeFormats is called last, so each field assigned above already holds its new
			// instance or string when it runs. If this call moved earlier, InitializeFormats would
			// see those fields before this body assigned them. Because it runs inside the static
			// constructor, it also runs exactly once per AppDomain, and anything it adds to the
			// shared tables is visible to all later users of the type.
			InitializeFormats();
		}
	}
}
