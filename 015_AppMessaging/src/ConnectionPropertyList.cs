/*
 * Turns a flat string array into a list of writable rows, one per property, whose columns are the
 * names in PropertyNames, and exposes one getter per column either by position or by the Name key.
 * Values are read row by row: with ten names, values 0 to 9 fill the first row and values 10 to 19
 * the second. Rows sort by Category and then by Name. A bad index or an unknown name throws
 * MirorelException with code SqlException.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal class ConnectionPropertyList : ItemCollectionBase<DataRow2>  {
		/// <summary>
		/// This column order fixes the layout of the flat array that the one-argument constructor
		/// expects.
		/// </summary>
		public static String[] PropertyNames = new String[] {"Name", "ShortDescription", "Type", "Values", "Default", "Category", "Required", "Value", "IsSessionProperty", "PropertyName"};
		public ConnectionPropertyList (String[] values) : this(values, ConnectionPropertyList.PropertyNames){ }
		/// <summary>
		/// The base gets an empty array, and its list is then replaced by a new ItemList before
		/// Load fills it; a later call to Load appends rows to the existing ones.
		/// </summary>
		protected internal ConnectionPropertyList (String[] values, String[] names) : base(new DataRow2[0]){
			this._list = (new ItemList<DataRow2>());
			this.Load(values, names);
		}
		public void Load (String[] values, String[] names) {
			// Null or empty input leaves the list as it is; the check on names also keeps the
			// division below from dividing by zero.
			if ((null == names) || (null == values)) return;
			if (((int) names.Length) == 0) return;
			if (((int) values.Length) == 0) return;
			// Integer division drops a trailing partial row: 25 values over 10 names gives 2 rows,
			// and the last 5 values are ignored.
			int count = ((int) values.Length) / ((int) names.Length);
			for (int row = 0; row < count; row++) {
				MirorelItemView view = new MirorelItemView(new DataRecord());
				view.SetWritable(true);
				DataRow2 item = (DataRow2) view;
				{
					int column = 0;
					while (column < ((int) names.Length)) {
						// A value rejected with MirorelException leaves that column unset, and the
						// row is still added.
						try {
							item.SetAttributeValue(names[column], values[(row * ((int) names.Length)) + column]);
						} catch (MirorelException) {
						}
						column++;
					}
				}
				this._list.Add(item);
			}
		}
		public String GetName (int index) {
			return this.GetItem(index).GetValue("Name");
		}
		/// <summary>
		/// IndexOfKey and ContainsKey hide base members with new and return the Name and Required
		/// values of the row found by key, not a position or a boolean.
		/// </summary>
		public new String IndexOfKey (String key) {
			return this.GetByKey(key).GetValue("Name");
		}
		public String GetShortDescription (int index) {
			return this.GetItem(index).GetValue("ShortDescription");
		}
		public String GetShortDescription (String key) {
			return this.GetByKey(key).GetValue("ShortDescription");
		}
		public String GetDataType (int index) {
			return this.GetItem(index).GetValue("Type");
		}
		public String GetDataType (String key) {
			return this.GetByKey(key).GetValue("Type");
		}
		public String GetValues (int index) {
			return this.GetItem(index).GetValue("Values");
		}
		public String GetValues (String key) {
			return this.GetByKey(key).GetValue("Values");
		}
		public String GetDefault (int index) {
			return this.GetItem(index).GetValue("Default");
		}
		public String GetDefault (String key) {
			return this.GetByKey(key).GetValue("Default");
		}
		public String GetCategory (int index) {
			return this.GetItem(index).GetValue("Category");
		}
		public String GetCategory (String key) {
			return this.GetByKey(key).GetValue("Category");
		}
		/// <summary>
		/// Add reads the Required column of the row at index and inserts nothing.
		/// </summary>
		public String Add (int index) {
			return this.GetItem(index).GetValue("Required");
		}
		public new String ContainsKey (String key) {
			return this.GetByKey(key).GetValue("Required");
		}
		public String GetValue (int index) {
			return this.GetItem(index).GetValue("Value");
		}
		public String GetValue (String key) {
			return this.GetByKey(key).GetValue("Value");
		}
		public String GetIsSessionProperty (int index) {
			return this.GetItem(index).GetValue("IsSessionProperty");
		}
		public String GetIsSessionProperty (String key) {
			return this.GetByKey(key).GetValue("IsSessionProperty");
		}
		public String GetPropertyName (int index) {
			return this.GetItem(index).GetValue("PropertyName");
		}
		public String GetPropertyName (String key) {
			return this.GetByKey(key).GetValue("PropertyName");
		}
		/// <summary>
		/// Category decides first and Name only breaks ties. A MirorelException keeps the last
		/// result computed, and a null row on either side compares as equal.
		/// </summary>
		public override int CompareItems (DataRow2 left, DataRow2 right) {
			if ((null != left) && (null != right)) {
				String[] keys = new String[] {"Category", "Name"};
				int result = 0;
				try {
					{
						int index = 0;
						while (index < keys.Length) {
							String leftValue = left.GetValue(keys[index]);
							String rightValue = right.GetValue(keys[index]);
							result = leftValue.CompareTo(rightValue);
							if (0 != result) break;
							index++;
						}
					}
				} catch (MirorelException) {
				}
				return result;
			}
			return 0;
		}
		/// <summary>
		/// Name is the key that GetByKey matches on; a row that cannot supply it gets the empty
		/// key.
		/// </summary>
		protected internal override String GetKey (DataRow2 item) {
			try {
				return item.GetValue("Name");
			} catch (MirorelException) {
			}
			return "";
		}
		protected internal override void ThrowIndexOutOfRange (int index) {
			throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid porperty index [{0}].", new object[] {index}));
		}
		protected internal override void ThrowKeyNotFound (String key) {
			throw new MirorelException("SqlException", ErrorFactory2.Format("Invalid property name '{0}'.", new object[] {key}));
		}
	}
}
