/*
 * Exposes named settings through a get-or-set dispatcher and runs a connection startup that waits
 * for a handshake. ReadValue tests the query against a chain of encoded names. For each match it
 * either returns the current value as text or stores the parsed value, and it hands unmatched
 * names to the base class. InitializeStream may take the server from the default domain
 * controller, then runs the base pump. Only for protocol version 2 does it reset the resultSet key
 * and IV, enable streaming, open the connection and poll events while Position3 stays 1.
 */
using System.Management;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using DataAccess;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using nsoftware.Sys.Internal.Public;

namespace DataAccess
{
	internal sealed partial class BlockCipherWriter : SocketTransfer
	{
		/// <summary>
		/// The empty OnDataIn push happens only if the base reports the transport enabled after the
		/// set, so disabling never feeds data.
		/// </summary>
		public void SetStreaming(bool value)
		{
			base.SetTransportEnabled(value);
			if (this.IsTransportEnabled())
			{
				this.OnDataIn(DataChannelBase.EmptyBytes, false);
			}
		}

		/// <summary>
		/// A query with no separator is a read and returns the current value. Otherwise the branch
		/// assigns from the query and falls through to the shared return at the end.
		/// </summary>
		protected internal override string ReadValue(QueryParser query)
		{
			if (query.ContainsValue(DaemonDataSourceFactory.ResolveName('ê', 0, 1485154447, typeof(MaxFunction))))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.hasMore, '3', 112);
				}
				this.hasMore = query.ValidateTokens();
			}
			else if (query.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, 'w', 278953530)))
			{
				if (query.HasNoSeparator())
				{
					return this.JoinRowValues(this.resultSet.Names, this.resultSet.Values);
				}
				this.WriteRows(query.GetSourceValue(), this.resultSet.Names, this.resultSet.Values);
			}
			else if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.MariaDBDataAccess), 7, 1094147323)))
			{
				if (query.HasNoSeparator())
				{
					return this.JoinRowValues(this.Cursors, this.Counters);
				}
				this.WriteRows(query.GetSourceValue(), this.Cursors, this.Counters);
			}
			else if (query.ContainsValue(StringResolver.DecodeString(12L, null, 994087351, 3)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.resultSet.Limit, 'ƒ', 465);
				}
				this.resultSet.Limit = query.GetCharCount();
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851909593, 'b')) || query.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851907439, '\u0087')))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(base.GetStatusDetail(), 'ư', 499);
				}
				this.SetTimeout(query.GetCharCount());
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(1, 1116066465, 4)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.ReadResultFlag(), 'à', 163);
				}
				this.Connect(query.ValidateTokens());
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851909490, '¾')))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.IsLoaded(), 'Æ', 133);
				}
				this.SetTransportEnabled(query.ValidateTokens());
			}
			else if (query.ContainsValue(StringResolver.DecodeString(7L, null, 994087328, 4)))
			{
				if (query.HasNoSeparator())
				{
					return this.baseDn;
				}
				this.baseDn = query.GetSourceText();
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333559393, 'ª')))
			{
				if (query.HasNoSeparator())
				{
					return this.Comment2;
				}
				this.Comment2 = query.GetSourceText();
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(0, 1116066515, 7)))
			{
				if (query.HasNoSeparator())
				{
					return this.authMechanism;
				}
				this.authMechanism = query.GetSourceText();
			}
			else if (query.ContainsValue(DaemonDataSourceFactory.ResolveName('´', 7, 1485154548, typeof(SqlInsertWriter))) && query.HasNoSeparator())
			{
				return Kerberos.GetDefaultDC(null);
			}
			else if (query.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675236881)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.resultSet.UseDefaultDC, '\u0006', 69);
				}
				this.resultSet.UseDefaultDC = query.ValidateTokens();
			}
			else
			{
				return base.ReadValue(query);
			}
			// Every setter branch ends here with the same fixed string.
			return ResponseParser.DecodeStringAlternate(6, 333513044, 'Í');
		}

		/// <summary>
		/// True only while position is zero.
		/// </summary>
		public bool PumpWorker()
		{
			return this.position == 0;
		}

		private void InitializeStream()
		{
			// The default domain controller replaces the server only when the key name is empty
			// and UseDefaultDC is set.
			if (CipherAlgorithm.IsKeyEmpty<string>(this.GetKeyName(), 527, 555) && this.resultSet.UseDefaultDC)
			{
				this.SetServerName2(Kerberos.GetDefaultDC(null));
			}
			base.PumpWorker();
			if (this.ProtocolVersion != 2)
			{
				// Any other protocol version finishes after the base pump.
				return;
			}
			this.resultSet.Iv = DefaultIv;
			this.resultSet.Key = DataChannelBase.EmptyBytes;
			// Position3 is set to 1 before opening, and the loop below waits for it to change.
			this.Position3 = 1;
			this.SetStreaming(true);
			try
			{
				this.OpenConnection(10);
			}
			catch (AppException ex)
			{
				// Code 336 is rethrown with a new message; other codes propagate unchanged.
				if (ex.GetCode() == 336)
				{
					throw new AppException(336, ResponseParser.DecodeStringFromTable(5, 851909377, 'Ñ'));
				}
				throw ex;
			}
			// Each pass requires IsStateComplete to be true, otherwise it throws code 336;
			// DoEvents lets pending events run.
			while (this.Position3 == 1)
			{
				if (!this.IsStateComplete())
				{
					throw new AppException(336, ResponseParser.DecodeStringFromTable(5, 851909377, '+'));
				}
				this.DoEvents();
			}
		}

		internal void ResetStream()
		{
			base.GetKeepAlive();
			// SessionState returns to 0 after the base keep-alive call.
			this.SessionState = 0;
		}

		public void SetPosition(int value)
		{
			this.LoadResults(value);
		}
	}
}
