namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// The server hello, as the client reads it (015's TlsConnection.HandleServerHello under
		/// HandshakeSession's names: the server random is PreMasterSecret, the offered versions
		/// context.CreatedAt, the offered suites context.ModifiedAt, the key shares
		/// context.ExpiresAt, the cookie HandshakeHash, the session offered again checksum, a
		/// resumed session flagged). A retry request comes as its own message (ProcessExchange);
		/// extensions other than TLS 1.3's are skipped, as nothing here keeps them.
		/// </summary>
		private void ParseRecord(ByteBuffer3 buffer, int length)
		{
			TlsSessionState state = this.context.LastSegment;
			short version = this.ValidateVersion(buffer.ReadInt16());
			state.PreMasterSecret = buffer.ReadByteArray(32);
			length -= 34;
			state.ProtocolVersion = version;
			if (version == 771)
			{
				int[] supported = new int[] { version };
				if (this.TryReadHeader(buffer, supported))
				{
					version = (short)supported[0];
					state.ProtocolVersion = version;
				}
			}
			this.isCompressed = TlsSessionState.IsTls13Version(version);
			byte[] sessionId = buffer.ReadByteArray(buffer.ReadByte());
			int suite = buffer.ReadInt16() & 65535;
			byte compression = buffer.ReadByte();
			length -= sessionId.Length + 4;
			state.SessionId = sessionId;
			if (this.isCompressed && (!this.context.CreatedAt.Contains((int)version)))
			{
				this.ThrowProtocolError(70, CipherTables.LookupName(70, true));
			}
			if (this.isCompressed && !this.context.ModifiedAt.Contains(suite))
			{
				this.ThrowProtocolError(47, CipherTables.LookupName(47, true));
			}
			state.ReadCipher.SetSuite(suite);
			state.ReadCipher.SetCompression(compression);
			state.WriteCipher.SetSuite(suite);
			state.WriteCipher.SetCompression(compression);
			if (this.isCompressed)
			{
				if (length > 0)
				{
					this.ReadServerShare(state, buffer, buffer.ReadInt16());
					this.ProcessHandshake();
				}
				this.context.Width = 30;
				return;
			}
			state.UpdateSecurityLevel();
			if (length > 0)
			{
				buffer.ReadByteArray(buffer.ReadInt16());
			}
			this.context.Width = 1;
			this.flagged = false;
			if (this.checksum != null && sessionId.Length != 0 && this.checksum.EqualsEncoded(sessionId))
			{
				this.context.Width = 8;
				this.ProcessHandshakeState(state);
				if (this.context.FirstSegment == null)
				{
					this.context.FirstSegment = state;
				}
				else
				{
					this.context.FirstSegment.CopyFrom(state);
				}
				this.flagged = true;
			}
		}

		/// <summary>
		/// The TLS 1.3 server hello's extensions: the cookie, and the server's key share, which
		/// must answer one of the shares offered (its group), whose exchange then takes the
		/// server's public value.
		/// </summary>
		private void ReadServerShare(TlsSessionState state, ByteBuffer3 buffer, int remaining)
		{
			byte[] serverShare = null;
			while (remaining > 0)
			{
				int type = buffer.ReadInt16();
				int size = buffer.ReadInt16();
				if (type == 41)
				{
					this.ThrowProtocolError(47, CipherTables.LookupName(47, true));
				}
				else if (type == 44)
				{
					state.HandshakeHash = buffer.ReadByteArray(buffer.ReadInt16());
				}
				else if (type == 51)
				{
					if (state.KeyExchange != null)
					{
						this.ThrowProtocolError(47, CipherTables.LookupName(47, true));
					}
					int group = buffer.ReadInt16();
					serverShare = buffer.ReadByteArray(buffer.ReadInt16());
					foreach (BlockHashBase share in this.context.ExpiresAt)
					{
						if (share.GetRoundIndex() == group)
						{
							state.KeyExchange = share;
							break;
						}
					}
					if (state.KeyExchange == null)
					{
						this.ThrowProtocolError(47, CipherTables.LookupName(47, true));
					}
				}
				else
				{
					buffer.ReadByteArray(size);
				}
				remaining -= 4 + size;
			}
			state.KeyExchange.FeedBytes(serverShare);
		}
	}
}
