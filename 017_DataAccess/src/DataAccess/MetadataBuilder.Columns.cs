/*
 * Turns a data source's column list and a static descriptor table into tabular results. Each
 * column becomes one row vector whose values sit at fixed positions, and some positions are filled
 * only for certain resolved type codes. BuildParameterResult filters ColumnDescriptors by two
 * integer parameters, and CreateEmptyResult returns a result with columns but no rows.
 */
using System;
using System.Collections;
using MelmeTro.core;
using TDS.Core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class MetadataBuilder
	{
		/// <summary>
		/// Fetches the columns with d.GetColumns(null, c, a) and builds one row per column, with b
		/// and c as the row's first two values. Collation e is read only for rows whose resolved
		/// code equals CodeSlotOne. With no columns, the returned vector is empty.
		/// </summary>
		private static MelmeTro.core.j2cs.JavaVector BuildColumnMetadata(String a, String b, String c, DaemonDataSource d, TDS_COLLATION e)
		{
			Object f = new JavaVector();
			ColumnCollection g = new ColumnCollection(d.GetColumns(null, c, a));

			for (int h = 0; h < ((ColumnCollection)g).GetCount(); h++)
			{
				Object i = ((ColumnCollection)g).GetColumnInfo(h);
				Object j = new JavaVector();
				// Each AddToList or Add call appends the next position in the row. Inserting,
				// removing or reordering any call shifts every later value, so every branch below
				// appends the same number of values.
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, b, 426, 411);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, c, 928, 913);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ((EvdeFen.Sql.ColumnInfo)i).GetTableName(), 134, 183);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ((EvdeFen.Sql.ColumnInfo)i).GetColumnName(), 349, 364);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 787, 802);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 673, 656);
				// The ordinal is raised by one before it is turned into text, so a column at
				// ordinal 0 is stored as 1.
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, SubExpressionWrapper.ToText<object>((object)(((EvdeFen.Sql.ColumnInfo)i).GetOrdinal() + 1), 'ɇ', 516), 148, 165);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, (int)0, 743, 726);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 753, 704);
				// k is true for non-key columns. It feeds ComputeColumnFlags below and also
				// chooses the 1 or 0 appended next.
				bool k = !((EvdeFen.Sql.ColumnInfo)i).GetIsKey();
				bool l = ((EvdeFen.Sql.ColumnInfo)i).GetIsReadonly();
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ComputeColumnFlags(l, k), 742, 727);

				if (k)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, (int)1, 874, 859);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, (int)0, 726, 743);
				}

				// The code m resolved from the column's data type chooses which type-specific
				// positions below get real values instead of null.
				int m = ResolveStateValue(((EvdeFen.Sql.ColumnInfo)i).GetDataType());
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, m, 241, 192);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 706, 755);

				// For CodeSlotOne, sizes above 8000 are clamped to 65535, and the next position
				// holds twice the size. For example, 100 gives 100 and 200, while 9000 gives 65535
				// and 131070.
				if (m == CodeSlotOne)
				{
					int n = ((EvdeFen.Sql.ColumnInfo)i).GetColumnSize();

					if (n > 8000)
					{
						n = 65535;
					}

					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, n, 66, 115);
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, n * 2, 855, 870);
				}
				else if (m == CodeSlotFour)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, (int)1, 88, 105);
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, (int)1, 286, 303);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 202, 251);
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 524, 573);
				}

				// Only CodeSlotThree and CodeSlotTwo get a constant at this position; every other
				// code appends null, which keeps the row width the same.
				if (m == CodeSlotThree)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ColumnOrdinal10, 1019, 970);
				}
				else if (m == CodeSlotTwo)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ColumnOrdinal09, 400, 417);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 928, 913);
				}

				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 633, 584);

				// Precision and scale are read only for CodeSlotSeven; other codes append two
				// nulls in their place.
				if (m == CodeSlotSeven)
				{
					int o = ((EvdeFen.Sql.ColumnInfo)i).GetPrecision();
					int p = ((EvdeFen.Sql.ColumnInfo)i).GetScale();
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, o, 902, 951);
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, p, 928, 913);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 839, 886);
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 552, 537);
				}

				if (m == CodeSlotEight)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ColumnOrdinal11, 793, 808);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 815, 798);
				}

				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 597, 612);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 503, 454);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 284, 301);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 924, 941);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 450, 499);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 977, 992);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 1006, 991);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 901, 948);

				// The collation name, and the four values appended just after it, are filled only
				// for CodeSlotOne. Other codes append nulls in the same count, so the rows stay
				// aligned.
				if (m == CodeSlotOne)
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, e.GetName(), 836, 885);
				}
				else
				{
					ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, null, 592, 609);
				}

				if (m == CodeSlotOne)
				{
					((MelmeTro.core.j2cs.JavaVector)j).Add(e.GetLCID());
					((MelmeTro.core.j2cs.JavaVector)j).Add(196609);
					((MelmeTro.core.j2cs.JavaVector)j).Add(e.GetSortId());
					((MelmeTro.core.j2cs.JavaVector)j).Add(38735446068L);
				}
				else
				{
					((MelmeTro.core.j2cs.JavaVector)j).Add(null);
					((MelmeTro.core.j2cs.JavaVector)j).Add(null);
					((MelmeTro.core.j2cs.JavaVector)j).Add(null);
					((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				}

				((MelmeTro.core.j2cs.JavaVector)j).Add(52);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(0);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(null);
				((MelmeTro.core.j2cs.JavaVector)j).Add(0);
				((MelmeTro.core.j2cs.JavaVector)j).Add(0);

				((MelmeTro.core.j2cs.JavaVector)f).Add(j);
			}

			return ((MelmeTro.core.j2cs.JavaVector)f);
		}

		/// <summary>
		/// Reads two optional filters from the parameters: a name matching ConfigText47 sets the
		/// source-id filter b, and one matching ConfigText48 sets the flags filter c. A value of 0
		/// means no filter. If a name appears more than once, the last value wins. For example, b=3
		/// and c=0 returns every descriptor whose source id is 3.
		/// </summary>
		public static ITDSResult BuildParameterResult(TDS_ParameterData[] a)
		{
			int b = 0;
			int c = 0;
			Object i = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetTen, null);
			Object j = new MelmeTro.core.j2cs.JavaVector();

			// Any exception thrown here is rethrown as TDSProtocolException with code 20. This
			// includes the InvalidCastException raised when a matching parameter's Value is not a
			// string.
			try
			{
				for (int f = 0; f < a.Length; f++)
				{
					Object d = a[f].ParamName;

					if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(d as string, ConfigText47))
					{
						b = Utilities.GetValueAsInt((string)a[f].Value, 0);
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(d as string, ConfigText48))
					{
						c = Utilities.GetValueAsInt((string)a[f].Value, 0);
					}
				}

				for (int f = 0; f < ColumnDescriptors.Length; f++)
				{
					// A descriptor is kept only when it passes both filters. When both filters are
					// 0, every descriptor is returned.
					if (b == 0 || (ColumnDescriptors[f].GetSourceId() == b)) {
						if (c == 0 || (ColumnDescriptors[f].GetFlags() == c))
						{
							ValueResultSet.AddToList<object, ArrayList>((MelmeTro.core.j2cs.JavaVector)j, ColumnDescriptors[f].BuildValues(), 208, 225);
						}
					}
				}
			}
			catch (Exception ummh)
			{
				Object h = ummh;
				throw new TDSProtocolException(20, ProtocolException.FormatException(h as Exception));
			}

			// The rows are paired with the ColumnSetTen column layout. Each row comes from
			// BuildValues, so its width is expected to match that layout.
			Object k = new TdsResultSet(i as MelmeTro.core.j2cs.JavaVector, (MelmeTro.core.j2cs.JavaVector)j);
			return (ITDSResult)k;
		}

		/// <summary>
		/// Builds a result with the ColumnSetEleven layout and an empty row vector.
		/// </summary>
		public static ITDSResult CreateEmptyResult()
		{
			Object a = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetEleven, null);
			Object b = new MelmeTro.core.j2cs.JavaVector();
			Object c = new TdsResultSet((a as MelmeTro.core.j2cs.JavaVector), ((MelmeTro.core.j2cs.JavaVector)b));
			return (ITDSResult)c;
		}

		/// <summary>
		/// Adds 4 when a (read-only) is true and 32 when b (non-key) is true. A read-only non-key
		/// column gives 36, and a writable key column gives 0.
		/// </summary>
		private static int ComputeColumnFlags(bool a, bool b)
		{
			int c = 0;

			if (a)
			{
				c += 4;
			}

			if (b)
			{
				c += 32;
			}

			return c;
		}
	}
}
