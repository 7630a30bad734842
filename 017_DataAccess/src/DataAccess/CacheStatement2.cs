using System;
using System.Data.Common;

namespace DataAccess
{
	internal sealed class CacheStatement2 : ICloneable
	{
		private int _position;

		private EvdeFen.Sql.SqlCacheStatement.bk _cacheRowSet;

		public CacheStatement2(string name, string text, int position, string suffix)
		{
			// All three buffers are created before anything is stored, because every getter and
			// setter reads them without a null check.
			this._cacheRowSet = new EvdeFen.Sql.SqlCacheStatement.bk();
			this._cacheRowSet.Ⴀ = new ByteBuffer6();
			this._cacheRowSet.Ⴅ = new ByteBuffer6();
			this._cacheRowSet.Ⴈ = new ByteBuffer6();
			this._position = position;
			this._cacheRowSet.Ⴀ.AppendText(text);
			this._cacheRowSet.Ⴅ.AppendText(name);
			this._cacheRowSet.Ⴈ.AppendText(suffix);
		}

		public CacheStatement2()
		{
			this._cacheRowSet = new EvdeFen.Sql.SqlCacheStatement.bk();
			this._cacheRowSet.Ⴀ = new ByteBuffer6();
			this._cacheRowSet.Ⴅ = new ByteBuffer6();
			this._cacheRowSet.Ⴈ = new ByteBuffer6();
			// Reset sets position to zero, fills the text buffer with a fixed value and empties
			// the name and suffix buffers.
			this.Reset();
		}

		public void Reset()
		{
			this._position = 0;
			this._cacheRowSet.Ⴀ.AppendText(ResponseParser.DecodeStringAlternate(0, 333515552, '\n'));
			this._cacheRowSet.Ⴅ.Clear();
			this._cacheRowSet.Ⴈ.Clear();
		}

		public int GetPosition()
		{
			return this._position;
		}

		public string GetText()
		{
			// The "as" cast yields null when the buffer holds a non-string, while GetName's direct
			// cast throws instead.
			return this._cacheRowSet.Ⴀ.GetText() as string;
		}

		public void SetPosition(int position)
		{
			this._position = position;
		}

		public void SetText(string text)
		{
			this._cacheRowSet.Ⴀ.AppendText(text);
		}

		public string GetName()
		{
			return (string)this._cacheRowSet.Ⴅ.GetText();
		}

		public void SetName(string name)
		{
			this._cacheRowSet.Ⴅ.AppendText(name);
		}

		public string GetSuffix()
		{
			return this._cacheRowSet.Ⴈ.GetText() as string;
		}

		public void SetSuffix(string suffix)
		{
			this._cacheRowSet.Ⴈ.AppendText(suffix);
		}

		public object Clone()
		{
			// Rebuilds through the four-argument constructor, so the copy gets three new buffers
			// instead of sharing this instance's ones; only the stored values carry over.
			return new CacheStatement2(
				this._cacheRowSet.Ⴅ.GetText(),
				this._cacheRowSet.Ⴀ.GetText(),
				this._position,
				this._cacheRowSet.Ⴈ.GetText()
			);
		}

		static CacheStatement2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static bool ReadNext<T0>(T0 dataReader, char key, int salt) where T0 : DbDataReader
		{
			// Reads only when salt XOR key equals 24; any other pair returns false without
			// advancing the reader.
			if ((salt ^ key) - 24 == 0)
			{
				return dataReader.Read();
			}
			return false;
		}
	}
}
