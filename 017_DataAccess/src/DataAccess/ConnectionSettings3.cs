using System;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// The settings and state of one script request (FeedContext.ResultState): the proxy and
	/// connection values set by the engine, the request's name (Token), the open pages and the
	/// named queries.
	/// </summary>
	internal sealed class ConnectionSettings3
	{
		public string Token = null;
		public string Mode = null;
		public string Password = null;
		public string Encoding = null;
		public string LogPath = null;
		public string ErrorMessage = null;
		public string WarningMessage = null;
		public string TempDirectory = null;
		public string SourceFile = null;
		public string Collation = null;
		public string Locale = null;
		public string AppPath = null;
		public string ServiceName = null;
		public string LogCategory = null;
		public string RequestParams = null;
		public string Setting1 = null;
		public string Setting2 = null;
		public string Setting3 = null;
		public string Setting4 = null;
		public string Setting5 = null;
		public string Setting6 = null;
		public string Setting7 = null;
		public string Schema = null;
		public string Value = null;
		public int OptionFlags = -1;
		public int RetryCount = -1;
		public bool ReadOnly = false;
		/// <summary>The names of the special items set on the request.</summary>
		public JavaVector Items = new JavaVector();
		/// <summary>The pages open now; the top is the current one.</summary>
		public PageStack Scopes = new PageStack();
		/// <summary>The queries of the request by name.</summary>
		public JavaHashtable Queries = new JavaHashtable();
		public string avs = null;
		public object ClosingBytes = null;
		public bool avu = false;
		public object ColumnWidth = null;
		public bool CopyRows = false;
		public string ResultHeader = null;
		public bool UseTransactions = false;
		public string Format = null;
		public string Ⴍ = null;
		public string RootPath = null;

		public PageStack Pages { get { return this.Scopes; } }
		public PageStack Options { get { return this.Scopes; } }
		public JavaHashtable Properties { get { return this.Queries; } }

		/// <summary>
		/// A copy of source; the copy gets its own item list with the same names, the pages and
		/// queries are shared.
		/// </summary>
		public static ConnectionSettings3 Duplicate(ConnectionSettings3 source)
		{
			ConnectionSettings3 copy = (ConnectionSettings3)source.MemberwiseClone();
			copy.Items = new JavaVector();
			for (int index = 0; index < source.Items.Size(); index++)
				copy.Items.AddElement(source.Items.Get(index));
			return copy;
		}

		/// <summary>A stack of pages.</summary>
		internal sealed class PageStack
		{
			private JavaArrayList items = new JavaArrayList();

			public void Push(object value)
			{
				this.items.Add(value);
			}

			public object Pop()
			{
				if (this.items.Count == 0)
					return null;
				object value = this.items[this.items.Count - 1];
				this.items.RemoveAt(this.items.Count - 1);
				return value;
			}

			public object Peek()
			{
				return this.items.Count == 0 ? null : this.items[this.items.Count - 1];
			}

			public object GetValue()
			{
				return this.Peek();
			}

			/// <summary>The first entry pushed (the root script's directory).</summary>
			public object GetRootPath()
			{
				return this.items.Count == 0 ? null : this.items[0];
			}

			public int Size()
			{
				return this.items.Count;
			}

			public int Count()
			{
				return this.items.Count;
			}

			public int GetDepth()
			{
				return this.items.Count;
			}
		}
	}
}
