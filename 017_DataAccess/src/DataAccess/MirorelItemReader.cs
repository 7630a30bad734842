using System;


using System.Text;




using MelmeTro;

using MelmeTro.core;

using MelmeTro.core.j2cs;

using EvdeFen.Functions;

using MelmeTro.Formatters;

using System.Collections;

using System.IO;




namespace DataAccess

{
    internal sealed partial class MirorelItemReader : ConnectedResultSet

    {



        /// <summary>

        /// Sets the items enumerated by the results set.

        /// </summary>

        /// <param name="items">The items.</param>

        public void Attach(MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem> items)

        {

            // Bindings are cleared and rebuilt from the new rows, because index lookups depend on
            // the key index of the first row.
            context.Rows = items;

            bindings = null;



            BuildMetadata();

            context.LastRow = -1;

            base.rowValues = null;



            position = -1;

        }



        /// <summary>

        /// Gets the size of the results set.

        /// </summary>

        /// <returns>The size of the results set.</returns>

        public int GetItemCount()

        {

            if (context.Rows == null)

                return 0;

            return context.Rows.Size();

        }



        /// <summary>

        /// Makes a copy of the state of the instance.

        /// </summary>

        /// <returns>The copy of the state of the instance.</returns>

        public object SaveState()

        {

            ReaderSnapshot snapshot;

            snapshot = new ReaderSnapshot();

            // The snapshot holds references to the bindings and row list, not copies; changing the
            // rows afterwards also changes what a restore brings back.
            snapshot.Bindings = bindings;

            snapshot.Rows = context.Rows;

            return snapshot;

        }



        /// <summary>

        /// Restores the instance from a copy of its state.

        /// </summary>

        /// <param name="state">The copy of the state of the instance.</param>

        public void RestoreState(object state)

        {

            ReaderSnapshot snapshot;



            snapshot = (ReaderSnapshot) state;

            bindings = snapshot.Bindings;

            context.Rows = (MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>)snapshot.Rows;



            // RestoreState casts the state directly, so passing an object that is not a snapshot
            // throws an invalid cast.
            position = -1; // reset position so the client can enumerate again from the very first row

        }



        /// <summary>

        /// Moves the current position to the previous row in the results set.

        /// </summary>

        /// <returns>True if the position is set to the previous row; false, otherwise.</returns>

        public override bool Previous()

        {

            if (context.Rows == null || position <= 0)

                return false;



            position--;

            return true;

        }



        /// <summary>

        /// Moves the current position to the next row in the result set.

        /// </summary>

        /// <returns>True if the position is set to the next row; false, otherwise.</returns>

        public override bool Next()

        {

            if (base.logger != null)

            {

                int size = context.Rows == null ? 0 : context.Rows.Size();

                base.logger.Log(6, ResponseParser.DecodeStringAlternate(5, 333513047, '\u009E'), "fetching next row {0} of {1}".Fmt(position + 1, size));

            }



            // Next stops on the last row and leaves the position there; it never moves past the
            // end.
            if (context.Rows == null || position >= context.Rows.Size() - 1)

                return false;



            position++;

            return true;

        }



        /// <summary>

        /// Positions the cursor in the result set to the specified row.

        /// </summary>

        /// <param name="row">The row to position the cursor to.</param>

        /// <returns>True if the cursor is moved to the specified row; false, otherwise.</returns>

        public override bool Absolute(int row)

        {

            // -1 is accepted so the cursor can be put back before the first row. A null row list
            // throws here, unlike Next and Previous.
            if (row < -1 || row >= context.Rows.Size())

            {

                throw new MIRORELException("Msg_CommandRowIndexOnOfRangeEx", CoreProviderExceptions.LocalizedMessage("Msg_CommandRowIndexOnOfRangeEx", new object[] { 0, context.Rows.Size() }));

            }



            position = row;

            return true;

        }



        /// <summary>

        /// Closes the results set.

        /// </summary>

        public override void Close()

        {

            bindings = null;

            context.Rows = null;

            position = -1;

            context.CurrentItem = null;

            // The stream and the binary cache are released before the base close, so cached bytes
            // do not outlive the result set.
            ReleaseStream();

            base.Close();

        }



        /// <summary>

        /// Returns the current position in the results set.

        /// </summary>

        /// <returns>The current position in the results set.</returns>

        public override int GetRecordCount()

        {

            // This returns the cursor position, not the number of rows, and it is -1 before the
            // first row.
            return position;

        }





        /// <summary>

        /// Returns the metadata.

        /// </summary>

        /// <returns>An array containing the following information for each column.</returns>

        public override EvdeFen.Sql.ColumnInfo[] GetMetadata()

        {

            return columns;

        }



        /// <summary>

        /// Returns the value of a given column designated by column number within the current row.

        /// </summary>

        /// <param name="columnIndex">The column number.</param>

        /// <param name="dataType">The jdbc type of the column.</param>

        /// <returns>The Object holding the column value.</returns>

        public override object GetValue(int columnIndex, int dataType)

        {

            return ReadValue(columnIndex, dataType, -1);

        }



        /// <summary>

        /// Returns the value of a given column designated by the column number within the current row. The data type will be recognized on its own.

        /// </summary>

        /// <param name="columnIndex">The column number.</param>

        /// <returns>The Object holding the column value.</returns>

        public override object GetValue(int columnIndex)

        {

            return ReadValue(columnIndex, -99, -1);

        }



        private object ReadValue(int columnIndex, int dataType, int length)

        {

            EvdeFen.Sql.ColumnInfo column;



            // -1 is the position before the first row, set by Attach, RestoreState and Close;
            // reading there throws instead of returning a value.
            if (position == -1)

            {

                throw new MIRORELException("Msg_EmptyResultSet", CoreProviderExceptions.LocalizedMessage("Msg_EmptyResultSet", new object[0]));

            }



            if (context.Rows == null)

            {

                return null;

            }



            column = null;



            // -99 means the type is not given by the caller and is taken from the column metadata.
            if (dataType == -99)

            {

                column = columns[columnIndex];

                dataType = column.GetDataType();

            }



            switch (dataType)

            {

                case 7:

                case 8:

                case 15:

                    // For types 7, 8 and 15 with no explicit length, the column scale is passed to
                    // the converter as the length.
                    if (length == -1)

                    {

                        if (column == null)

                            column = columns[columnIndex];



                        length = column.GetScale();

                    }

                    break;

            }



            ColumnBinding binding = null;

            Object result = null;



            binding = bindings[columnIndex];



            int k = binding.Index;

            Object value = null;



            if (k == -2) // the parameter is read from the current item

            {

                return context.CurrentItem.GetAttr(binding.Handler.Prefix);

            }



            Object row = context.Rows.Get(position);

            if (!(row is MelmeTro.MIRORELItem))

            {

                return null;

            }



            // A non-negative index reads the row's value list by position; an index past the end
            // of that list leaves the value null rather than failing, so short rows convert as
            // null.
            if (k > -1)

            {

                ArrayList values = ((VectorMirorelItem)(object)row).GetValues() as ArrayList;

                if (values.Count > k)

                {

                    value = (string)values[k];

                }

            }

            else if (!((MelmeTro.MIRORELItem)row).IsVectorItem())

            {

                value = ((VectorMirorelItem)(object)row).GetVectorItem().FindValue(binding.Handler, true);

            }



            if (column == null)

                column = columns[columnIndex];



            // Only character columns whose binary subtype is 3 are streamed. When no binary
            // operation is configured, the column falls through to the normal conversion of its
            // string value.
            if (dataType == 1 && column.GetDataType() == 1 && column.GetBinaryDataType() == 3)

            {

                MelmeTro.core.IBinaryDataOperation operation = GetBinaryDataOperation();



                if (operation != null)

                    return ReadBinaryValue(operation, column, columnIndex, value as string);

            }



            try { result = context.Converters[columnIndex].Convert(value as string, dataType, length); }



            catch (Exception ex)

            {

                string msg;

                msg = "Value cannot be converted to {0}[{1}]: '{2}'".Fmt(column.GetColumnName(), columnIndex, Utilities.GetExceptionMessage(ex));

                // Conversion failures for types listed in ignoredTypes are logged and yield null.
                // Any other type aborts the read with the original exception attached.
                if (IsMismatchIgnored(dataType))

                {

                    if (base.logger != null)

                        base.logger.Log(0, ResponseParser.DecodeStringAlternate(6, 333513044, '\u0006'), msg);



                    result = null;

                }

                else

                    throw new MIRORELException("Operation is aborted", msg, ex);

            }



            return result;

        }







        /// <summary>

        /// Builds an instance metadata information.

        /// </summary>

        private void BuildMetadata()

        {

            Hashtable keyIndex = null;



            // The key index is taken only from the first row when it is a vector item. All rows
            // are assumed to share that layout, and an empty or null row list leaves every binding
            // without an index.
            if (context.Rows != null && context.Rows.Size() > 0 && ((VectorMirorelItem)(object)context.Rows.Get(0)).IsVectorItem())

            {

                keyIndex = ((VectorMirorelItem)(object)context.Rows.Get(0)).GetKeyIndex() as Hashtable;

            }



            if (context.Parameters == null)

            {

                bindings = new ColumnBinding[0];

                return;

            }





            bindings = new ColumnBinding[context.Parameters.Size()];



            ColumnBinding binding;

            EvdeFen.Sql.SqlColumnMeta meta;

            string name;



            for (int i = 0; i < context.Parameters.Size(); i++)

            {

                binding = new ColumnBinding();

                meta = (EvdeFen.Sql.SqlColumnMeta)context.Parameters.Get(i).GetMetadata();



                if (!Utilities.IsNullOrEmpty(meta.ExtensionType))

                {

                    // procedure call has been extended and contains more parameters

                    binding.Index = -2;

                    binding.Handler = ConfigParser.FindHandler(meta.OriginalName);

                }

                else if (keyIndex != null && meta.OriginalName != null)

                {

                    string key;



                    // The unqualified name is the key when original names are requested, when
                    // qualified names are off, or for formula columns. Otherwise the key is the
                    // table (or alias, before initialization) joined to the name with a dot, for
                    // example "T.COL".
                    if (context.UseOriginalNames || !useQualifiedNames || meta.Formula != null)

                    {

                        key = Utilities.GetValidAttrName(meta.OriginalName);

                    }

                    else

                    {

                        string t;

                        if (isInitialized)

                            t = meta.GetInfo().GetTableName();

                        else

                            t = meta.GetInfo().GetTableAlias();



                        key = Utilities.GetValidAttrName("{0}.{1}".Fmt(t, meta.OriginalName));

                    }



                    object val = null;



                    // If the qualified key is not found, the plain original name is tried before
                    // falling back to a lookup by name.
                    if (keyIndex.ContainsKey(key))

                        val = keyIndex[key];

                    else if (keyIndex.ContainsKey(meta.OriginalName))

                        val = keyIndex[meta.OriginalName];



                    if (val != null)

                    {

                        binding.Index = (int) val;

                    }

                    else

                    {

                        binding.Index = -1;

                    }

                }

                else

                {

                    binding.Index = -1; // the parameter is looked up by its name



                    if (useQualifiedNames)

                    {

                        string t = meta.GetInfo().GetTableName();



                        if (t != null)

                            name = "{0}.{1}".Fmt(t, meta.OriginalName);

                        else if (context.Table != null)

                            name = "{0}.{1}".Fmt(context.Table.GetName(), meta.OriginalName);

                        else

                            name = meta.OriginalName;

                    }

                    else

                    {

                        name = meta.OriginalName;

                    }



                    if (name != null)

                    {

                        name = Utilities.GetValidAttrName(name, true);



                        if (meta != null)

                        {

                            binding.Handler = ConfigParser.FindHandler(name);



                            if (binding.Handler == null)

                            {

                                // When no handler matches the qualified name, the original name
                                // itself is normalized and stored back into the metadata, then
                                // tried again.
                                meta.OriginalName = Utilities.GetValidAttrName(meta.OriginalName);

                                binding.Handler = ConfigParser.FindHandler(meta.OriginalName);

                            }

                        }

                    }

                }



                bindings[i] = binding;

            }

        }



        /// <summary>

        /// Returns true if the current datatype/value mismatch should be ignored.

        /// </summary>

        /// <param name="dataType">The parameter type.</param>

        /// <returns>True if the current datatype/value mismatch should be ignored.</returns>

        private bool IsMismatchIgnored(int dataType)

        {

            if (ignoredTypes == null || ignoredTypes.Length == 0)

            {

                return false;

            }



            foreach (int ia in ignoredTypes)

            {

                if (ia == dataType)

                {

                    return true;

                }

            }



            return false;

        }



        private object ReadBinaryValue(MelmeTro.core.IBinaryDataOperation operation, EvdeFen.Sql.ColumnInfo column, int columnIndex, string name)

        {

            object tmp = null;



            // The per-row cache is rebuilt when the cursor has moved since the last binary read,
            // so cached bytes from one row are never returned for another. Example: read at row 2,
            // then Next, and LastRow 2 differs from position 3, so the cache is cleared.
            if (base.rowValues == null || context.LastRow != GetRecordCount())

                base.rowValues = new object[GetColumnCount()];



            tmp = base.rowValues[columnIndex];



            // A cached byte array is returned without reading the stream again, and DBNull marks a
            // column already read as null. This keeps a second read of the same column in the same
            // row from going back to the connection.
            if (tmp is byte[])

                return tmp;



            if (tmp == DBNull.Value)

                return null;



            Object o;

            o = MelmeTroUtil.GetEmptyItem();

            ((MIRORELItem)o).SetAttr("Name", name);



            if (base.connection is EvdeFenConnection)

                tmp = operation.ReadColumn((EvdeFenConnection)base.connection, column, (MIRORELItem)o);



            // LastRow is set before the stream is drained so the cache array just allocated
            // belongs to this position.
            context.LastRow = GetRecordCount();

            currentColumn = columnIndex;



            if (tmp != null)

            {

                var ms = new MemoryStream();

                var cs=(CoreStream)tmp;



                int len;

                byte[] buf=new byte[1024];



                // The stream is copied in 1024-byte chunks into memory and closed, so the caller
                // gets a plain byte array and no open stream.
                while ((len = cs.Read(buf, 0, 1024)) > 0)

                {

                    ms.Write(buf, 0, len);

                }



                cs.Close();

                tmp = ms.ToArray();

            }



            // A null result is stored as DBNull so that "read and null" can be told apart from
            // "not read yet", which is a null slot.
            base.rowValues[columnIndex] = tmp == null ? DBNull.Value : tmp;



            return tmp;

        }



        private void ReleaseStream()

        {

            try

            {

                if (stream != null)

                    stream.Close();

            }

            catch (Exception)

            {

            }

            finally

            {

                stream = null;

            }



            context.LastRow = -1;

            currentColumn = -1;



            base.rowValues = null;

        }



        /// <summary>

        /// The binary data operation.

        /// </summary>

        /// <returns>The binary data operation.</returns>

        private MelmeTro.core.IBinaryDataOperation GetBinaryDataOperation()

        {

            Type o = null;



            // The operation type is read from the connection options once and created with its
            // default constructor. A missing option leaves it null and is looked up again on the
            // next call.
            if (base.binaryOperation == null)

            {

                o = (Type)base.connection.GetDbOption(EvdeFen.Sql.DbOptions.BinaryDataOperation);



                if (o != null)

                    base.binaryOperation = (MelmeTro.core.IBinaryDataOperation)Activator.CreateInstance(o);

            }



            return base.binaryOperation;

        }



        internal sealed class ColumnBinding

        {

            public int Index;

            public ConnectionState2 Handler;

        }



        internal sealed class ReaderSnapshot

        {

            public ColumnBinding[] Bindings;

            public object Rows;

        }

    }

}
