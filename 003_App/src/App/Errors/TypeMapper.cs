/*
 * Wraps the native OCI calls for one server connection and converts between native Oracle type
 * codes and the internal data-type codes used by columns and parameters. The handle field is -1
 * while disconnected; Connect or ConnectWithCredentials sets it. Most calls pass the handle to
 * OciNative and check the returned status through CheckResult. Statements are prepared with
 * ExecuteOutput, sized by BindArray, filled by BindParameters, and read with DescribeColumns,
 * HasMoreRows and FetchValues. Internal codes come from the TypeNames table and MapOracleType, and
 * ToOracleType maps them back.
 */
namespace App.Errors
{
	using System;
	using Microsoft.VisualBasic;
	internal class TypeMapper
	{
		/// <summary>
		/// Maps upper-case type names to internal codes and is filled by the static constructor;
		/// names mapped to -99 give the same result as unknown names in GetTypeCode.
		/// </summary>
		private static LookupMap<string, int> TypeNames;
		private string source;
		private int handle = -1;
		/// <summary>
		/// Scale value that MapOracleType treats as an unscaled number.
		/// </summary>
		public static int NoScaleValue = -127;
		public static int MaxNumberPrecision = 63;
		
		public TypeMapper(string d, ConnectionContext h) {
			source = d;
		}
		
		/// <summary>
		/// Reads the NATIVE_ID column property, which ReadColumns stores as the native type code,
		/// and falls back to h when it is missing, empty or not an integer.
		/// </summary>
		public static int GetNativeId(ColumnInfo d, int h)
		{
			string l = d.GetProperty("NATIVE_ID");
			int p = h;
			if (l != null && l.Length > 0)
			{
				try {
					p = int.Parse(l);
				} catch (System.Exception) {
					p = h;
				}
			}
			return p;
		}
		
		public static int ToNonNegative(int d)
		{
			int h = d < 0 ? 0 : d;
			return h;
		}
		
		public static int GetTypeCode(string d)
		{
			int h;
			// Lookup is case-insensitive; null and unlisted names give -99.
			if (d == null) { return -99; }
			d = d.ToUpper();
			if (TypeNames.ContainsKey(d))
			{
				h = TypeNames.Get(d);
			}
			else
			{
				h = -99;
			}
			return h;
		}
		
		private void CheckResult(int d, bool h)
		{
			OciNative.ThrowOnError(d, h);
		}
		
		private void EnsureConnected()
		{
			// Only a negative handle fails here, while EnsureDisconnected fails only on a positive
			// one.
			if (handle < 0) { throw new System.Exception(this.FormatError("Connection to server is not opened")); }
		}
		
		private string FormatError(string d)
		{
			string h;
			h = string.Format("Oracle client error [{0}]: {1}", source, d);
			return h;
		}
		
		private void EnsureDisconnected()
		{
			if (handle > 0) { throw new System.Exception("Connection to server is already opened"); }
		}
		
		private void WriteChunk(int d, int h, int l, byte[] m, int p)
		{
			// The count p must not exceed the buffer length.
			if (p > m.Length) { throw new System.Exception("Wrong buffer"); }
			int q;
			q = OciNative.StreamParameterToLob(handle, d, h, l, m, p);
			this.CheckResult(q, false);
		}
		
		private void FinishLob(int d, int h)
		{
			int l = OciNative.StreamParameterToLobLast(handle, d, h);
			this.CheckResult(l, false);
		}
		
		public void Connect(string d, string h, string l)
		{
			EnsureDisconnected();
			int m = OciNative.OpenConnectionByName(d, h, l);
			// The status is checked first and then kept as the connection handle.
			this.CheckResult(m, true);
			handle = m;
		}
		
		public void ConnectWithCredentials(string d, string h, string l, string m, string p)
		{
			EnsureDisconnected();
			SqlBuilder q = new SqlBuilder(d);
			// Builds d, an optional :h part, then /l; d = "srv", h = "9", l = "x" gives srv:9/x,
			// and an empty h gives srv/x.
			if (h!= null && h.Length > 0) { q.Append(':').Append(h); }
			q.Append('/').Append(l);
			int s;
			s = OciNative.OpenConnectionByName(q.ToString(), m, p);
			this.CheckResult(s, true);
			handle = s;
		}
		
		public void Disconnect()
		{
			this.EnsureConnected();
			try {
				int d = OciNative.CloseConnection(handle);
				this.CheckResult(d, false);
			} finally {
				// The handle is reset even when closing fails, so the object counts as
				// disconnected afterwards.
				handle = -1;
			}
		}
		
		public void SetOption(int d, int h)
		{
			int l = OciNative.SetIntSessionProperty(handle, d, h);
			this.CheckResult(l, false);
		}
		
		public long ExecuteLong(string d, bool h)
		{
			this.EnsureConnected();
			long l = OciNative.ExecuteQueryText(handle, d, h);
			// Only the low 32 bits are checked as a status; the full 64-bit value is returned.
			this.CheckResult((int)l, true);
			long m;
			m = l;
			return m;
		}
		
		public long ExecuteOutput(string d, bool h)
		{
			this.EnsureConnected();
			long l = OciNative.PrepareQueryText(handle, d, h);
			// As in ExecuteLong; OracleStatement.PrepareQuery takes the high 32 bits of this value
			// as the statement handle.
			this.CheckResult((int)l, true);
			long m;
			m = l;
			return m;
		}
		
		public int GetStatementType(int d)
		{
			this.EnsureConnected();
			int h = OciNative.ExecuteIteration(handle, d);
			this.CheckResult(h, false);
			int l;
			l = h;
			return l;
		}
		
		public bool HasMoreRows(int d)
		{
			int h = OciNative.NextRow(handle, d);
			this.CheckResult(h, false);
			bool l;
			// Only a native result of exactly 1 means another row.
			l = (h == 1);
			return l;
		}
		
		/// <summary>
		/// Sets the maximum size of each parameter at its 1-based position, skipping sizes of zero
		/// or less, then sets the iteration count l and returns that last status. Sizes {0, 40} set
		/// only parameter 2.
		/// </summary>
		public int BindArray(int d, int[] h, int l)
		{
			this.EnsureConnected();
			int m = 0;
			int p = 0;
			while (p < h.Length)
			{
				int q = h[p];
				if (q > 0)
				{
					m = OciNative.SetMaxParSize(handle, d, p + 1, q);
					this.CheckResult(m, false);
				}
				p++;
			};
			m = OciNative.SetMaxIterations(handle, d, l);
			this.CheckResult(m, false);
			int s;
			s = m;
			return s;
		}
		
		/// <summary>
		/// Binds each parameter value at its 1-based position to statement d, taking types from m
		/// by position when given, else from the binding. With p set it then runs ExecuteIteration
		/// and returns its result; otherwise it adds a batch iteration and returns that status.
		/// </summary>
		public int BindParameters(int d, CommandParameters h, NumberFormatHelper l, int[] m, bool p, int q)
		{
			this.EnsureConnected();
			int s = 0;
			int u = 0;
			foreach (ParameterBinding w in h)
			{
				int z = m == null ? w.GetDataType() : m[u];
				u++;
				object aa = w.GetValue();
				bool ab = Information.IsNothing(aa);
				// A null whose type is zero or less is bound as a null of ToOracleType's code and
				// skips the switch; nulls of positive types reach the switch, where the text,
				// number and timestamp setters receive the null flag.
				if (ab && z <= 0) { s = OciNative.SetNull(handle, d, u, ToOracleType(z)); this.CheckResult(s, false); continue; }
				switch (z)
				{
					case 7:
					case 16:
						// These codes are sent as text formatted by the connection's number
						// format.
						string ac = l.Format(aa);
						s = OciNative.SetStringParameter(handle, d, u, ac, ab);
						break;
					case 11:
						s = OciNative.SetInt(handle, d, u, (ab) ? 0 : (int)aa, ab);
						break;
					case 15:
						s = OciNative.SetFloat(handle, d, u, (ab) ? 0f : (float)aa, ab);
						break;
					case 8:
						s = OciNative.SetDouble(handle, d, u, (ab) ? 0d : (double)aa, ab);
						break;
					case 5:
					case 6:
					case 17:
						int ad = 0;
						int af = 0;
						int ag = 0;
						int ah = 0;
						int ai = 0;
						int aj = 0;
						int al = 0;
						int am = 0;
						int an = 0;
						object ao = aa;
						if (!(ab))
						{
							if (ao is System.DateTime)
							{
								// A DateTime is converted first so both kinds go through the same
								// field reads; the last two timestamp fields are always sent as
								// zero.
								ao = new DateValue((System.DateTime)ao);
							}
							if (ao is DateValue)
							{
								ad = ((DateValue)ao).GetYear();
								af = ((DateValue)ao).GetMonth();
								ag = ((DateValue)ao).GetDay();
								ah = ((DateValue)ao).GetHour();
								ai = ((DateValue)ao).GetMinute();
								aj = ((DateValue)ao).GetSecond();
								al = ((DateValue)ao).GetMillisecond();
								am = 0;
								an = 0;
							}
						}
						s = OciNative.SetTimestamp(handle, d, u, ad, af, ag, ah, ai, aj, al, am, an, ab);
						break;
					case 1:
					case 13:
						// Binary streams and byte arrays are tried before text readers; q sets the
						// chunk size of each LOB write.
						if (this.TryBindStream(d, aa, u, 113, q)) { break; }
						if (TryBindText(d, aa, u, 112, q)) { break; }
						break;
				}
				this.CheckResult(s, false);
			}
			if (p)
			{
				s = GetStatementType(d);
			}
			else
			{
				s = OciNative.AddIteration(handle, d);
				this.CheckResult(s, false);
			}
			int aq;
			aq = s;
			return aq;
		}
		
		private void WriteStream(int d, LobStream h, int l, int m, int p)
		{
			// Reads in chunks of p bytes: an empty stream binds null, otherwise every chunk is
			// written and the LOB finished; 10 bytes with p = 4 write 4, 4 and 2.
			byte[] q = new byte[p];
			int s = h.Read(q, 0, p);
			int u;
			if (s <= 0) { u = OciNative.SetNull(handle, d, l, m); this.CheckResult(u, false); }
			else
			{
				while(s > 0)
				{
					this.WriteChunk(d, l, m, q, s);
					s = h.Read(q, 0, p);
				};
				this.FinishLob(d, l);
			}
		}
		
		private void WriteText(int d, System.IO.TextReader h, int l, int m, int p)
		{
			char[] q = new char[p];
			int s = h.Read(q, 0, p);
			int u;
			byte[] w;
			if (s <= 0) { u = OciNative.SetNull(handle, d, l, m); this.CheckResult(u, false); }
			else
			{
				while(s > 0)
				{
					// Each chunk of up to p characters is encoded as UTF-8, so its byte count can
					// exceed its character count.
					w = TextEncoding.Utf8.GetBytes(q, 0, s);
					this.WriteChunk(d, l, m, w, w.Length);
					s = h.Read(q, 0, p);
				};
				this.FinishLob(d, l);
			}
		}
		
		private bool TryBindStream(int d, object h, int l, int m, int p)
		{
			LobStream q;
			if (h is LobStream)
			{
				q = (LobStream)h;
				this.WriteStream(d, q, l, m, p);
			}
			else if (h is System.IO.Stream)
			{
				// Other streams are copied fully into memory before the chunked write.
				System.IO.MemoryStream r = new System.IO.MemoryStream();
				((System.IO.Stream)h).CopyTo(r);
				q = new ByteStreamAdapter(r.ToArray());
				this.WriteStream(d, q, l, m, p);
			}
			else if (h is byte[])
			{
				q = new ByteStreamAdapter((byte[])h);
				this.WriteStream(d, q, l, m, p);
			}
			else { return false; }
			return true;
		}
		
		private bool TryBindText(int d, object h, int l, int m, int p)
		{
			System.IO.TextReader q;
			if (h is System.IO.TextReader)
			{
				q = (System.IO.TextReader)h;
				WriteText(d, q, l, m, p);
			}
			else { return false; }
			return true;
		}
		
		public ColumnInfo[] DescribeColumns(int d)
		{
			ColumnInfo[] h = ReadColumns(d);
			ColumnInfo[] l = h;
			return l;
		}
		
		public bool FetchValues(int d, ColumnInfo[] h, ResultList<object> l)
		{
			bool m = this.ReadRow(d, h, l);
			return m;
		}
		
		public void ReleaseStatement(int d)
		{
			if (handle <= 0) { return; }
			OciNative.CloseQuery(handle, d);
		}
		
		public void CloseIfOpen()
		{
			if (handle <= 0) { return; }
			this.Disconnect();
		}
		
		/// <summary>
		/// Describes each result column of statement d. The type is mapped before the scale is
		/// clamped to zero or more, so an unscaled number still gets its own mapping. The native
		/// type code and name are stored as NATIVE_ID and NATIVE_TYPE_NAME properties.
		/// </summary>
		private ColumnInfo[] ReadColumns(int d)
		{
			int h = OciNative.GetMetaData(handle, d, "", "");
			this.CheckResult(h, false);
			int l = OciNative.GetColumnsCount(handle, d);
			this.CheckResult(l, false);
			ColumnDefinition2[] m = new ColumnDefinition2[l];
			int p = 0;
			while (p < l)
			{
				string q = OciNative.GetColumnNameString(handle, d, p);
				int s = OciNative.GetColumnType(handle, d, p);
				this.CheckResult(s, false);
				string u = OciNative.GetColumnTypeNameString(handle, d, p);
				int w = OciNative.GetColumnSize(handle, d, p);
				this.CheckResult(w, false);
				int z = OciNative.GetColumnScale(handle, d, p);
				int aa = OciNative.GetColumnPrecision(handle, d, p);
				this.CheckResult(aa, false);
				int ab = MapOracleType(s, z, aa);
				z = ToNonNegative(z);
				// h is reused for each flag query; a positive value means true.
				h = OciNative.GetColumnIsNullable(handle, d, p);
				this.CheckResult(h, false);
				bool ac = h > 0;
				h = OciNative.GetColumnIsReadOnly(handle, d, p);
				this.CheckResult(h, false);
				bool ad = h > 0;
				h = OciNative.GetColumnIsAutoincremented(handle, d, p);
				this.CheckResult(h, false);
				bool af = h > 0;
				h = OciNative.GetColumnIsDbGenerated(handle, d, p);
				this.CheckResult(h, false);
				bool ag = h > 0;
				string ah = null;
				string ai = null;
				bool aj = true;
				bool al = false;
				bool am = false;
				ResultList<string> an = new ResultList<string>();
				an.Add("NATIVE_ID");
				an.Add(System.Convert.ToString(s));
				an.Add("NATIVE_TYPE_NAME");
				an.Add(u);
				m[p] = new ColumnDefinition2(p, "", "", "", "", q, q, ab, 0, w, aa, z, ag, aj, al, ac, ad, am, af, ah, ai, an);
				p++;
			};
			ColumnInfo[] ao;
			ao = m;
			return ao;
		}
		
		/// <summary>
		/// Reads one value per column into l. Codes -99, 8 and 15 use the stored native code
		/// because several native codes map onto them; internal 8 with NATIVE_ID 101 uses
		/// GetDoubleValue. Unmatched codes add null, and the method returns true once all columns
		/// are read.
		/// </summary>
		private bool ReadRow(int d, ColumnInfo[] h, ResultList<object> l)
		{
			int m = 0;
			while (m < h.Length)
			{
				int p = h[m].GetDataType();
				int q = ToOracleType(p);
				if (p == -99 || p == 8 || p == 15) { q = GetNativeId(h[m], q); }
				object s = null;
				if (IsStringType(q)) { s = OciNative.GetStringValue(handle, d, m); }
				else if (IsIntegerType(q)) { s = OciNative.GetIntegerValue(handle, d, m); }
				else if (IsFloatType(q)) { s = OciNative.GetFloatValue(handle, d, m); }
				else if (IsDoubleType(q)) { s = OciNative.GetDoubleValue(handle, d, m); }
				else if (IsBinaryType(q)) { s = OciNative.GetByteArrayValue(handle, d, m); }
				l.Add(s);
				m++;
			};
			bool u;
			u = true;
			return u;
		}
		
		private static bool IsFloatType(int d)
		{
			bool h;
			switch (d)
			{
				case 4:
				case 21:
				case 100:
					h = true;
					break;
				default:
					h = false;
					break;
			}
			return h;
		}
		
		private static bool IsDoubleType(int d)
		{
			bool h;
			switch (d)
			{
				case 22:
				case 101:
					h = true;
					break;
				default:
					h = false;
					break;
			}
			return h;
		}
		
		private static bool IsIntegerType(int d)
		{
			bool h;
			switch (d)
			{
				case 3:
				case 68:
					h = true;
					break;
				default:
					h = false;
					break;
			}
			return h;
		}
		
		private static bool IsBinaryType(int d)
		{
			bool h;
			switch (d)
			{
				case 15:
				case 23:
				case 24:
				case 113:
				case 114:
					h = true;
					break;
				default:
					h = false;
					break;
			}
			return h;
		}
		
		/// <summary>
		/// Maps a native type code, with its scale and precision, to an internal code; unknown
		/// codes give -99.
		/// </summary>
		private static int MapOracleType(int d, int h, int l)
		{
			int m;
			switch (d)
			{
				case 1:
				case 5:
				case 8:
				case 9:
				case 94:
				case 96:
				case 97:
				case 112:
					m = 16;
					break;
				case 2:
					// With scale -127, precision 63 or less maps to 15 and anything above to 8, so
					// precision 126 gives 8; any other scale maps to 7.
					if (h == NoScaleValue)
					{
						m = l <= MaxNumberPrecision ? 15 : 8;
					}
					else
					{
						m = 7;
					}
					break;
				case 3:
					m = 11;
					break;
				case 4:
				case 21:
				case 100:
					m = 15;
					break;
				case 22:
				case 101:
					m = 8;
					break;
				case 6:
				case 7:
					m = 7;
					break;
				case 68:
					m = 12;
					break;
				case 12:
					m = 5;
					break;
				case 15:
				case 23:
				case 24:
				case 95:
				case 113:
				case 114:
					m = 1;
					break;
				case 184:
				case 187:
				case 188:
				case 232:
					m = 6;
					break;
				case 185:
				case 186:
					m = 17;
					break;
				default:
					m = -99;
					break;
			}
			return m;
		}
		
		/// <summary>
		/// Reverse mapping used for null binding and reading; unlisted internal codes, including
		/// -99, give 1.
		/// </summary>
		private static int ToOracleType(int d)
		{
			int h;
			switch (d)
			{
				case 16:
					h = 1;
					break;
				case 7:
					h = 2;
					break;
				case 11:
					h = 3;
					break;
				case 15:
					h = 21;
					break;
				case 8:
					h = 22;
					break;
				case 12:
					h = 8;
					break;
				case 6:
					h = 12;
					break;
				case 1:
					h = 24;
					break;
				default:
					h = 1;
					break;
			}
			return h;
		}
		
		private static bool IsStringType(int d)
		{
			bool h;
			switch (d)
			{
				case 1:
				case 2:
				case 5:
				case 9:
				case 11:
				case 12:
				case 96:
				case 97:
				case 104:
				case 112:
				case 184:
				case 185:
				case 186:
				case 187:
				case 188:
				case 232:
					h = true;
					break;
				default:
					h = false;
					break;
			}
			return h;
		}
		
		static TypeMapper() {
			{
				TypeNames = new LookupMap<string, int>();
				// Reassigns the same values the field initializers already set.
				NoScaleValue = -127;
				MaxNumberPrecision = 63;
				// map type names
				TypeNames.Put("CHAR", 16);
				TypeNames.Put("NCHAR", 16);
				TypeNames.Put("VARCHAR2", 16);
				TypeNames.Put("NVARCHAR2", 16);
				TypeNames.Put("CLOB", 16);
				TypeNames.Put("NCLOB", 16);
				TypeNames.Put("LONG", 16);
				TypeNames.Put("XMLTYPE", 16);
				TypeNames.Put("URITYPE", 16);
				// Numerical data 
				TypeNames.Put("NUMBER", 7);
				TypeNames.Put("REAL", 15);
				TypeNames.Put("BINARY_FLOAT", 15);
				TypeNames.Put("DOUBLE PRECISION", 8);
				TypeNames.Put("BINARY_DOUBLE", 8);
				TypeNames.Put("BINARY_INTEGER", 11);
				TypeNames.Put("PLS_INTEGER", 11);
				TypeNames.Put("BOOLEAN", 3);
				// Date and time
				TypeNames.Put("DATE", 6);
				TypeNames.Put("TIMESTAMP", 6);
				TypeNames.Put("TIMESTAMP WITH TIME ZONE", 6);
				TypeNames.Put("TIMESTAMP WITH LOCAL TIME ZONE", 6);
				TypeNames.Put("TIME", 17);
				TypeNames.Put("TIME WITH TIME ZONE", 17);
				// INTERVALs
				TypeNames.Put("INTERVAL DAY TO SECOND REF", 12);
				TypeNames.Put("INTERVAL YEAR TO MONTH REF", 12);
				TypeNames.Put("INTERVAL DAY TO SECOND", 12);
				TypeNames.Put("INTERVAL YEAR TO MONTH", 12);
				// LOB data
				TypeNames.Put("BFILE", 1);
				TypeNames.Put("BLOB", 1);
				TypeNames.Put("LONG RAW", 1);
				TypeNames.Put("RAW", 1);
				TypeNames.Put("MLSLABEL", 1);
				TypeNames.Put("ROWID", -99);
				TypeNames.Put("UROWID", -99);
				TypeNames.Put("REF", -99);
			}
		}
	}
	
}
