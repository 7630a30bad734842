using global::System;
using global::System.Collections;
using global::System.Reflection;
using global::System.Windows.Forms;
using global::System.Collections.Generic;
using global::System.Threading;
using global::System.IO;
using global::System.Text;
using global::System.Data;
using global::System.Globalization;
using global::System.Data.Odbc;
using global::System.Data.Common;
using global::MelmeTro;
using global::MelmeTro.core;
using global::MelmeTro.core.j2cs;
namespace DataAccess {
	/// <summary>
	/// Base command node: every operation it does not support either throws an MIRORELException naming
	/// the operation or is a silent no-op, so subclasses override only what they handle.
	/// </summary>
	internal partial class RecordStore : ConfigNode {
		internal FeedContext Owner;
		internal IProviderContext Cursor;
		internal IProviderContext Command;
		internal MelmeTro.MIRORELOperation Operation;
		internal FeedContext Backup;
		public override void CopyChildrenFrom(ConfigNode source, bool deep) {
			throw new MIRORELException("CommandStatement::clone", QueryPreparationStatement.ConcatenateValues<string, string>(ConnectionOption.DecodeString(3, 1116037632, 1), ConnectionString, 660, 642));
		}

		/// <summary>
		/// Only a count of exactly one is answered, through GetValue; any other count throws, so
		/// callers cannot ask for several update commands at once.
		/// </summary>
		public override string ResolveValue(string name, bool flag, int count) {
			if (count == 1) {
				return GetValue(name, flag);
			}
			throw new MIRORELException("CommandStatement::getSingletonUpdateCommand", EvdeFen.Functions.MINUTE.ConcatenateValues<string, string, string, string>(ResponseParser.DecodeStringAlternate(6, 333534856, '\u0002'), name, MelmeTro.Formatters.toitalic.DecodeString(991537506, '¾', 0), ConnectionString, 'Ƨ', 'ƻ'));
		}

		/// <summary>
		/// Yields 1 when GetValue returns a value and 0 on null; on this base class GetValue
		/// throws, so the exception propagates instead of counting 0.
		/// </summary>
		public override int CountMatches(string name, bool flag) {
			int count;
			if (GetValue(name, flag) != null) {
				count = 1;
			} else {
				count = 0;
			}
			int result;
			result = count;
			return result;
		}

		public override string GetValue(string name, bool flag) {
			throw new MIRORELException("CommandStatement::getTableUpdateCommand", QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(6, 333535630, '\u0014'), ConnectionString, 822, 800));
		}

		/// <summary>
		/// Exceptions from GetValue are swallowed and treated like null, so a failing or
		/// unsupported lookup returns null rather than an empty vector.
		/// </summary>
		public override JavaVector FindNodes(string name, bool flag) {
			object values;
			values = new JavaVector();
			string text;
			text = null;
			try {
				text = GetValue(name, flag);
			} catch (Exception) {
			}
			if (text == null)
				return null;
			ValueResultSet.AddValues<object, ArrayList>(values as JavaVector, text, 20, 37);
			object result;
			result = values as JavaVector;
			return (JavaVector) result;
		}

		/// <summary>
		/// Only the first element is written; a null or empty vector does nothing, and a failing
		/// SetValue is ignored.
		/// </summary>
		public override void AppendValues(string name, JavaVector values) {
			if (values != null && values.Size() > 0) {
				try {
					SetValue(name, (string)values.ElementAt(0));
				} catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Failures from SetValue are discarded, so callers get no signal here; use TrySetValue to
		/// learn whether the write succeeded.
		/// </summary>
		public override void AppendValue(string name, string value) {
			try {
				SetValue(name, value);
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Returns a fresh empty list, never null, so callers can iterate without a null check.
		/// </summary>
		public override JavaVector BuildValueList(string pattern, bool flag) {
			object result;
			ArrayList list;
			list = new JavaVector();
			result = list;
			return (JavaVector) result;
		}

		public override void AddAttributeValue(string name, string value) {
		}

		public override void RemoveAttribute(string name, string value) {
		}

		/// <summary>
		/// Reports success as a bool instead of throwing; on this base class it always returns
		/// false because SetValue always throws.
		/// </summary>
		public override bool TrySetValue(string name, string value) {
			try {
				SetValue(name, value);
				return true;
			} catch (Exception) {
			}
			return false;
		}

		public override void SetValue(string name, string value) {
			throw new MIRORELException("CommandStatement::execute", QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675269789), ConnectionString, 616, 638));
		}

		public override void SetAttribute(string name, string value) {
			throw new MIRORELException("CommandStatement::insert", QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.isnumeric), 8, 1094188653), ConnectionString, 561, 551));
		}

		public override string LookupString(string name) {
			return null;
		}

		public override void ClearValues(string name) {
			throw new MIRORELException("CommandStatement::prettyPrint", QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.DecodeString(null, 2, 'l', 278986534), ConnectionString, 154, 140));
		}

		public override JavaHashtable EnsureAttributes() {
			Hashtable table;
			table = new JavaHashtable();
			JavaHashtable result;
			result = table as JavaHashtable;
			return result;
		}

		/// <summary>
		/// Appended to every error message raised above; subclasses overwrite it in their
		/// constructor.
		/// </summary>
		public string ConnectionString = "CommandStatement";

		public RecordStore() {
		}

		static RecordStore() {
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
