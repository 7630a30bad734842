using System.IO;
using DataAccess;
using System.Text;
using EvdeFen.Sql;
using TDS.Core;
using Xunit;

namespace Tests
{
	// The gateway's TDS server reads a client's login and RPC requests as MS-TDS lays them out.
	public class TdsServerTests
	{
		[Fact]
		public void ALoginGivesItsVersionPacketSizeUserDecodedPasswordAndDatabase()
		{
			string[] texts = { "host", "sa", "pw", "app", "srv", "", "lib", "", "shop" };
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(0); w.Write(0x74000004); w.Write(8192); w.Write(new byte[24]);
			int offset = 36 + 4 * texts.Length;
			foreach (string text in texts)
			{
				w.Write((short)offset); w.Write((short)text.Length);
				offset += 2 * text.Length;
			}
			foreach (string text in texts)
			{
				byte[] bytes = Encoding.Unicode.GetBytes(text);
				if (text == "pw")
				{
					// Each byte's halves swapped, then XOR 0xA5.
					for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)(((bytes[i] << 4) | (bytes[i] >> 4)) ^ 0xA5);
				}
				w.Write(bytes);
			}
			byte[] login = body.ToArray();
			new BinaryWriter(new MemoryStream(login)).Write(login.Length);

			TDS_LOGIN7 parsed = TDSProtocol.ParseLOGIN7(new TDSReader(login));
			Assert.Equal(TDSProtocol.TDS_VERSION_SQLSVR_2012, parsed.tdsVersion);
			Assert.Equal(8192, parsed.packetSize);
			Assert.Equal("sa", parsed.userName);
			Assert.Equal("pw", parsed.password);
			Assert.Equal("shop", parsed.database);
		}

		[Fact]
		public void AnRpcGivesItsSystemProcedureAndTypedParametersAndADoneEndsTheReply()
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			// ALL_HEADERS with a transaction descriptor, sp_executesql by id, no option flags.
			w.Write(22); w.Write(18); w.Write((short)2); w.Write(7L); w.Write(1);
			w.Write((ushort)0xFFFF); w.Write((short)10); w.Write((short)0);
			w.Write((byte)0); w.Write((byte)0); w.Write(TDSProtocol.TYPE_NVARCHARTYPE); w.Write((short)8000);
			w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
			byte[] sql = Encoding.Unicode.GetBytes("SELECT @id");
			w.Write((short)sql.Length); w.Write(sql);
			w.Write((byte)3); w.Write(Encoding.Unicode.GetBytes("@id")); w.Write((byte)0);
			w.Write(TDSProtocol.TYPE_INTNTYPE); w.Write((byte)4); w.Write((byte)4); w.Write(-5);

			TDS_RPCBatch rpc = TDSProtocol.ParseRPC(new TDSReader(body.ToArray()), TDSProtocol.TDS_VERSION_SQLSVR_2012);
			Assert.Null(rpc.ProcName);
			Assert.Equal("sp_executesql", TDS_RPCBatch.GetProcName(rpc.ProcID));
			Assert.Equal(7L, rpc.Headers.TransactionDescriptor);
			Assert.Equal(2, rpc.Parameters.Length);
			Assert.Equal("SELECT @id", rpc.Parameters[0].Value);
			Assert.Equal("@id", rpc.Parameters[1].ParamName);
			Assert.Equal(-5, rpc.Parameters[1].Value);

			// DONE: status, current command, and from TDS 7.2 on an 8-byte row count.
			TDSWriter writer = new TDSWriter();
			TDSProtocol.WriteDONE(writer, TDSProtocol.TDS_VERSION_SQLSVR_2012, 0x10, 0xC1, 3L);
			Assert.Equal(new byte[] { 0xFD, 0x10, 0, 0xC1, 0, 3, 0, 0, 0, 0, 0, 0, 0 }, writer.GetBytes());
		}

		[Fact]
		public void AnRpcReadsANullDatetimeoffsetAVariantDateAndAChunkedVarbinary()
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			// An empty ALL_HEADERS, sp_executesql by id, no option flags.
			w.Write(4); w.Write((ushort)0xFFFF); w.Write((short)10); w.Write((short)0);
			// @t datetimeoffset(7) = NULL (length 0).
			w.Write((byte)2); w.Write(Encoding.Unicode.GetBytes("@t")); w.Write((byte)0);
			w.Write(TDSProtocol.TYPE_DATETIMEOFFSETNTYPE); w.Write((byte)7); w.Write((byte)0);
			// @d sql_variant holding a date (type 0x28, no property bytes, 3-byte day count).
			int days = (int)(new System.DateTime(2024, 1, 2).Ticks / System.TimeSpan.TicksPerDay);
			w.Write((byte)2); w.Write(Encoding.Unicode.GetBytes("@d")); w.Write((byte)0);
			w.Write(TDSProtocol.TYPE_SSVARIANTTYPE); w.Write(8016);
			w.Write(5); w.Write((byte)0x28); w.Write((byte)0); w.Write((byte)days); w.Write((byte)(days >> 8)); w.Write((byte)(days >> 16));

			TDS_RPCBatch rpc = TDSProtocol.ParseRPC(new TDSReader(body.ToArray()), TDSProtocol.TDS_VERSION_SQLSVR_2012);
			Assert.Null(rpc.Parameters[0].Value);
			Assert.Equal(new System.DateTime(2024, 1, 2), rpc.Parameters[1].Value);

			// varbinary(max): the total length, chunks of 2 and 1 bytes, then the zero-length end.
			MemoryStream plp = new MemoryStream();
			BinaryWriter p = new BinaryWriter(plp);
			p.Write(3L); p.Write(2); p.Write(new byte[] { 1, 2 }); p.Write(1); p.Write((byte)3); p.Write(0); p.Write((byte)9);
			TDSReader reader = new TDSReader(plp.ToArray());
			Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadBIGVARBINTYPE(TDSProtocol.TDS_VERSION_SQLSVR_2012, 0xFFFF));
			Assert.Equal(9, reader.Read1Byte());
		}

		[Fact]
		public void TheServersDialectDoublesAClosingBracketInAnIdentifier()
		{
			string quoted = "[" + new MelmeTro.core.TDSSDialect().EncodeIdentifier("a]b", null, null) + "]";
			Assert.Equal("[a]]b]", quoted);
			Assert.Equal("a]b", new SqlTokenizer(quoted).NextToken().Value);
		}

		[Fact]
		public void TheGatewaysSetAndDeclareStatementsKeepTheOptionTheVariableAndItsType()
		{
			TDSSetStatement option = new TDSSetStatement(new SqlTokenizer("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED"), null);
			SqlCriteria operation = (SqlCriteria)option.GetOperations().Get(0);
			Assert.StartsWith("isolationlevel", operation.GetResolvedLeftName());
			Assert.Equal("READ UNCOMMITTED", option.SettingValue);

			TDSSetStatement assignment = new TDSSetStatement(new SqlTokenizer("SET @total = 42"), null);
			Assert.Equal("@total", assignment.VariableName);
			Assert.Equal(0, assignment.GetOperations().Size());

			TDSDeclareStatement declare = new TDSDeclareStatement(new SqlTokenizer("DECLARE @name nvarchar(50)"), null);
			Assert.Equal("@name", declare.VariableName);
			Assert.Equal("nvarchar(50)", declare.VariableDataType);
		}

		[Fact]
		public void ABatchsStatementGoesToTheCommandOfItsKind()
		{
			// The SQL batch handler parses in the server's dialect and asks the router for each statement's command.
			StatementRouter router = new StatementRouter("c1", null, null);
			System.Func<string, DaemonCommand> route = sql => router.CreateCommand(null, SqlParser.Parse(sql, DaemonService.Dialect));
			Assert.IsType<ParseFailureExecutor>(route("SELEC a FROM"));
			Assert.IsType<DeclareStatementExecutor>(route("DECLARE @a int"));
			Assert.IsType<ExecOperator>(route("EXEC ChangeStatus @Id = 1"));
			// A select with no table runs on the database's data source (QueryExecutor).
			Assert.IsType<QueryExecutor>(route("SELECT 1"));
			// An OUTPUT clause gets its statement's own executor; other writes go to the non-query operator.
			Assert.IsType<UpdateOperator>(route("UPDATE T SET a = 1 OUTPUT inserted.a WHERE b = 2"));
			Assert.IsType<InsertExecutor>(route("INSERT INTO T (a) OUTPUT inserted.a VALUES (1)"));
			Assert.IsType<NonQueryOperator>(route("DELETE FROM T"));
			// SET and USE, and a select naming a table, stop at hidden strings (ResponseParser, ECertMgr, StringTable).
		}

		[Fact]
		public void AResultColumnsTypeFollowsTheClientsTdsVersion()
		{
			TDS_TYPE_INFO date2008 = TDSTypes.TypeCode2TDSType(ColumnInfo.DATA_TYPE_DATE, TDSProtocol.TDS_VERSION_SQLSVR_2008, 0, 0, 0, true);
			TDS_TYPE_INFO date2005 = TDSTypes.TypeCode2TDSType(ColumnInfo.DATA_TYPE_DATE, TDSProtocol.TDS_VERSION_SQLSVR_2005, 0, 0, 0, true);
			Assert.Equal(TDSProtocol.TYPE_DATENTYPE, date2008._Type);
			Assert.Equal(TDSProtocol.TYPE_DATETIMNTYPE, date2005._Type);

			TDS_TYPE_INFO number = TDSTypes.TypeCode2TDSType(ColumnInfo.DATA_TYPE_DECIMAL, TDSProtocol.TDS_VERSION_SQLSVR_2012, 0, 0, 2, false);
			Assert.Equal(18, number.Precision);
			Assert.Equal(2, number.Scale);
			Assert.Equal(9L, number.Length);

			TDS_TYPE_INFO longText = TDSTypes.TypeCode2TDSType(ColumnInfo.DATA_TYPE_VARCHAR, TDSProtocol.TDS_VERSION_SQLSVR_2005, 100000, 0, 0, true);
			Assert.Equal(TDSProtocol.TYPE_NVARCHARTYPE, longText._Type);
			Assert.Equal(0xFFFFL, longText.Length);
		}
	}
}
