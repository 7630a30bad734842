/*
 * Runs the server side of a MySQL-style login for one client connection and returns, from each
 * call, the bytes to send back. SendLoginPacket must come first: it builds the greeting and keeps
 * the random seed that every later password check uses. HandleHandshake parses the client's reply
 * into the shared HandshakeData. It may instead start TLS and return null, or ask for an auth
 * switch, and otherwise passes the result to Authenticate. ReadPacket authenticates a bare
 * follow-up packet using the user name already stored in that HandshakeData. The state field
 * records how far the exchange has progressed and is read through GetState.
 */
namespace DataAccess
{
	using System;
	using System.IO;

	using Remote.Common;
	using MelmeTro.core;


    internal sealed class ClientSession2
    {
        /// <summary>
        /// Holds its default value until SendLoginPacket sets Handshake; it becomes AuthSwitch when
        /// an auth switch is requested and Command only after a successful login.
        /// </summary>
        ConnectionPhase state;
        /// <summary>
        /// Seed part 1 followed by part 2, in the same order the greeting sends them; AuthUser2016
        /// and the auth-switch packet both read it, so it is null if SendLoginPacket has not run.
        /// </summary>
        byte[] seed;
        /// <summary>
        /// Filled by HandleHandshake and never reset, so ReadPacket and the getters see the values
        /// from the most recent handshake parse.
        /// </summary>
        HandshakeData connReq;
        IDaemonMetrics metrics;

		readonly string hostName;
        readonly int id;
		readonly SessionSelector corral;
		bool sslStarted;
		/// <summary>
		/// Every logging path dereferences context.Logger without a null check, so SetLogger has to
		/// be called before any handshake or packet method.
		/// </summary>
		MySqlRemotingDSFactory.SessionContext context;

		static ClientSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ClientSession2(string h, int id, string dataSourceName, SessionSelector c, AbstractDaemon daemon)
        {
			this.context = new MySqlRemotingDSFactory.SessionContext();
			this.connReq = new HandshakeData();
			this.sslStarted = false;
            hostName = h;
            this.id = id;
			this.context.Name = dataSourceName;
			this.corral = c;
			this.context.Daemon = daemon;
		}

		public void SetLogger(IDaemonLogger logger)
		{
			this.context.Logger = logger;
		}

		/// <summary>
		/// Optional; when it is left null, Authenticate skips reporting failed logins.
		/// </summary>
		public void SetMetrics(IDaemonMetrics metrics)
		{
			this.metrics = metrics;
		}

        /// <summary>
        /// Builds the greeting payload field by field: a marker byte, the OrdersTokenKey string,
        /// the little-endian connection id, seed part 1 plus a zero, the low capability word, a
        /// charset byte, status, the high capability word, an auth-data length, ten zero bytes,
        /// seed part 2 plus a zero and the mechanism name, then adds the packet header carrying
        /// seq.
        /// </summary>
        private static byte[] MakeSrvAuthResponse(byte seq, int connectionId, byte[] seedPart1, byte[] seedPart2, bool withTransactions,
            bool withSsl)
        {
            BytesWriter bos = new BytesWriter();
            bos.Write1Byte(10); // 10 means init packet
			PacketSerializer.WriteStringWithCharset(bos, ConnectionSettings7.OrdersTokenKey, MySQL.Core.MySqlCharset.E_LATIN_1);
            bos.Write4Bytes_LE(connectionId);
            bos.WriteBytes(seedPart1);
            bos.Write1Byte(0);

            // The flags are split across two separate 16-bit fields. For example, withSsl adds
            // 2048 to give 567808, which is written as a low word of 43520 and a high word of 8;
            // HandleHandshake later tests the same 2048 bit in the client's flags.
            int capFlags = 565760;
            if (withTransactions)
                capFlags |= 8192;

            if (withSsl)
                capFlags |= 2048;

            bos.Write2Bytes_LE(capFlags & 0xffff);

            bos.Write1Byte(33);

            // status flags (2 bytes)
            bos.Write2Bytes_LE(2);

            // caps hi word
            bos.Write2Bytes_LE((capFlags >> 16) & 0xffff);

            // auth data length, reserved bytes
            bos.Write1Byte(21);
            bos.WriteBytes(new byte[10]);

            bos.WriteBytes(seedPart2);
            bos.Write1Byte(0);

            // write the auth-mechanism-name
            PacketSerializer.WriteStringWithCharset(bos, PacketSerializer.LegacyOptionKey, MySQL.Core.MySqlCharset.E_LATIN_1);

            return PacketSerializer.WrapPacketWithHeader(bos, seq);
        }

        /// <summary>
        /// Creates a fresh seed for every call and overwrites the stored one, so any earlier
        /// greeting's seed no longer validates; seq is cast to a byte, so values above 255 wrap.
        /// </summary>
        public byte[] SendLoginPacket(int seq, int connectionId, bool withTransactions, bool withSsl)
        {
            byte[] seedPart1 = PacketSerializer.CreateAuthSeedPart1();
            byte[] seedPart2 = PacketSerializer.CreateAuthSeedPart2();

            TruncatingStream stream = new TruncatingStream();
            stream.Write(seedPart1);
            stream.Write(seedPart2);
            this.seed = stream.ToByteArray();

            byte[] packet = MakeSrvAuthResponse((byte)seq, connectionId, seedPart1, seedPart2, withTransactions, withSsl);
            this.state = ConnectionPhase.Handshake;
            return packet;
        }

        /// <summary>
        /// Loads the user database for this data source into the shared corral.DataModel and checks
        /// the password against the stored seed. On success it returns either a handshake error or
        /// an OK-style packet and moves to Command. On failure it logs, blocks the host, reports to
        /// metrics and returns an access-denied error. Every reply uses the next sequence number
        /// after seq.
        /// </summary>
        private byte[] Authenticate(byte seq, string authData, byte[] password)
        {
            if (corral.EventSink != null)
                corral.EventSink.FireUserAuthenticateRequest(context.Name, connReq.userName);

            // This assignment replaces the DataModel on the shared SessionSelector; AuthUser2016
            // reads it immediately afterwards, and a null result makes every login fail.
            corral.DataModel = context.Daemon.GetUserSession(context.Name).GetDbInfo();

            if (AuthUser2016(connReq.userName, authData, password, this.seed))
            {
                context.Logger.Log(2, context.Name, MySQL.Core.MySqlExceptions.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079431791, 28, 5, 3L),
                    new object[] { connReq.userName, this.hostName, SubExpressionWrapper.ToText<object>(this.id, 'ż', 319) }));

                // A correct password is still refused with a handshake error when the client did
                // not set capability bit 512; the state then stays unchanged.
                if ((connReq.capabilityFlags & 512) == 0)
                {
                    return PacketSerializer.BuildErrorPacket(Packet.NextSequence(seq),
                        MySQL.Core.MySqlError.ER_HANDSHAKE_ERROR.Create(StringResolver.DecodeString(3L, null, 994095762, 8)),
                        MySQL.Core.MySqlCharset.E_LATIN_1);
                }

                this.state = ConnectionPhase.Command;
                return PacketSerializer.BuildStmtExecutePacket(Packet.NextSequence(seq), 0, 0, 0,
                    ResponseParser.DecodeStringAlternate(1, 333513043, 'Ù'), false, MySQL.Core.MySqlCharset.E_LATIN_1);
            }

            string errMsg = MySQL.Core.MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringAlternate(7, 333552879, '\u0002'),
                new object[] { connReq.userName, this.hostName, MIMEPart.DecodeText(null, 6, 'Ï', 278937904) });
            context.Logger.Log(0, context.Name, errMsg);

            // Runs on every failed check, including an unknown user name, so a single wrong
            // attempt blocks this host name.
            context.Daemon.BlockIpAddress(this.hostName);
            IDaemonMetrics reporter = this.metrics;
            if (reporter != null)
                reporter.LoginFailed(MIMEPart.DecodeText(null, 4, '!', 278969606), connReq.userName);

            MySQL.Core.MySqlError mySqlError = MySQL.Core.MySqlError.ER_ACCESS_DENIED_ERROR.Create(errMsg);
            return PacketSerializer.BuildErrorPacket(Packet.NextSequence(seq), mySqlError, MySQL.Core.MySqlCharset.E_LATIN_1);
        }

        /// <summary>
        /// Expects one framed packet: a 3-byte little-endian length, a sequence byte, then that
        /// many payload bytes. The whole payload is treated as the password response and authData
        /// is null. A short buffer that raises IOException yields a handshake error instead.
        /// </summary>
        public byte[] ReadPacket(byte[] reqData)
        {
            BytesReader buffer = new BytesReader(reqData);
            byte seq = 0;
            byte[] payload = null;

            try
            {
                int packetLength = buffer.Read3Bytes_LE();
                seq = (byte)buffer.Read1Byte();
                payload = buffer.ReadBytes(packetLength);
            }
            catch (IOException)
            {
                context.Logger.Log(0, context.Name, StringResolver.DecodeString(0L, null, 994095862, 1));
                return PacketSerializer.BuildErrorPacket(Packet.NextSequence(seq),
                    MySQL.Core.MySqlError.ER_HANDSHAKE_ERROR.Create(StringResolver.DecodeString(5L, null, 994095871, 8)),
                    MySQL.Core.MySqlCharset.E_LATIN_1);
            }

            return Authenticate(seq, null, payload);
        }

        /// <summary>
        /// Parses the client's handshake response in wire order: flags, max packet size, charset,
        /// 23 filler bytes, user name, length-prefixed password, then optional strings.
        /// </summary>
        public byte[] HandleHandshake(byte[] reqData, ConnectionSettings7 settings, ISrvTlsHandler tlsHandler)
        {
            BytesReader buffer = new BytesReader(reqData);
            byte seq = 0;
            string authData = null;
            byte[] password = null;

            try
            {
                // The declared length is skipped; parsing relies on HasMore instead.
                buffer.Read3Bytes_LE();
                seq = (byte)buffer.Read1Byte();

                connReq.capabilityFlags = buffer.Read4Bytes_LE();
                // A request that ends right after the flags, with the 2048 bit set, asks for TLS;
                // returning null tells the caller that nothing should be sent before the client
                // repeats the handshake over the secured stream.
                if (!buffer.HasMore() && (connReq.capabilityFlags & 2048) != 0)
                {
                    tlsHandler.StartSSL();
                    this.sslStarted = true;
                    return null;
                }

                long maxPacketSize = TableBuilder.ComputeSlot(MelmeTro.Formatters.tostring.ToUInt(0, buffer.Read4Bytes_LE(), 292, 'Ŧ'),
                    PacketSerializer.MaxPacketSize, 995, 'Σ');
                settings.SetValue(ConnectionSettings7.MaxPoolSizeKey, SubExpressionWrapper.ToText<object>(maxPacketSize, 'ϝ', 926));

                // An unknown charset number aborts the login with a handshake error that names the
                // number.
                int charnum = buffer.Read1Byte();
                MySQL.Core.MySqlCharset mycharset = MySQL.Core.MySqlCharset.FindCharset(charnum);
                if (mycharset == null)
                {
                    string errMsg = MySQL.Core.MySqlExceptions.LocalizedMessage(ReturnValueCommand.DecodeTableEntry(1079432458, 12, 7, 13L),
                        new object[] { charnum });
                    context.Logger.Log(0, context.Name, errMsg);
                    return PacketSerializer.BuildErrorPacket(Packet.NextSequence(seq),
                        MySQL.Core.MySqlError.ER_HANDSHAKE_ERROR.Create(errMsg), MySQL.Core.MySqlCharset.E_LATIN_1);
                }

                settings.SetValue(ConnectionSettings7.CharsetKey, mycharset.GetCharsetName());
                settings.SetValue(ConnectionSettings7.EncodingKey, mycharset.GetCharsetName());

                // The second TLS check covers a request that ends after the fixed header, the
                // other length a TLS request can take.
                buffer.ReadBytes(23);
                if (!buffer.HasMore() && (connReq.capabilityFlags & 2048) != 0)
                {
                    tlsHandler.StartSSL();
                    this.sslStarted = true;
                    return null;
                }

                // The user name is decoded in the charset the client just announced.
                connReq.userName = PacketSerializer.ReadRowValue(buffer, mycharset.GetCharset(), mycharset.GetNtsLength());

                // The cast to int truncates a length-encoded value that does not fit.
                int passwordLen = (int)PacketSerializer.ReadLengthEncodedInteger(buffer);
                password = buffer.ReadBytes(passwordLen);

                // Each string not recognised by IsKnownOption overwrites schemaName, so with two
                // unrecognised strings the second wins; the first recognised string becomes
                // scramble and ends the loop.
                while (buffer.HasMore())
                {
                    string value = PacketSerializer.ReadRowValue(buffer, mycharset.GetCharset(), mycharset.GetNtsLength());
                    if (PacketSerializer.IsKnownOption(value))
                    {
                        connReq.scramble = value;
                        break;
                    }

                    connReq.schemaName = value;
                }

                // Requests an auth switch that carries the stored seed; the client's answer
                // arrives as a bare packet, which is the form ReadPacket handles.
                if (PacketSerializer.MatchesDefaultOption(connReq.scramble))
                {
                    this.state = ConnectionPhase.AuthSwitch;
                    connReq.scramble = PacketSerializer.LegacyOptionKey;
                    return PacketSerializer.BuildCommandPacket(Packet.NextSequence(seq), this.seed, PacketSerializer.LegacyOptionKey);
                }

                // authData is read only when the plugin string equals SecondaryOptionKey, compared
                // without regard to case.
                if (password != null && connReq.scramble != null
                    && Utilities.EqualIgnoreCase(PacketSerializer.SecondaryOptionKey, connReq.scramble))
                {
                    authData = PacketSerializer.ReadRowValue(buffer, mycharset.GetCharset(), mycharset.GetNtsLength());
                }
            }
			catch (Exception e1)
			{
				context.Logger.Log(0, context.Name, MySQL.Core.MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(1, 851934968, '\r'),
					new object[] { DaemonLogger.GetStackTrace(e1) }));

				MySQL.Core.MySqlError m = MySQL.Core.MySqlError.ER_HANDSHAKE_ERROR;
				string errMsg = MySQL.Core.MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(6, 851934975, 't'),
					new object[] { ProtocolException.FormatException(e1) });
				return PacketSerializer.BuildErrorPacket(Packet.NextSequence(seq), m.Create(errMsg), MySQL.Core.MySqlCharset.E_LATIN_1);
			}

			return Authenticate(seq, authData, password);
		}

		public ConnectionPhase GetState()
		{
			return this.state;
		}

		public bool IsSslStarted()
		{
			return this.sslStarted;
		}

		public string GetSchemaName()
		{
			return this.connReq.schemaName;
		}

		public string GetUserName()
		{
			return this.connReq.userName;
		}

		/// <summary>
		/// Returns false when there is no user database, the user is unknown or PasswordCodec
		/// throws (after logging); otherwise PasswordCodec's verdict on the client response, the
		/// seed and the stored password decides. All sessions share SessionSelector.CachedBuffer.
		/// </summary>
		private bool AuthUser2016(string user, string authData, byte[] clntResp, byte[] seed)
		{
			bool isValid = false;
			UserInfoBase usrObj = corral.DataModel != null ? corral.DataModel.GetUser(user) : null;

			if (usrObj == null)
				return isValid;

			try
			{
				var requestInfo = new PasswordCodec(clntResp, seed, usrObj.GetPwd(), SessionSelector.CachedBuffer);
				isValid = requestInfo.IsValid();
			}
			catch (Exception e)
			{
				context.Logger.Log(0, context.Name, MySQL.Core.MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringAlternate(6, 333552878, '!'),
					new object[] { user, this.hostName, ProtocolException.FormatException(e) }));
				return false;
			}

			return isValid;
		}

		/// <summary>
		/// Plain holder for the parsed handshake; scramble holds the plugin string chosen in
		/// HandleHandshake, which may be replaced by LegacyOptionKey.
		/// </summary>
		internal sealed class HandshakeData
		{
			public int capabilityFlags;
			public string userName;
			public string scramble;
			public string schemaName;

			static HandshakeData()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}
		}
	}
}
