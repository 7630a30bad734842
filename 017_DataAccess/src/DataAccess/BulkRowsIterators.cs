/*
 * Three iterators present different row sources through the same BulkRowsIterator operations: an
 * in-memory table, a SQL result set and a list of MIRORELItem elements. Each starts before the
 * first row, so Next must return true before any value can be read. Column names become indexes
 * either through a key index (tried as given, then normalized) or by a case-insensitive scan of
 * result set metadata. Operations a source cannot serve throw MIRORELException, and a missing
 * source behaves as an empty one.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
		internal sealed partial class MemoryTableIterator : MelmeTro.core.BulkRowsIterator
		{
			/// <summary>
			/// The row fetched by the latest successful Next; it stays null until then and keeps
			/// the last row once Next returns false.
			/// </summary>
			private MIRORELItem currentItem;
			
			/// <summary>
			/// Holds the row count in its Value; it stays zero when no table is given.
			/// </summary>
			private NetworkUtilities.ParseState rowCount;
			
			public MemoryTableIterator(MelmeTro.core.MemoryTable a0) 
			{
				// Starting at -1 lets the first Next land on row 0.
				this.currentIndex = -1;
				this.rowCount.Value = 0;
				if ((a0 != null))
				{
					this.keyIndex = a0.GetKeyIndex();
					if ((a0 != null))
					{
						this.results = a0.GetResults();
						this.rowCount.Value = this.results.Size();
					}
				}
			}
			
			public override int GetIndex(string a) 
			{
				int i = -1;
				if ((this.keyIndex != null))
				{
					if (this.keyIndex.ContainsKey(a))
					{
						i = ((int) this.keyIndex.Get(a));
					}
					else
					{
						// A name missing from the key index is looked up once more after
						// normalizing; found neither way, the result is -1.
						a = StringConverter2.Normalize<string>(a, 'Ť', 'ž');
						if (this.keyIndex.ContainsKey(a))
						{
							i = ((int) this.keyIndex.Get(a));
						}
					}
				}
				return i;
			}
			
			public override bool Next() 
			{
				this.currentIndex++;
				// With 3 rows, Next gives true for indexes 0, 1 and 2 and false at 3; the index
				// keeps growing on later calls, which all return false.
				if ((this.currentIndex >= this.rowCount.Value))
				{
					return false;
				}
				this.currentItem = this.results.Get(this.currentIndex);
				return true;
			}
			
			public override int GetCount() 
			{
				return this.rowCount.Value;
			}
			
			public override bool HasValue(int a) 
			{
				// With no current row (before the first Next or on an empty table) this reports
				// false, as ListIterator does.
				if ((this.currentItem == null))
				{
					return false;
				}
				string f = this.currentItem.GetAttr(a);
				// A value passing the NULL_VALUE check reports true; any other value counts only
				// when it is non-null.
				if (TrailerFilter.MatchesCode<object, object>(CRSBEngine.NULL_VALUE, f, 'ˈ', 699))
				{
					return true;
				}
				return !(f == null);
			}
			
			public override string GetValue(int a) 
			{
				if ((this.currentItem == null))
				{
					return null;
				}
				object f = this.currentItem.GetAttr(a);
				// Values passing the NULL_VALUE check come back as null; anything else is cast to
				// string, so a non-string attribute throws InvalidCastException.
				if (!(TrailerFilter.MatchesCode<object, object>(CRSBEngine.NULL_VALUE, f, 'Ǹ', 395)))
				{
					return ((string) f);
				}
				return null;
			}
			
			public override int ReadBinaryValue(int a, byte[] b, int c, int d) 
			{
				object f = null;
				int i = -1;
				if ((this.currentItem == null))
				{
					return -1;
				}
				// With a key index the field comes from the vector item's field list instead of
				// GetAttr, so the current row must then be a VectorMirorelItem or the cast throws.
				if ((this.keyIndex == null))
				{
					f = this.currentItem.GetAttr(a);
				}
				else
				{
					f = ((VectorMirorelItem) (object) this.currentItem).GetVectorItem().GetFields().Get(a);
				}
				if (TrailerFilter.MatchesCode<object, object>(CRSBEngine.NULL_VALUE, f, 'ų', 256))
				{
					return -1;
				}
				// Only CoreStream fields are read: Read fills b from offset c with up to d bytes
				// and its count is returned, and an IOException is rethrown wrapped as a
				// DataException.
				if ((f is CoreStream))
				{
					try {
						i = ((CoreStream) f).Read(b, c, d);
					}
					catch (System.IO.IOException e) {
						throw new MIRORELException("DataException", Utilities.GetExceptionMessage(e), e);
					}
				}
				else
				{
					return -1;
				}
				return i;
			}
		}
	
		/// <summary>
		/// Forwards each call to an IResultSet, reading forward only and without a row count.
		/// </summary>
		internal sealed class ResultSetIterator : MelmeTro.core.BulkRowsIterator
		{
			public ResultSetIterator(EvdeFen.Sql.IResultSet a0) 
			{
				this.resultSet = a0;
			}
			
			public override int GetIndex(string a) 
			{
				int i = -1;
				if ((this.resultSet == null))
				{
					return -1;
				}
				try {
					// The index is the column's position in the metadata array; any exception
					// during the scan gives -1.
					EvdeFen.Sql.ColumnInfo[] a0 = this.resultSet.GetMetadata() as EvdeFen.Sql.ColumnInfo[];
					int i0 = ((a0 == null)?0:a0.Length);
					for (int i1 = 0; i1 < i0; i1++)
					{
						EvdeFen.Sql.ColumnInfo o = a0[i1];
						if (Converter.GetEqualsIgnoreCase(a, o.GetColumnName()))
						{
							return i1;
						}
					}
				}
				catch (System.Exception) {
				}
				return i;
			}
			
			public override bool Next() 
			{
				bool b = false;
				if ((this.resultSet != null))
				{
					try {
						// An exception from the result set ends iteration as false instead of
						// propagating.
						b = this.resultSet.Next();
					}
					catch (System.Exception) {
						b = false;
					}
					return b;
				}
				else
				{
					return false;
				}
			}
			
			public override int GetCount() 
			{
				throw new MIRORELException("Metamodel", "GetCount not supported in data stream result set.");
			}
			
			public override bool HasValue(int a) 
			{
				bool b = false;
				if ((this.resultSet != null))
				{
					try {
						// Presence is probed by fetching the value: a StartupException means no
						// value, and any other exception is wrapped as a DataException.
						this.resultSet.GetValue(a);
						b = true;
					}
					catch (StartupException) {
						b = false;
					}
					catch (System.Exception f) {
						throw new MIRORELException("DataException", Utilities.GetExceptionMessage(f), f);
					}
					return b;
				}
				else
				{
					return false;
				}
			}
			
			public override string GetValue(int a) 
			{
				object b = null;
				if ((this.resultSet != null))
				{
					try {
						// The fetched value is cast to string; a StartupException yields null.
						b = (string) this.resultSet.GetValue(a, 16);
					}
					catch (StartupException) {
						b = null;
					}
					catch (System.Exception f) {
						throw new MIRORELException("DataException", Utilities.GetExceptionMessage(f), f);
					}
					return ((string) b);
				}
				else
				{
					return null;
				}
			}
			
			public override int ReadBinaryValue(int a, byte[] b, int c, int d) 
			{
				throw new MIRORELException("NotAlllowed", "ReadBinaryValue not supported for a datastream result yet");
			}
		}
	
		internal sealed class ListIterator<TList>: MelmeTro.core.BulkRowsIterator where TList: System.Collections.IList
		{
			private TList items = default;
			
			private JavaHashtable columnIndex = default;
			
			private int position = default;
			
			private MIRORELItem currentItem = default;
			
			private int count = default;
			/// <summary>
			/// The column map is built once from the first element's key index, and its indexes are
			/// then used for every element.
			/// </summary>
			public ListIterator(TList a0) 
			{
				this.position = -1;
				this.items = a0;
				if (((this.items != null) && (this.items.Count > 0)))
				{
					this.count = this.items.Count;
					this.columnIndex = new JavaHashtable(GetItem(0).GetKeyIndex());
				}
				else
				{
					this.count = 0;
					this.columnIndex = null;
				}
			}
			
			public override int GetIndex(string a) 
			{
				int i = -1;
				if ((this.columnIndex == null))
				{
					return -1;
				}
				if (this.columnIndex.ContainsKey(a))
				{
					return ((int) this.columnIndex.Get(a));
				}
				a = StringConverter2.Normalize<string>(a, 'ĺ', 'Ġ');
				if (this.columnIndex.ContainsKey(a))
				{
					return ((int) this.columnIndex.Get(a));
				}
				return i;
			}
			
			public override bool Next() 
			{
				// count is fixed at construction, so elements added to the list afterwards are
				// never reached.
				this.position += 1;
				if ((this.position >= this.count))
				{
					return false;
				}
				this.currentItem = GetItem(this.position);
				return true;
			}
			
			public override int GetCount() 
			{
				return this.count;
			}
			
			public override bool HasValue(int a) 
			{
				if ((this.currentItem == null))
				{
					return false;
				}
				// Unlike GetValue, no NULL_VALUE check is applied here; any non-null attribute
				// counts as present.
				if ((this.currentItem.GetAttr(a) != null))
				{
					return true;
				}
				return false;
			}
			
			public override string GetValue(int a) 
			{
				if ((this.currentItem == null))
				{
					return null;
				}
				object a0 = this.currentItem.GetAttr(a);
				if (!(TrailerFilter.MatchesCode<object, object>(CRSBEngine.NULL_VALUE, a0, 'Ƕ', 389)))
				{
					return ((string) a0);
				}
				return null;
			}
			
			public override int ReadBinaryValue(int a, byte[] b, int c, int d) 
			{
				throw new MIRORELException("BAD_DATA", "ReadBinaryValue not supported for a datastream result yet");
			}
			
			private MIRORELItem GetItem(int a)
			{
				// An element that is not a MIRORELItem gives null, which HasValue and GetValue
				// then treat as no row.
				return items[a] as MIRORELItem;
			}
		}
}
