/*
 * Holds one column's description as a plain mutable record: a name, a ProviderHelper value kind
 * (read and written through GetView and SetView), a ColumnInfo and a list of strings. The name
 * starts empty, and the info and the list stay null until they are set.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal partial class ColumnDescriptor : IColumnDescriptor {
		public string ColumnName = "";
		public ProviderHelper.ValueKind ColumnKind = ProviderHelper.ValueKind.None;
		public EvdeFen.Sql.ColumnInfo ColumnInfo = null;
		private ItemList<string> values;
		
		public string GetName() {
			return this.ColumnName;
		}
		
		public ProviderHelper.ValueKind GetView() {
			return this.ColumnKind;
		}
		
		public EvdeFen.Sql.ColumnInfo GetInfo() {
			return ColumnInfo;
		}
		
		public ItemList<string> GetValues() {
			return this.values;
		}
		
		public void SetName(string e) {
			this.ColumnName = e;
		}
		
		public void SetView(ProviderHelper.ValueKind e) {
			this.ColumnKind = e;
		}
		
		public void SetInfo(EvdeFen.Sql.ColumnInfo e) {
			ColumnInfo = e;
		}
		
		public void SetValues(ItemList<string> e) {
			this.values = e;
		}
	}
}
