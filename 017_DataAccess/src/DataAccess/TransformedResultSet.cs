/*
 * Wraps another result set so that an ITransformEvents handler can rewrite its schema and rows.
 * Next copies each source row into a shared value buffer and fires the row event. If the handler
 * supplies nothing, the source row is returned; an empty array skips the row; any other array is
 * queued and handed out one row per call before the source is read again. GetMetadata fires the
 * schema event once and caches the columns. Reading is forward only, since Previous and Absolute
 * always return false.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
namespace DataAccess
{
	internal sealed class TransformedResultSet : IResultSet
	{
		private SqlParser parser;
		private ColumnInfo[] columns;
		private TransformRow[] pendingRows;
		private TransformEventArgs eventArgs;
		private TransformRow currentRow;
		/// <summary>
		/// Holds the handler, the source results, the shared value buffer and the position in
		/// pendingRows while a queue is being handed out.
		/// </summary>
		private SecureChannel4.TransformState state = new SecureChannel4.TransformState();
		public TransformedResultSet(ITransformEvents events, SqlParser parser, IResultSet results)
		{
			this.parser = parser;
			state.Events = events;
			state.Results = results;
			eventArgs = new TransformEventArgs(this.parser, state.Results.GetMetadata());
			// The buffer is sized from the source metadata and reused for every row. A row's
			// Values array is therefore overwritten by the next source read.
			state.Values = new object[state.Results.GetMetadata().Length];
		}

		public bool Previous()
		{
			bool result = false;
			return result;
		}

		public bool Next()
		{
			currentRow = null;
			if (pendingRows != null)
			{
				// With three queued rows, successive calls move the index to 1 and 2. On the call
				// that reaches 3, the queue is dropped, the index is set to -1 and reading resumes
				// from the source.
				int next = state.Index + 1;
				state.Index = next;
				if (next < pendingRows.Length)
				{
					currentRow = pendingRows[state.Index];
					return true;
				}
				pendingRows = null;
				state.Index = -1;
			}
			while (state.Results.Next())
			{
				// One TransformRow is created on the first read and then reused, its Values
				// pointed at the shared buffer.
				if (eventArgs.Row == null)
				{
					eventArgs.Row = new TransformRow(ReadValues());
				}
				else
				{
					eventArgs.Row.Values = ReadValues();
				}
				// Cleared so that a null after the event means the handler supplied no replacement
				// rows.
				eventArgs.TransformedRows = null;
				state.Events.FireTransformRows(eventArgs);
				if (eventArgs.TransformedRows == null)
				{
					currentRow = eventArgs.Row;
					return true;
				}
				// An empty array drops this source row, and the loop moves on to the next one.
				if (eventArgs.TransformedRows.Length == 0)
				{
					continue;
				}
				// The first replacement row is returned now; the rest come from the queue branch
				// at the top.
				pendingRows = eventArgs.TransformedRows;
				state.Index = 0;
				currentRow = pendingRows[0];
				return true;
			}
			return false;
		}

		public bool Absolute(int position)
		{
			bool result;
			result = false;
			return result;
		}

		public void Close()
		{
			state.Results.Close();
		}

		public ColumnInfo[] GetMetadata()
		{
			if (columns == null)
			{
				state.Events.FireTransformSchema(eventArgs);
				// If the handler leaves TransformedColumns null, the source metadata is used
				// unchanged.
				columns = ((eventArgs.TransformedColumns == null) ? state.Results.GetMetadata() : eventArgs.TransformedColumns);
			}
			return columns;
		}

		public object GetValue(int index)
		{
			object value;
			// The index follows the source column order, because the values come straight from the
			// source.
			value = currentRow.Values[index];
			return value;
		}

		public object GetValue(int index, int row)
		{
			throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.LDQUARTER), 8, 1094175147));
		}

		public int GetColumnCount()
		{
			int count;
			try
			{
				// This may fire the schema event for the first time; any exception it raises makes
				// the count 0.
				count = GetMetadata().Length;
			}
			catch (Exception)
			{
				count = 0;
			}
			return count;
		}

		public int GetRowsAffected()
		{
			int rowsAffected = state.Results.GetRowsAffected();
			return rowsAffected;
		}

		public void AddNextPageWatcher(INextPageWatcher watcher)
		{
		}

		private object[] ReadValues()
		{
			int count = state.Values.Length;
			for (int index = 0; index < count; index++)
			{
				state.Values[index] = state.Results.GetValue(index);
			}
			return state.Values;
		}

		static TransformedResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class ErrorList
		{
			internal IList<Exception> Errors;
		}

		/// <summary>
		/// Ignores both arguments and always returns the console's standard output writer.
		/// </summary>
		internal static System.IO.TextWriter ConsoleWriter(int key1, int key2)
		{
			return System.Console.Out;
		}
	}
}
