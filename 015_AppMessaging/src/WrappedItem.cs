/*
 * Presents a CommandParameter as a DataRecord: reads go to ResolveItem, writes go to
 * ToDisplayString, and each name holds at most one value. Operations with no counterpart throw, do
 * nothing or return empty results.
 */
namespace App.Messaging {
	internal sealed class WrappedItem : DataRecord {
		internal CommandParameter parameter;
		/// <summary>
		/// Used only in error messages; the constructor replaces this default with the parameter's
		/// query name.
		/// </summary>
		public string itemName = "_dyntemp";
		public WrappedItem(CommandParameter parameter) {
			this.parameter = parameter;
			itemName = parameter.GetQueryName();
		}
		public override void CopyFrom(DataRecord record, bool overwrite) {
			throw new MirorelException("mirorel:item", "CopyFrom operation is not supported by " + itemName);
		}
		/// <summary>
		/// Indexes are 1-based and only index 1 exists.
		/// </summary>
		public override string GetValueAt(string name, bool ignoreCase, int index) {
			if (index == 1) {
				return parameter.ResolveItem(name);
			}
			
			throw new MirorelException("mirorel:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + itemName);
		}
		/// <summary>
		/// 1 when the name resolves to a non-null value, otherwise 0.
		/// </summary>
		public override int CountValues(string name, bool ignoreCase) {
			int count = 0;
			if (parameter.ResolveItem(name) != null) {
				count = 1;
			}
			
			return count;
		}
		public override string GetValue(string name, bool ignoreCase) {
			return parameter.ResolveItem(name);
		}
		public override ObjectList3 GetValues(string name, bool ignoreCase) {
			ObjectList3 values = new ObjectList3();
			string value = null;
			// An MirorelException from lookup becomes an empty list, so enumeration skips unknown
			// names without failing.
			try {
				value = parameter.ResolveItem(name);
			}  catch (MirorelException) {
			}
			
			if (value != null) {
				values.Add(value);
			}
			
			return values;
		}
		/// <summary>
		/// Only the first value is written; failures are ignored.
		/// </summary>
		public override void SetValues(string name, ObjectList3 values) {
			if (values != null && values.Size() > 0) {
				try {
					parameter.ToDisplayString(name, (string)values.Get(0));
				} catch (MirorelException) {
				}
				
			}
			
		}
		/// <summary>
		/// The three write variants differ only on failure: SetValue ignores it, TrySetValue
		/// reports it as false, and SetValueStrict lets the exception propagate.
		/// </summary>
		public override void SetValue(string name, string value) {
			try {
				parameter.ToDisplayString(name, value);
			} catch (MirorelException) {
			}
			
		}
		/// <summary>
		/// recursive is ignored. A null pattern becomes '*', and each name from GetItemNames is
		/// kept when ContainsIgnoreCase matches it against the pattern.
		/// </summary>
		public override ObjectList3 FindNames(string pattern, bool recursive) {
			if (pattern == null) {
				pattern = "*";
			}
			
			string[] names = parameter.GetItemNames();
			ObjectList3 result = new ObjectList3();
			for (int z = 0; z < names.Length; z++) {
				string name = names[z];
				if (MirorelHelpers.ContainsIgnoreCase(name, pattern)) {
					result.Add(name);
				}
				
			}
			
			return result;
		}
		/// <summary>
		/// ClearValue and RemoveValue have no effect here.
		/// </summary>
		public override void ClearValue(string name, string value) {
		}
		public override void RemoveValue(string name, string value) {
		}
		public override bool TrySetValue(string name, string value) {
			try {
				parameter.ToDisplayString(name, value);
				return true;
			}  catch (MirorelException) {
				return false;
			}
			
		}
		public override void SetValueStrict(string name, string value) {
			parameter.ToDisplayString(name, value);
		}
		public override void AppendAttribute(string name, string value) {
			throw new MirorelException("mirorel:item", "appendAttr operation is not supported by " + itemName);
		}
		public override string GetRawValue(string name) {
			return null;
		}
		/// <summary>
		/// Clears by passing null as the new value for the name.
		/// </summary>
		public override void ClearAttribute(string name) {
			parameter.ToDisplayString(name, null);
		}
		public override PropertyMap CreateCollection() {
			return new PropertyMap();
		}
	}
}
