/*
 * Holds a statement's text, name and suffix in three ByteBuffer6 parts, plus an integer position,
 * and offers getters and setters for each part. Clone builds a new instance from the current part
 * texts and position. Reset sets the position to zero, clears the name and suffix, and appends a
 * fixed value to the text. ReadNext advances a data reader only when its key and salt pass a
 * check.
 */
using System;
using System.Data.Common;

namespace DataAccess
{
	internal sealed class CacheStatement2 : ICloneable
	{
		private int _position;

		private EvdeFen.Sql.SqlCacheStatement.CacheStatementParts _cacheRowSet;

		public CacheStatement2(string name, string text, int position, string suffix)
		{
			this._cacheRowSet = new EvdeFen.Sql.SqlCacheStatement.CacheStatementParts();
			this._cacheRowSet.Text = new ByteBuffer6();
			this._cacheRowSet.Name = new ByteBuffer6();
			this._cacheRowSet.Suffix = new ByteBuffer6();
			this._position = position;
			this._cacheRowSet.Text.AppendText(text);
			this._cacheRowSet.Name.AppendText(name);
			this._cacheRowSet.Suffix.AppendText(suffix);
		}

		public CacheStatement2()
		{
			this._cacheRowSet = new EvdeFen.Sql.SqlCacheStatement.CacheStatementParts();
			this._cacheRowSet.Text = new ByteBuffer6();
			this._cacheRowSet.Name = new ByteBuffer6();
			this._cacheRowSet.Suffix = new ByteBuffer6();
			// Reset must run after the three buffers are created above, because it calls Clear and
			// AppendText on them.
			this.Reset();
		}

		public void Reset()
		{
			this._position = 0;
			this._cacheRowSet.Text.AppendText(ResponseParser.DecodeStringAlternate(0, 333515552, '\n'));
			this._cacheRowSet.Name.Clear();
			this._cacheRowSet.Suffix.Clear();
		}

		public int GetPosition()
		{
			return this._position;
		}

		public string GetText()
		{
			// The as cast gives null when the buffer's text is not a string, while GetName's
			// direct cast would throw in that case.
			return this._cacheRowSet.Text.GetText() as string;
		}

		public void SetPosition(int position)
		{
			this._position = position;
		}

		public void SetText(string text)
		{
			this._cacheRowSet.Text.AppendText(text);
		}

		public string GetName()
		{
			return (string)this._cacheRowSet.Name.GetText();
		}

		public void SetName(string name)
		{
			this._cacheRowSet.Name.AppendText(name);
		}

		public string GetSuffix()
		{
			return this._cacheRowSet.Suffix.GetText() as string;
		}

		public void SetSuffix(string suffix)
		{
			this._cacheRowSet.Suffix.AppendText(suffix);
		}

		public object Clone()
		{
			return new CacheStatement2(
				this._cacheRowSet.Name.GetText(),
				this._cacheRowSet.Text.GetText(),
				this._position,
				this._cacheRowSet.Suffix.GetText()
			);
		}

		static CacheStatement2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Read is called only when salt XOR key equals 24. For example, key 'A' (65) with salt 89
		/// gives 24. Any other pair returns false and leaves the reader where it is.
		/// </summary>
		internal static bool ReadNext<T0>(T0 dataReader, char key, int salt) where T0 : DbDataReader
		{
			if ((salt ^ key) - 24 == 0)
			{
				return dataReader.Read();
			}
			return false;
		}
	}
}
