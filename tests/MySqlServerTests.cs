using System.Text;
using DataAccess;
using MySQL.Core;
using Xunit;

namespace Tests
{
	// The gateway's MySQL server reads a client's frame header, then the command in it.
	public class MySqlServerTests
	{
		[Fact]
		public void ACommandFrameGivesItsNumberArgumentRawBytesOrTextInTheSessionCharset()
		{
			// COM_STMT_EXECUTE of statement 0x01020304: flags, iteration count and parameters follow.
			byte[] execute = { 0x17, 0x04, 0x03, 0x02, 0x01, 0x00, 0x01, 0x00, 0x00, 0x00 };
			Packet header = Packet.Read( new byte[] { (byte)execute.Length, 0, 0, 5 }, 1 << 24 );
			Assert.Equal( 5, header.SequenceId );
			Assert.Equal( execute.Length + 4, header.Length );
			MySqlCommandPacket command = MySqlCommandPacket.Create( execute, MySqlCharset.E_LATIN_1 );
			Assert.Equal( "COM_STMT_EXECUTE", MySqlCommandPacket.GetCommandName( command.GetCommand() ) );
			Assert.Equal( 0x01020304L, command.GetNArg1() );
			Assert.Equal( new byte[] { 0, 1, 0, 0, 0 }, command.GetRaw() );
			// Its parameters: a DATETIME sent without fraction (length 7) leaves the reader at the next one.
			Remote.Common.BytesReader values = new Remote.Common.BytesReader( new byte[] { 7, 0xE8, 0x07, 5, 17, 10, 30, 15, 42, 0, 0, 0 } );
			MySqlDateTime when = (MySqlDateTime)MySqlValueConverter.ReadFieldValue( 12, values, Encoding.ASCII );
			Assert.Equal( 2024, when.GetYear() );
			Assert.Equal( 15, when.GetSecond() );
			Assert.Equal( 42, MySqlValueConverter.ReadFieldValue( 3, values, Encoding.ASCII ) );

			MySqlCharset sjis = MySqlCharset.FindCharset( 13 );
			Assert.Equal( "sjis", sjis.GetCharsetName() );
			Assert.Same( sjis, MySqlCharset.FromCharsetName( "SJIS" ) );
			byte[] text = sjis.GetCharset().GetBytes( "SELECT '会員'" );
			byte[] query = new byte[text.Length + 1];
			query[0] = 3;
			text.CopyTo( query, 1 );
			Assert.Equal( "SELECT '会員'", MySqlCommandPacket.Create( query, sjis.GetCharset() ).GetStrArg1() );

			Assert.Throws<MySqlProtocolException>( () => MySqlCommandPacket.Create( new byte[] { 0x19, 1, 2 }, MySqlCharset.E_LATIN_1 ) );
		}
	}
}
