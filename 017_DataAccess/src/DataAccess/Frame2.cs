using System;
using MelmeTro.Formatters;
using Community.CsharpSqlite.SQLiteClient;

namespace DataAccess
{
	internal sealed class Frame2 : RecordBase
	{
		private int state = 0;
		private bool rsv1 = false;
		private bool rsv2 = false;
		private bool rsv3 = false;
        private int opcode = 0;
		private ItemList sections = new ItemList();
		private int version = 0xD;
		private TimeHelper.CacheEntry frame = new TimeHelper.CacheEntry();

		static Frame2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public Frame2()
		{
			frame.IsValid = false;
			this.rsv1 = false;
			rsv2 = false;
			rsv3 = false;
			opcode = 0;
			frame.IsDirty = false;
			frame.Expires = 0;
			frame.Key = TextFormatSettings.EmptyBytes as byte[];
			frame.Value = TextFormatSettings.EmptyBytes as byte[];
		}

		public Frame2(int a, int b, bool c, byte[] d, int e, int f, int g) : this()
		{
			this.version = a;
			this.opcode = b;

			if (this.version == 0)
			{
				frame.Value = StringDecoder.SliceBytes(d, e, f) as byte[];
			}
			else
			{
				// The first frame takes only the first slot of the payload when g is positive;
				// whatever remains is split into continuation frames below, each built with opcode
				// 0.
				int l = ((g > 0) ? TableBuilder.ComputeSlot(f, g, 984, 'ι') : f);
				frame.Value = StringDecoder.SliceBytes(d, e, l) as byte[];
				frame.Expires = l;

				e += l;
				f -= l;
				
				frame.IsDirty = c;
				if (frame.IsDirty) // mask
				{
					frame.Key = CryptoHelpers.CreateRandomBytes(4) as byte[];
				}

				// Only a frame with a nonzero opcode splits into sections, which stops the
				// continuation frames built in the loop from splitting again.
				if (this.opcode != 0)
				{
					frame.IsValid = (f <= 0);

                    Frame2 res = null;
					while (f > 0)
					{
						l = (g > 0) ? TableBuilder.ComputeSlot(f, g, 205, '¬') : f;
						
						res = new Frame2(version, 0, frame.IsDirty, d, e, l, g);

						sections.Add(res);

						e += l;
						f -= l;
					}

					// Only the last continuation frame is marked final, so the receiver sees
					// exactly one end of message.
					if (res as Frame2 != null)
					{
						((Frame2)res).frame.IsValid = true;
					}
				}
			}
		}

		public void Reset()
		{
			state = 0;
			this.frame.IsValid = false;
			this.rsv1 = false;
			rsv2 = false;
			rsv3 = false;
			opcode = 0;
			frame.IsDirty = false;
			frame.Expires = 0;
			frame.Key = TextFormatSettings.EmptyBytes as byte[];
			frame.Value = TextFormatSettings.EmptyBytes as byte[];

			sections.Clear();
		}

		#region GLOBAL

		public void GetCrLf()
		{
			frame.Value = TextFormatSettings.EmptyBytes as byte[];

			if (this.GetHeaderSeparator() > 0)
			{
				// Only the last section is cleared, and that goes down one level at a time, so
				// earlier sections keep their data.
				GetItem((this.GetHeaderSeparator() - 1)).GetCrLf();
			}
		}

		#endregion

		#region SET

		public void SetFinal(bool a)
		{
			frame.IsValid = a;
		}

		#endregion

		#region GET
		
		/// <summary>
		/// responder a pergunta se o objeto tá completo, ou seja, já recebeu todo o conteúdo que tinha para receber, antes de você usar
		/// </summary>
		/// <returns></returns>
		public bool IsComplete()
		{
			bool w = false;

			if (IsClosed())
			{
				w = true;
			}
			else if (state == 5)
			{
				// A message still being built counts as complete once it has its own payload or
				// its last section is complete.
				if (frame.Value != null && frame.Value.Length > 0)
				{
					w = true;
				}
				else if (this.GetHeaderSeparator() > 0)
				{
					w = GetItem(this.GetHeaderSeparator() - 1).IsComplete();
				}
			}
			return w;
		}

		/// <summary>
		/// Responde a pergunta se já tem o pacote inteiro aqui..
		/// </summary>
		/// <returns></returns>
		public bool IsClosed()
		{
			return state == 6; // quer dizer que chegou o último pacote
		}

		/// <summary>
		/// retorna o código de operação do pacote
		/// </summary>
		/// <returns></returns>
		public int GetOsMajorVersion()
		{
			return opcode;
		}

		/// <summary>
		/// devolve a quantidade de seções dentro desse pacote
		/// </summary>
		/// <returns></returns>
		public int GetHeaderSeparator()
		{
			return sections.CountItems();
		}

		/// <summary>
		/// devolve a seção que queremos
		/// </summary>
		/// <param name="a"></param>
		/// <returns></returns>
		public Frame2 GetItem(int a)
		{
			return sections.GetValueAt(a) as Frame2;
		}

		public byte[] GetQuoteString()
		{
			ByteBuffer7 a;
			int b = 0;

			a = new ByteBuffer7();
			a.WriteBuffer(frame.Value);

			for (b = 0; b < sections.CountItems(); b++)
			{
				a.WriteBuffer(((Frame2)sections.GetValueAt(b)).GetQuoteString());
			}

			return a.ToArray();
		}

		public byte[] SerializeWithHeader()
		{

			ByteBuffer7 a;

			a = new ByteBuffer7();
			a.WriteBuffer(frame.Value);

			if (this.GetHeaderSeparator() > 0)
			{
				// Only the last section's bytes are added here, unlike GetQuoteString, which joins
				// every section.
				a.WriteBuffer(GetItem((this.GetHeaderSeparator() - 1)).GetQuoteString());
			}

			return a.ToArray();
		}

		/// <summary>
		/// monta o pacote no formato antigo, delimitado por marcadores de início e fim
		/// </summary>
		/// <returns></returns>
		private byte[] BuildLegacyPacket()
		{
			ByteBuffer7 a;
			byte[] b;

			// A legacy close frame is always the two bytes 0xFF 0x00, and any payload is dropped.
			if (opcode == 8)
			{
				b = new byte[] { (byte)255, (byte)0 };
			}
			else
			{
				a = new ByteBuffer7();
				a.WriteByte(0);
				a.WriteBuffer(frame.Value);
				a.WriteByte(255);
				b = a.ToArray();
			}

			return b;
		}


		/// <summary>
		/// devolve o pacote já pronto para ser despachado
		/// </summary>
		/// <returns></returns>
		public byte[] Encode()
		{
			byte[] b;
			ByteBuffer7 a;
			byte temp;
			byte[] p_len;
			int pos;

			if (version == 0)
			{
				return BuildLegacyPacket();
			}
            
			a = new ByteBuffer7();

			temp = 0;
			
			if(frame.IsValid)		// último pedaço da mensagem
					temp |= 0x80;

			if(this.rsv1 == true)
				temp |= 0x40;

			if(rsv2 == true)
				temp |= 0x20;

			if(rsv3 == true)
				temp |= 0x10;

			temp |= (byte)(opcode & 0x0f); // empacota o código de operação

			a.WriteByte(temp);

			/// segundo a especificação,
			/// para tamanhos de 0 a 125, um byte é suficiente
			/// para tamanhos de 126 a 65535, deve-se usar mais dois bytes no pacote
			/// para tamanhos maiores que 65535, deve-se usar mais 8 bytes no pacote
			temp = 0;
			p_len = null;

			if (frame.IsDirty == true)	// aviso de mascara de conteúdo
				temp |= 0x80;

			// Lengths below 126 fit in the seven low bits; 126 to 65535 use the marker 126 plus
			// two bytes, and larger ones use 127 plus eight bytes; for example 300 is written as
			// 126 followed by two length bytes.
			if (frame.Expires < 0x7e)
			{
				temp |= (byte)(frame.Expires & 0x7f);
			}
			else if (frame.Expires > 0xffff)
			{
				temp |= 0x7f;
				p_len = new byte[8];
				WriteLong(frame.Expires, p_len, 0, 8);
			}
			else
			{
				temp |= 0x7e;
				p_len = new byte[2];
				WriteLong(frame.Expires, p_len, 0, 2);
			}

			a.WriteByte(temp);

			if (p_len != null)
			{
				a.WriteBuffer(p_len);
			}

			if (frame.IsDirty) // preparar mascara
			{
				a.WriteBuffer(frame.Key);

				pos = 0;
				while (pos < frame.Value.Length)
				{
					frame.Value[pos] = (byte)(frame.Value[pos] ^ frame.Key[pos % 4]);
					pos++;
				}
			}
			a.WriteBuffer(frame.Value);

			b = a.ToArray();

			// When masking is on, Encode XORs frame.Value in place, so a second call on the same
			// object masks the already masked bytes again and sends different data.
			return b;
		}
		
		#endregion

		#region PROTOCOLO_OPERACIONAL

		/// <summary>
		/// DecodeFrom is resumable: each state returns the current index when the buffer is short
		/// and keeps state, so the caller passes the same frame more data later and decoding
		/// continues from that state.
		/// </summary>
		public int DecodeFrom(byte[] p_package, int start)
		{
			int i = start;
			byte b;
			int size;

			if (p_package == null || p_package.Length <= 0)
			{
				return 0;
			}

			if (version == 0)
			{
				return ParseLegacy(p_package, i);
			}

			#region _000_AGUARDANDO_CABECALHO
			if (state == 0)
			{
				if (p_package.Length - i < 1)
				{
					return i;
				}

				b = p_package[i++];

				frame.IsValid = IsBitSet(b, 7);
				this.rsv1 = IsBitSet(b, 6);
				rsv2 = IsBitSet(b, 5);
				rsv3 = IsBitSet(b, 4);
				opcode = b & 0x0f;

				state = 1;
			}
			#endregion

			#region _001_AGUARDANDO_TAMANHO
			if (state == 1)
			{
				if (p_package.Length - i < 1)
				{
					return i;
				}

				b = p_package[i++];
				frame.IsDirty = IsBitSet(b, 7);
				frame.Expires = b & 0x7f;

				state = 2;
			}
			#endregion

			#region _002_AGUARDANDO_TAMANHO_BYTES
			if (state == 2)
			{
				if (frame.Expires >= 126)
				{
					size = ((frame.Expires >= 127) ? 8 : 2);

					if (p_package.Length - i < size)
					{
						return i;
					}

					frame.Expires = ReadLong(p_package, i, size);
					i += size;

					// The length is read as a signed long, so an eight-byte length with its top
					// bit set comes out negative and is rejected with 1002.
					if (frame.Expires < 0)
					{
						throw new AppException(1002, DescribeCode(1002));
					}

					if (frame.Expires > int.MaxValue)
					{
						throw new AppException(1009, DescribeCode(1009));
					}
				}

				// State 3 is reached only when the mask bit was set, since an unmasked frame
				// carries no four-byte key.
				state = frame.IsDirty ? 3 : 4;
			}
			#endregion

			#region _003_AGUARDANDO_MASCARA
			if (state == 3)
			{
				if (p_package.Length - i < 4)
				{
					return i;
				}

				frame.Key = StringDecoder.SliceBytes(p_package, i, 4) as byte[];
				i += 4;
				state = 4;
			}
			#endregion

			#region _004_AGUARDANDO_PAYLOAD
			if (state == 4)
			{
				if (p_package.Length - i < frame.Expires)
				{
					return i;
				}

				frame.Value = StringDecoder.SliceBytes(p_package, i, (int)frame.Expires) as byte[];
				i += (int)frame.Expires;

				if (frame.IsDirty)
				{
					int n = 0;

					while (n < frame.Value.Length)
					{
						// The payload is unmasked in place by XOR with key[n % 4]; for example
						// byte 5 uses key[1].
						frame.Value[n] = (byte)(frame.Value[n] ^ frame.Key[n % 4]);
						n++;
					}
				}

				// A frame that is not final and has a nonzero opcode starts a fragmented message,
				// so it goes to state 5 and the continuation frames are decoded into sections.
				if (!frame.IsValid && opcode != 0)
				{
					state = 5;
				}
				else
				{
					state = 6;
				}
			}
			#endregion

			#region _005_MONTAR_PACOTE
			if (state == 5)
			{
				Frame2 res = null;
				// A new section is only added when there are none yet or the last one is closed;
				// otherwise the unfinished last section goes on receiving bytes, so partial
				// buffers resume it.
				if (sections.CountItems() <= 0) // Se a essa altura ainda não montou a estrutura de seções, é hoje
				{
					res = new Frame2();
					sections.Add(res);
				}
				else if (!(sections.GetValueAt((sections.CountItems() - 1)) as Frame2).IsClosed()) // se a ultima seção ainda não terminou de ser montada
				{
					res = sections.GetValueAt(sections.CountItems() - 1) as Frame2 ; /// ela passa a ser onde receberemos os dados
				}
				else
				{ //só se já terminou de receber a última seção
					res = new Frame2();
					sections.Add(res);
				}

				i = ((Frame2)res).DecodeFrom(p_package, i);

				// The whole message closes only when a section both finishes decoding and carries
				// the final flag.
				if (((Frame2)res).IsClosed() && ((Frame2)res).frame.IsValid) // o pacote termina junto com a última seção
				{
					state = 6;
				}
			}
			#endregion

			return i;
		}

		private int ParseLegacy(byte[] p_package, int start)
		{
			int i = start;
			int n;
			byte b;
			bool known;
			ByteBuffer7 text;

			if (state == 0)
			{
				if (p_package.Length - i < 1)
				{
					return i;
				}

				b = p_package[i++];
				// In the legacy format a first byte with the high bit clear starts a text frame,
				// which must be 0; with it set, it starts a length-prefixed frame, which must be
				// 255.
				frame.IsValid = !IsBitSet(b, 7);

				if (frame.IsValid)
				{
					known = b == 0;
				}
				else
				{
					known = b == 255;
				}

				if (!known)
				{
					throw new AppException(4003, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u001A', 278947782));
				}

				opcode = 1;
				frame.IsDirty = false;

				state = frame.IsValid ? 4 : 2;
			}

			if (state == 2)
			{
				if (p_package.Length - i < 1)
				{
					return i;
				}

				b = p_package[i++];
				frame.Expires = 0;

				if (b != 0)
				{
					n = i;
					do
					{
						// This check runs before each multiply by 128, so Expires * 128 + 127 can
						// never pass int.MaxValue.
						if (frame.Expires > (int.MaxValue - 0x7f) / 128)
						{
							throw new AppException(1009, DescribeCode(1009));
						}

						// Each length byte adds seven bits, high bits first; for example 0x81 0x00
						// gives 1 * 128 + 0 = 128.
						frame.Expires = frame.Expires * 128 + (b & 0x7f);

						if (!IsBitSet(b, 7))
						{
							break;
						}

						// Running out of bytes here returns the old index while state is still 2,
						// so the length is read again from the start when more data arrives.
						if (n >= p_package.Length)
						{
							return i - 1;
						}

						b = p_package[n++];
					}
					while (true);

					i = n;
				}

				state = 4;
			}

			if (state == 4)
			{
				// With no length given, bytes are added to any text already held until a 0xFF ends
				// the frame, so a text frame split across buffers is joined together.
				if (frame.Expires <= 0)
				{
					text = new ByteBuffer7();
					text.WriteBuffer(frame.Value);

					while (i < p_package.Length && state == 4)
					{
						if ((p_package[i] & 0xff) == 0xff)
						{
							state = 6;
						}
						else
						{
							text.WriteByte(p_package[i]);
						}
						i++;
					}

					frame.Value = text.ToArray();
					if (state == 6)
					{
						frame.Expires = text.GetPosition();
					}
				}
				else
				{
					if (p_package.Length - i < frame.Expires)
					{
						return i;
					}

					frame.Value = StringDecoder.SliceBytes(p_package, i, (int)frame.Expires) as byte[];
					i += (int)frame.Expires;
					state = 6;
				}
			}

			return i;
		}

		#endregion

		/// <summary>
		/// obtém uma descrição textual para um código de encerramento
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public static string DescribeCode(int pos)
		{
			switch (pos)
			{
				case 1000: return ResponseParser.DecodeStringAlternate(4, 333561364, 'q');
				case 1001: return DaemonDataSourceFactory.ResolveName('J', 8, 1485152859, typeof(RecordStore));
				case 1002: return nsoftware.IPWorks.ECertMgr.Ⴍ(15, 2, 675235777);
				case 1003: return ReturnValueCommand.DecodeTableEntry(1079326674, 29, 6, 2L);
				case 1005: return MelmeTro.Formatters.toitalic.Ⴃ(991504326, '´', 4);
				case 1006: return ResponseParser.DecodeStringAlternate(5, 333561348, '#');
				case 1007: return DaemonDataSourceFactory.ResolveName('\u0080', 4, 1485152836, typeof(EmptyResultStatement));
				case 1008: return nsoftware.IPWorks.ECertMgr.Ⴍ(pos, 8, 675235832);
				case 1009: return ReturnValueCommand.DecodeTableEntry(1079326659, 2, 4, 9L);
				case 1010: return MelmeTro.Formatters.toitalic.Ⴃ(991504367, '\u0092', 6);
				case 1011: return MelmeTro.core.ConnectionOption.DecodeString(pos, 1116049589, 5);
				case 1012: return ResponseParser.DecodeStringAlternate(8, 333513050, 'P');
				case 1015: return DaemonDataSourceFactory.ResolveName('\n', 0, 1485152933, typeof(MelmeTro.core.j2cs.Converter));
			}
			return null;	
		}

		/// <summary>
		/// monta um pacote de encerramento com o código informado e um texto adicional
		/// </summary>
		/// <param name="type"></param>
		/// <param name="command"></param>
		/// <param name="extraParameters"></param>
		/// <param name="wasCompressed"></param>
		/// <returns></returns>
		public static Frame2 Create(int type, int command, string extraParameters, bool wasCompressed)
		{
			ByteBuffer7 ms;
			byte[] b;

			ms = new ByteBuffer7();

			b = new byte[2];
			// The close code goes in the first two bytes of the payload, written by WriteLong,
			// with the text following.
			WriteLong(command, b, 0, b.Length);

			ms.WriteBuffer(b);
			ms.WriteBuffer(StringDecoder.EncodeToBytesRaw(extraParameters));

			// Passing -1 as g stops the payload from being split, so a close frame is always sent
			// as a single frame.
			return new Frame2(type, 8, wasCompressed, ms.ToArray(), 0, ms.GetPosition(), -1) as Frame2;
		}

		#region LONG AND BYTEARRAY OPERATIONS

		/// <summary>
		/// saves a long into an array of bytes
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="c"></param>
		/// <param name="d"></param>
		public static void WriteLong(long a, byte[] b, int c, int d)
		{
			StringDecoder.WriteInt64Le(a, b, c, d);
		}

		public static long ReadLong(byte[] a, int b, int c)
		{
			long d = StringDecoder.ReadInt64Le(a, b, c);
			return d;
		}
		#endregion

		#region BIT MAGIC
		private static bool IsBitSet(byte a, int b)
		{
			bool res;
			res = (a & (1 << b)) == 0 ? false : true;
			return res;
		}

		#endregion



        /// <summary>
        /// verifica se o trecho da array continua igual depois de convertido para texto e de volta para bytes
        /// </summary>
        /// <param name="a"> array a ser comparado</param>
        /// <param name="b">posição inicial na array especificada</param>
        /// <param name="c">quantidade de byte que vamos comparar a partir daí</param>
        /// <returns></returns>
        public static bool Verify(byte[] a, int b, int c)
        {
            bool ret;
            byte[] toChange;

            // The range matches only if decoding it to text and encoding it back gives the same
            // bytes.
            toChange = (byte[]) StringDecoder.EncodeToBytesRaw(StringDecoder.DecodeRange(a, b, c));
            ret = ByteBuffer7.SegmentEquals(a, b, toChange, 0, c);
            return ret;
        }
	}
}
