namespace App.Messaging {
	using EvdeFen.Sql;

		/// <summary>
		/// Builds and copies writable record views over DataRecord storage, so callers get rows
		/// they can modify.
		/// </summary>
		internal class RecordFactory {
			public static DataRow2 CreateEmptyRecord() {
				MirorelItemView view = new MirorelItemView(new DataRecord());

                view.SetWritable(true);

                return view;
			}

			/// <summary>
			/// The source must be an MirorelItemView, or the cast throws. The copy has its own
			/// DataRecord, so edits to the result do not reach the source.
			/// </summary>
			public static DataRow2 CloneRecord(DataRow2 source) {
				DataRecord copy = new DataRecord();
				DataRecord original = ((MirorelItemView)source).GetData();

                copy.CopyFrom(original, true);

                MirorelItemView view = new MirorelItemView(copy);

                view.SetWritable(true);

                return view;
			}


			/// <summary>
			/// Each element is cast to DataRow2 in index order. An empty source gives an empty
			/// list.
			/// </summary>
			public static ItemList<DataRow2> ToRecordList(ObjectList3 source) {
				ItemList<DataRow2> records = new ItemList<DataRow2>();

                for (int index = 0; index < source.Size(); index++) {
					records.Add((DataRow2)source.Get(index));
				}

                return records;
			}
		}
}
