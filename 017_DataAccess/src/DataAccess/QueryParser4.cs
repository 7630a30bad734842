/*
 * Turns a parenthesized filter string, held as bytes, into a tagged binary encoding, one instance
 * per filter starting at a byte offset. GetResult parses on first call and caches the encoding in
 * state.Info. ParseFilter reads the operator after '('; for the '&', '|' and '!' operators it
 * repeatedly calls ReadSubFilter, which finds the next balanced group and returns a child parser
 * whose GetResult output is appended. Any other operator is a single comparison handled by
 * ParseItem, which hands extensible ':=' items to EncodeExtensible. Every failure is rethrown as
 * AppException with code 335.
 */
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class QueryParser4
	{
		/// <summary>
		/// Current byte offset into state.Data; the parse methods advance it as they consume input.
		/// </summary>
		private int position;

		/// <summary>
		/// Info holds the finished encoding and stays null until parsed, which is how GetResult
		/// knows whether to parse.
		/// </summary>
		private TagItemBuilder.PackedData state;

		internal QueryParser4(byte[] data, int start)
		{
			this.state.Info = null;
			this.state.Data = data;
			this.position = start;
		}

		static QueryParser4()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Skips whitespace (space and bytes 9 to 13), then scans to the ')' that balances the '('
		/// found there. It returns a parser for that group and leaves position just past it. It
		/// returns null when the next non-space byte is not '(', for example at the parent's
		/// closing ')', which ends the loop in ParseFilter.
		/// </summary>
		private QueryParser4 ReadSubFilter()
		{
			while (state.Data[this.position] == 32 || (state.Data[this.position] >= 9 && state.Data[this.position] <= 13))
			{
				this.position++;
			}
			int depth = 0;
			int start = this.position;
			if (state.Data[this.position] != 40)
			{
				return null;
			}
			while (true)
			{
				byte current = state.Data[this.position++];
				switch (current)
				{
				case 40:
					depth++;
					break;
				case 41:
					depth--;
					break;
				// A backslash also consumes the next byte, so an escaped '(' or ')' does not
				// change depth.
				case 92:
					this.position++;
					break;
				}
				if (depth == 0)
				{
					return new QueryParser4(state.Data, start);
				}
				// Running off the end of the data before depth returns to zero means the
				// parentheses are unbalanced.
				if (this.position >= state.Data.Length)
				{
					throw new AppException(335, StringResolver.DecodeString(13L, null, 994087311, 6));
				}
			}
		}

		/// <summary>
		/// Splits the attribute part of an extensible item on one of two markers. With the first
		/// marker, the text before it is the type, everything from four characters after its index
		/// is the rule, and the boolean written with tag 132 is true. Otherwise, the text after a
		/// single-character second marker is the rule. Only non-empty rule and type are written,
		/// then the value and flag, all wrapped as tag 169.
		/// </summary>
		private void EncodeExtensible(ByteBuffer4 target, string attribute, string value)
		{
			bool dnAttributes;
			IEnumerable<char> rule = ResponseParser.DecodeStringAlternate(4, 333513046, '¹');
			IEnumerable<char> type = ResponseParser.DecodeStringAlternate(2, 333513040, 'Y');
			int index = IndexEncoder.IndexOfSequence<string, string>(attribute, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 0, 675236887), 508, 483);
			dnAttributes = index >= 0;
			if (dnAttributes)
			{
				type = StringDecoder.Substring(attribute, 0, index);
				rule = StringDecoder.SubstringFrom(attribute, index + 4);
			}
			else
			{
				index = IndexEncoder.IndexOfSequence<string, string>(attribute, ResponseParser.DecodeStringFromTable(7, 851956689, '\''), 358, 377);
				if (index <= -1)
				{
					type = attribute;
				}
				else
				{
					type = StringDecoder.Substring(attribute, 0, index);
					rule = StringDecoder.SubstringFrom(attribute, index + 1);
				}
			}
			if (execmodel.ExistsExecutor.ParseOrLength<string>(rule as string, 'ȧ', 'ȓ') > 0)
			{
				target.WriteTagged(StringDecoder.EncodeDefault(rule as string), 129);
			}
			if (execmodel.ExistsExecutor.ParseOrLength<string>((string)(object)type, 'ά', 'Θ') > 0)
			{
				target.WriteTagged(StringDecoder.EncodeDefault((string)(object)type), 130);
			}
			target.WriteTagged(StringDecoder.EncodeDefault(value), 131);
			target.WriteBoolean(dnAttributes, 132);
			target.WrapAs(169);
		}

		private ByteBuffer4 ParseItem()
		{
			int start = this.position;
			int tag = 0;
			ByteBuffer4 item = new ByteBuffer4();
			ByteBuffer4 substrings = null;
			try
			{
				while (state.Data[this.position] != 61)
				{
					this.position++;
				}
				byte previous = state.Data[this.position - 1];
				switch (previous)
				{
				// A ':' before '=' marks an extensible item; its value runs to the end of the data
				// and is cut at a marker if one is found past index 0.
				case 58:
				{
					string attributeText = StringDecoder.DecodePlatform(state.Data, start, this.position - 1 - start);
					string valueText = StringDecoder.DecodePlatform(state.Data, this.position + 1, state.Data.Length - (this.position + 1));
					if (IndexEncoder.IndexOfSequence<string, string>(valueText, MelmeTro.core.ConnectionOption.DecodeString(7, 1116023039, 5), 796, 771) > 0)
					{
						valueText = StringDecoder.Substring(valueText, 0, IndexEncoder.IndexOfSequence<string, string>(valueText, MelmeTro.core.ConnectionOption.DecodeString(10, 1116023039, 5), 489, 502));
					}
					this.EncodeExtensible(item, attributeText, valueText);
					substrings = new ByteBuffer4();
					substrings.Append(item);
					return substrings;
				}
				case 60:
					tag = 166;
					break;
				case 62:
					tag = 165;
					break;
				case 126:
					tag = 168;
					break;
				}
				int end = (tag == 0) ? this.position : this.position - 1;
				byte[] attribute = new byte[end - start];
				TimeHelper.CopyBlock(state.Data, start, attribute, 0, end - start);
				item.WriteOctetString(attribute);
				this.position++;
				MemoryBuffer chunk = new MemoryBuffer();
				while (true)
				{
					byte current = state.Data[this.position++];
					// A '*' ends a value segment. A leading '*' sets tag 135, and a later value
					// byte turns 135 into 164, so "(cn=*)" gives 135 and "(cn=*x)" gives
					// substrings.
					if (current == 42)
					{
						if (tag == 0)
						{
							tag = 135;
						}
						else if (tag == 163)
						{
							tag = 164;
							substrings = new ByteBuffer4();
							substrings.WriteTagged(chunk.ToArray(), 128);
						}
						else if (tag == 164)
						{
							byte[] any = chunk.ToArray();
							if (any.Length > 0)
							{
								substrings.WriteTagged(any, 129);
							}
						}
						else if (tag != 135)
						{
							throw new AppException(335, StringResolver.DecodeString(0L, null, 994087311, 6));
						}
						chunk = new MemoryBuffer();
						continue;
					}
					if (current == 41)
					{
						switch (tag)
						{
						// Only '*' was seen, so the result is just the attribute bytes under tag
						// 135, with no value.
						case 135:
						{
							ByteBuffer4 present = new ByteBuffer4();
							present.WriteTagged(attribute, tag);
							return present;
						}
						case 163:
						case 165:
						case 166:
						case 168:
							item.WriteOctetString(chunk.ToArray());
							break;
						case 164:
						{
							byte[] final = chunk.ToArray();
							if (final.Length > 0)
							{
								substrings.WriteTagged(final, 130);
							}
							substrings.WrapSequence();
							item.Append(substrings);
							break;
						}
						}
						item.WrapAs(tag);
						return item;
					}
					if (tag == 0)
					{
						tag = 163;
					}
					else if (tag == 135)
					{
						tag = 164;
						substrings = new ByteBuffer4();
					}
					// A backslash followed by two hex digits (0-9, A-F, a-f) is read as one byte
					// via ReadHexByte, so "\2a" yields byte 0x2A; a backslash followed by any
					// other byte keeps that byte literally.
					if (current == 92)
					{
						byte next = state.Data[this.position];
						bool literal;
						if (next < 48)
						{
							literal = true;
						}
						else if (next <= 57)
						{
							literal = false;
						}
						else if (next < 65)
						{
							literal = true;
						}
						else if (next <= 70)
						{
							literal = false;
						}
						else if (next < 97)
						{
							literal = true;
						}
						else
						{
							literal = next > 102;
						}
						if (literal)
						{
							current = state.Data[this.position++];
						}
						else
						{
							current = ArchiveReader2.ReadHexByte(state.Data, this.position);
							this.position += 2;
						}
					}
					chunk.WriteByte((int)current);
				}
			}
			catch (Exception ex)
			{
				string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991504704, '\u00AD', 0), AppException.GetMessage(ex), 801, 823);
				throw new AppException(335, message);
			}
		}

		/// <summary>
		/// The byte after '(' selects the tag: '!' gives 162, '&amp;' gives 160, '|' gives 161.
		/// Each child group is parsed separately and appended before the whole is wrapped with that
		/// tag.
		/// </summary>
		private void ParseFilter()
		{
			int tag = 0;
			try
			{
				if (state.Data[this.position++] != 40)
				{
					throw new AppException(335, StringResolver.DecodeString(8L, null, 994087310, 7));
				}
				this.state.Info = new ByteBuffer4();
				byte operation = state.Data[this.position];
				if (operation == 33)
				{
					tag = 162;
				}
				else if (operation == 38)
				{
					tag = 160;
				}
				else if (operation == 124)
				{
					tag = 161;
				}
				else
				{
					state.Info.Append(this.ParseItem());
					return;
				}
				this.position++;
				QueryParser4 child;
				while ((child = this.ReadSubFilter()) != null)
				{
					state.Info.Append(child.GetResult());
				}
				state.Info.WrapAs(tag);
			}
			catch (Exception ex)
			{
				string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991504712, '>', 8), AppException.GetMessage(ex), 921, 911);
				throw new AppException(335, message);
			}
		}

		/// <summary>
		/// Repeated calls return the same cached encoding without parsing again.
		/// </summary>
		internal ByteBuffer4 GetResult()
		{
			if (state.Info == null)
			{
				this.ParseFilter();
			}
			return state.Info;
		}
	}
}
