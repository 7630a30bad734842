/*
 * Keeps a list of connection settings and rows tied to a current node in a tree, and lets callers
 * move that node with path strings. TryLoad and IsValid both resolve a path through FindCursor;
 * only IsValid commits the match, pointing ItemList and Rows at that node's collections.
 * ProcessToken turns a rejected path into a ProtocolException. Reads of items, key and value fall
 * back to the base list or decoded default strings when no node is selected.
 */
namespace DataAccess {

internal sealed partial class EntityEncoder : DataSourceSettings {

	internal string GetValueAt(int a) {
		string c;
		// After IsValid has selected a node, ItemList is that node's value list, so the same index
		// reads a different collection.
		ConnectionSetting b = (ConnectionSetting) ItemList.ElementAt(a);
		c = (string) b.GetDescription();
		return c;
	}

	public void ParseLine(string a) {
		SplitFields(a);
	}

	public void Rewind() {
		ResetCursor();
	}

	public void EnableBuffering(bool a) {
		if(a) {
			// Enabling again replaces any existing buffer, so earlier contents are dropped.
			BodyBuffer = new MelmeTro.core.j2cs.ByteBuffer(65536);
		} else {
			BodyBuffer = null;
		}
	}

	public bool IsBuffering() {
		bool b;
				
		b = BodyBuffer != null;
		return b;
	}

	public MelmeTro.core.j2cs.JavaVector GetItems() {
		// With no node selected, callers get the base item list instead.
		if (Cursor == null) {
			return ItemList;
		}
		return Cursor.values;
	}

	internal void AddItem(string a, string b, string c, string d) {
		MelmeTro.core.ValueResultSet.AddElement<object, System.Collections.ArrayList>(ItemList, new ConnectionSetting(a, b, c, d), 665, 680);
	}

	public int GetRowCount() {
		int b;
				
		int a = Rows.Size();
		 b = a;
		return b;
	}

	public void SetEnabled(bool a) {
		hasPendingData = a;
		// Disabling leaves state.IsClosed as it was; only enabling changes it.
		if (a) {
			state.IsClosed = true;
		}
	}

	public int GetPosition() {
		int b;
				
		int a = Position;
		 b = a;
		return b;
	}

	public void SplitFields(string a) {
		int b = execmodel.ExistsExecutor.GetLength<string>(a, 'ȇ', 'ȳ');
		// Characters are appended one at a time, in order, through AppendChar.
		for (int c = 0; c < b; c++) {
			this.AppendChar(EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, c, '̍', 867));
		}
	}

	public void ResetCursor() {
		// The segment is flushed and the state reset before the path is reassigned, so the new
		// path is not cleared by ResetState.
		this.FlushSegment(0);
		this.ResetState();
		state.Path = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ã');
		TryLoad(null);
	}

	public string ReadString(int a, int b) {
		return ByteConverter.SubstringBuffer(BodyBuffer, a, b) as string;
	}

	public string ReadCurrentValue() {
		if (Cursor != null) {
			return Cursor.GetLabel() as string;
		}
		return ResponseParser.DecodeStringAlternate(0, 333513042, '\0');
	}

	public string ReadCurrentKey() {
		if (Cursor != null) {
			return (string) ObjectHelper.GetValueOr<object>(Cursor.buffer, 6, '1');
		}
		return ResponseParser.DecodeStringAlternate(6, 333513044, 'R');
	}

	public bool TryLoad(string a) {
		// Only checks whether the path resolves; unlike IsValid, it never changes Cursor, ItemList
		// or Rows.
		if (a == null) {
			return false;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(1, 333513043, '²'), 'ƣ', 'Ǎ')) {
			return false;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(ParameterSet), 8, 1094158630), '˩', 'ʇ')) {
			return false;
		}
		if (ActiveCursor == null) {
			return false;
		}
		return this.FindCursor(a) != null;
	}

	public TreeNode FindCursor(string a) {
		bool b = false;
		// A leading prefix marks the path as starting from the root: the first character is
		// dropped and resolution starts at ActiveCursor.
		if (StringMatcher3.StartsWith<string, string>(a, ResponseParser.DecodeStringAlternate(2, 333515554, '\u0090'), 'ă', 'ţ')) {
			b = true;
			a = MelmeTro.core.j2cs.Converter.GetSubstring(a, 1);
		}
		TreeNode c;
		// Paths without the prefix start from the current node when one is selected.
		if (!b && Cursor != null) {
			c = Cursor;
		} else {
			c = ActiveCursor;
		}
		StringEnumeration d = new StringEnumeration(a, ResponseParser.DecodeStringAlternate(2, 333515554, '\u0095'));
		// A path with no segments returns the start node itself, which may be null.
		if (d.HasPendingElement()) {
			if (c == null) {
				return null;
			}
			c = c.ResolvePath(d, b);
		}
		return c;
	}

	public void ProcessToken(string a) {
		if (a == null) {
			return;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(5, 333513047, '('), 'Y', '7')) {
			return;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IGroupValue), 3, 1094158637), 'ǘ', 'ƶ')) {
			return;
		}
		// Null and the two excluded values return quietly; any other path that fails to resolve
		// throws code 207.
		if (!IsValid(a)) {
			throw new ProtocolException(207, ReturnValueCommand.DecodeTableEntry(1079389921, 15, 3, 12L));
		}
	}

	public bool IsValid(string a) {
		if (a == null) {
			return false;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(2, 333513040, '¾'), '\u0018', 'v')) {
			return false;
		}
		if (SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConditionalFormula), 2, 1094158636), '\u0080', 'î')) {
			return false;
		}
		// Unlike TryLoad, which returns false here, a missing root throws code 210.
		if (ActiveCursor == null) {
			throw new ProtocolException(210, nsoftware.IPWorks.ECertMgr.DecodeString(10, 0, 675274704));
		}
		TreeNode d = this.FindCursor(a);
		if (d == null) {
			return false;
		}
		// Items and rows are switched together so they always come from the same node.
		Cursor = d;
		ItemList = Cursor.values;
		Rows = Cursor.entries;
		// The stored path follows the selection only while isEnabled is set.
		if (isEnabled) {
			state.Path = d.GetQualifiedName();
		}
		return true;
	}

	public void Record(string a) {
		MelmeTro.core.ValueResultSet.AddElement<object, System.Collections.ArrayList>(state.Tokens, a, 739, 722);
	}

	protected internal bool IsWhitespace(char a) {
		if (a == ' ' || a == '\t' || a == '\n' || a == '\r' || a == '\f') {
			return true;
		}
		// currentName supplies extra characters that also count as whitespace.
		return Sha256Variant.IndexOfChar<string>(currentName, a, 830, 840) != -1;
	}

	protected internal bool IsNameChar(char a) {
		if (this.IsNameStartChar(a)) {
			return true;
		}
		if (a == '-' || a == '.') {
			return true;
		}
		if (a >= '0' && a <= '9') {
			return true;
		}
		if (a == '\u00B7') {
			return true;
		}
		// The ranges cover combining marks and the two tie characters.
		if (a >= '\u0300' && a <= '\u036F') {
			return true;
		}
		if (a >= '\u203F' && a <= '\u2040') {
			return true;
		}
		// state.Label supplies extra characters that also count as name characters.
		return Sha256Variant.IndexOfChar<string>(state.Label, a, 506, 396) != -1;
	}
}
}
