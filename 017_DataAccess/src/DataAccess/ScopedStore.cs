using global::TDS.Core;
using global::System;
using global::System.Collections;
using global::System.Text.RegularExpressions;
using global::System.Windows.Forms;
using global::System.Reflection;
using global::System.Collections.Generic;
using global::System.Threading;
using global::System.IO;
using global::System.Text;
using global::System.Data;
using global::System.Globalization;
using global::MelmeTro;
using global::MelmeTro.core;
using global::MelmeTro.core.j2cs;
using global::MelmeTro.Formatters;
using global::System.Data.Common;
using global::Community.CsharpSqlite;
using global::Community.CsharpSqlite.SQLiteClient;
using global::nsoftware.IPWorks;
using global::nsoftware.IPWorksSSH;
namespace DataAccess {
	/// <summary>
	/// Command node limited to table names matching Scope; reads and writes go through the provider
	/// context held in Cursor.
	/// </summary>
	internal sealed class ScopedStore : RecordStore {
		public string Scope;
		public ScopedStore(FeedContext owner) {
			Owner = null;
			Cursor = null;
			Scope = "SELECTCommand";
			Owner = owner;
			ConnectionString = MelmeTro.core.ConnectionOption.DecodeString(2, 1116040071, 6);
			Cursor = NullFactory.CreateNullValue();
		}

		/// <summary>
		/// The child shares Owner but takes the requested name as its Scope, so each level narrows
		/// which table names are listed.
		/// </summary>
		public override ConfigNode SelectNode(string name, bool flag) {
			object node;
			node = new ScopedStore(Owner);
			(node as ScopedStore).Scope = name;
			ScopedStore result;
			result = (ScopedStore) node;
			return result;
		}

		/// <summary>
		/// With no provider context the value is null rather than an error.
		/// </summary>
		public override string GetValue(string name, bool flag) {
			System.Collections.Generic.IEnumerable<char> value;
			if (Cursor == null)
				return null;
			value = Cursor.GetConfig().GetValue(name);
			return (string) value;
		}

		/// <summary>
		/// A null pattern falls back to "dbo.*". A name is kept only when it matches both the
		/// pattern and Scope; with pattern "dbo.*" and Scope "dbo.Orders" only that table survives.
		/// </summary>
		public override JavaVector BuildValueList(string pattern, bool flag) {
			object values;
			System.Array tableNames;
			int index;
			System.IConvertible tableName;
			if (pattern == null)
				pattern = "dbo.*";
			values = new JavaVector();
			// No provider context yields an empty list, never null.
			if (Cursor == null)
				return values as JavaVector;
			tableNames = Cursor.GetConfig().GetNames();
			for (index = 0; index < ((string[]) (object) tableNames).Length; index++) {
				tableName = ((string[]) (object) tableNames)[index];
				if (StringMatcher.Match((object) tableName as string, pattern) && StringMatcher.Match((object) tableName as string, Scope))
					ValueResultSet.AddValues<object, ArrayList>(values as JavaVector, (object) tableName as string, 989, 1004);
			}
			JavaVector result;
			result = values as JavaVector;
			return result;
		}

		public override void SetValue(string name, string value) {
			// A name equal to "dbo" after normalization also records the value in the owner's
			// result state, before it is passed on to the provider.
			if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.Normalize<string>(name, 'ˇ', '˝'), "dbo", '˩', 'ʇ'))
				Owner.ResultState.Value = value;
			if (Cursor != null)
				Cursor.GetStore().SetValue(name, value);
		}

		static ScopedStore() {
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
