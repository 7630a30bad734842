/*
 * Characters are appended into a shared buffer with Write, the scan is advanced through
 * FlushPending and LoadRecord, and attributes of the current record are read through
 * SecondarySession. When no session is present, the readers fall back to fixed strings from
 * ResponseParser.Encode. FindColumn resolves a path from SecondarySession, or from PrimarySession
 * when the path is rooted, and caches the result in context.Column keyed by context.Label. Write
 * also overwrites context.Label, which that cache compares against, and LoadRecord clears
 * context.Column.
 */
namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		/// <summary>
		/// A null array or negative start is ignored. A count running past the array end is
		/// clipped; for example, length 10, start 8 and count 5 becomes 2. The buffer is compacted
		/// before appending only while context is not complete. Position then advances by the
		/// clipped count.
		/// </summary>
		public virtual void Write(char[] a, int b, int c)
		{
			if (a == null || b < 0)
			{
				return;
			}
			this.context.Label = ResponseParser.Encode(3, 333513041, 'ê');
			if (b + c > a.Length)
			{
				c = a.Length - b;
			}
			if (!context.IsComplete)
			{
				this.CompactBuffer();
				SocketConnectionBase.AppendChars(buffer, a, b, c, 783, 848);
			}
			else
			{
				SocketConnectionBase.AppendChars(buffer, a, b, c, 126, 33);
			}
			this.context.Label = ResponseParser.Encode(3, 333513041, '÷');
			this.Advance(context.Position + c);
		}

		public virtual void LoadRecord()
		{
			// Offset catches up to Position only when columnNumber has reached it and Level is 0,
			// 8 or 14, the same condition that ends the FlushPending loop.
			if (columnNumber >= context.Offset && (Level == 8 || Level == 0 || Level == 14))
			{
				context.Offset = context.Position;
			}
			this.ScanTokens(0);
			this.InitializeFields();
			context.Name = ResponseParser.Encode(4, 333513046, '\u0083');
			context.Label = ResponseParser.Encode(5, 333513047, '~') as string;
			// Clearing the cached column forces the next FindColumn to resolve again.
			context.Column = null;
			this.ReportException(null);
		}

		/// <summary>
		/// Length records the starting Position, then tokens are scanned in mode 2 repeatedly. A
		/// quoted token throws 206 while ParentNode has items. A non-escaped token returns at Level
		/// 0 or 8 and throws 205 otherwise. When a is true, a missing SecondarySession throws 210.
		/// </summary>
		internal void FlushPending(bool a)
		{
			context.Length = context.Position;
			do
			{
				this.ScanTokens(2);
				if (context.IsQuoted)
				{
					if (ParentNode.CountItems() > 0)
					{
						throw new AppException(206, TDS.Core.TDS_Token.DecodeCachedString(typeof(TlsServerSession), 8, 1094145779));
					}
				}
				if (!context.IsEscaped)
				{
					if (Level == 0 || Level == 8)
					{
						return;
					}
					throw new AppException(205, nsoftware.IPWorks.ECertMgr.DecodeString(11, 3, 675237294));
				}
				if (a && SecondarySession == null)
				{
					throw new AppException(210, DaemonDataSourceFactory.ResolveName('\t', 0, 1485152797, typeof(prirolor.RealDbDataAccess)));
				}
			}
			while (columnNumber < context.Offset || (Level != 8 && Level != 0 && Level != 14));
			// This runs only after the loop condition fails, that is, once columnNumber reached
			// Offset at Level 0, 8 or 14.
			context.Offset = context.Position;
		}

		/// <summary>
		/// Without a session or a complete context, a fixed fallback is returned; otherwise the
		/// buffer is sliced between two session positions.
		/// </summary>
		public string ReadName()
		{
			if (SecondarySession == null || !context.IsComplete)
			{
				return ResponseParser.Encode(5, 333513047, '\u0006');
			}
			return ExtractText(SecondarySession.Depth, SecondarySession.Rank);
		}

		public string ReadAlias()
		{
			if (SecondarySession == null || !context.IsComplete)
			{
				return ResponseParser.Encode(5, 333513047, '\u000b');
			}
			return ExtractText(SecondarySession.Size3, SecondarySession.Weight);
		}

		/// <summary>
		/// b is an end index, not a length; a=4 and b=9 yield 5 characters starting at index 4.
		/// </summary>
		public string ExtractText(int a, int b)
		{
			return SubstringHelper.Substring(buffer, a, b - a, 'Π', 1004) as string;
		}

		public string ReadLabel()
		{
			if (SecondarySession == null)
			{
				return ResponseParser.Encode(0, 333513042, '[');
			}
			return (string)SecondarySession.ReadContent();
		}

		public string ReadTitle()
		{
			if (SecondarySession == null)
			{
				return ResponseParser.Encode(1, 333513043, '|');
			}
			return SecondarySession.ReadHint();
		}

		public string ReadDescription()
		{
			if (SecondarySession == null)
			{
				return ResponseParser.Encode(6, 333513044, 'í');
			}
			return SecondarySession.GetHeaderSeparator();
		}

		public string ReadValue()
		{
			if (SecondarySession != null && SecondarySession.GetTail() != null)
			{
				return (string)SecondarySession.GetTail().ReadContent();
			}
			return ResponseParser.Encode(4, 333513046, '7');
		}

		public int ReadCount()
		{
			if (SecondarySession != null)
			{
				return SecondarySession.Length();
			}
			// No session counts as zero.
			return 0;
		}

		public string ReadKey()
		{
			if (SecondarySession != null)
			{
				return SecondarySession.GetOsMajorVersion() as string;
			}
			return ResponseParser.Encode(0, 333513042, '\'');
		}

		public string ReadTag()
		{
			if (SecondarySession != null)
			{
				return ObjectHelper.GetValueOr<object>(SecondarySession.Content, 808, '̟') as string;
			}
			return ResponseParser.Encode(5, 333513047, 'Ö');
		}

		public string GetPendingText2()
		{
			return context.Name as string;
		}

		/// <summary>
		/// Null and two reserved names are rejected. PrimarySession is required even for paths that
		/// FindColumn would resolve from SecondarySession.
		/// </summary>
		public bool TryResolve(string a)
		{
			if (a == null)
			{
				return false;
			}
			if (SmpSessionTable.KeysEqual(a, ResponseParser.Encode(7, 333513045, ']'), 'ǂ', 'Ƭ'))
			{
				return false;
			}
			if (SmpSessionTable.KeysEqual(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.ODBC.Remoting.Internals.ODBCMethods), 6, 1094158632), 'ɐ', 'Ⱦ'))
			{
				return false;
			}
			if (PrimarySession == null)
			{
				return false;
			}
			return this.FindColumn(a) != null;
		}

		public CacheNode FindColumn(string a)
		{
			// Cache hit: the last resolved column is reused when a matches the stored label and
			// that label differs from a fixed string.
			if (SmpSessionTable.KeysEqual(a, context.Label, 'ļ', 'Œ') && StringMatcher3.Differs(context.Label, ResponseParser.Encode(5, 333515557, 'u'), 'ώ', 'ή'))
			{
				return context.Column;
			}
			context.Label = a;
			bool fromRoot = false;
			// When this check matches, the first character is dropped and resolution starts from
			// PrimarySession.
			if (!StringMatcher3.Differs(a, ResponseParser.Encode(7, 333515559, '¹'), 'ř', 'Ĺ'))
			{
				fromRoot = true;
				a = StringDecoder.SubstringFrom(a, 1);
			}
			RecordBase node;
			if (!fromRoot && SecondarySession != null)
			{
				node = SecondarySession;
			}
			else
			{
				node = PrimarySession;
			}
			StringResultCursor cursor = new StringResultCursor(a, ResponseParser.Encode(3, 333515555, '1'));
			// Locate runs only if the cursor yields a segment. Otherwise the start node itself is
			// cached, and it becomes null if it is not a CacheNode.
			if (cursor.Advance() && node != null)
			{
				node = ((CacheNode)node).Locate(cursor, fromRoot);
			}
			context.Column = node as CacheNode;
			return node as CacheNode;
		}
	}
}
