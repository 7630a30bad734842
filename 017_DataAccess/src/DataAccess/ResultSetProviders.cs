/*
 * Builds result sets from the entries of a data-source registry. The abstract base takes its
 * columns and registry in the constructor, and setters assign the parser, logger, command text and
 * connection string before BuildResultSet runs. ResolveConnection narrows the registry to one
 * named source when a connection string is set. One subclass turns each registered source into an
 * item; the other returns the given columns with null data.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using Remote.Common;

namespace DataAccess {
    abstract class ResultSetProvider
    {
        /// <summary>
        /// Fixed at construction and passed to each result set the subclasses build, so it defines
        /// the columns callers see.
        /// </summary>
        protected readonly ColumnInfo[] Columns;
        protected DataSourceRegistry Context;
        protected String ConnectionString;
        protected SqlParser Parser;
        protected IDaemonLogger Logger;
        protected String CommandText;

        public abstract IResultSet BuildResultSet();
        public abstract void CloseResources();

        protected ResultSetProvider(DataSourceRegistry context, ColumnInfo[] columns)
        {
            Context = context;
            Columns = columns;
        }
        public void SetParser(SqlParser parser) { this.Parser = parser; }
        public void SetConnectionString(String connectionString) { this.ConnectionString = connectionString; }
        public void SetLogger(IDaemonLogger logger) { this.Logger = logger; }
        public void SetCommandText(String commandText) { this.CommandText = commandText; }

        /// <summary>
        /// With no connection string the shared registry itself is returned. Otherwise a new
        /// registry holding only the named entry is returned, and the shared one is left unchanged.
        /// </summary>
        protected DataSourceRegistry ResolveConnection()
        {
            DataSourceRegistry data = null;
            if (ConnectionString != null)
            {
                DataSourceRegistry data0 = new DataSourceRegistry();
                Object res = Context.FindByName(ConnectionString);
                // If FindByName returns anything other than a DataSourceEntry, this cast throws.
                data0.Register(((DataSourceEntry)res).Name, ((DataSourceEntry)res).DataSource);
                return data0 as DataSourceRegistry;
            }
            else
                data = Context;
            return data as DataSourceRegistry;
        }
    }

    sealed class RowItemResultSetProvider : ResultSetProvider
    {
        private static ColumnInfo nameColumn;
        private static ColumnInfo typeColumn;
        private static ColumnInfo statusColumn;
        private static ColumnInfo[] allColumns;

        public RowItemResultSetProvider(DataSourceRegistry context, ColumnInfo[] columns)
            : base(context, columns)
        { }

        /// <summary>
        /// Creates one item per registered entry, in the registry's order, and an empty registry
        /// gives an empty list. The name attribute holds the entry's name, while type and status
        /// get the same fixed strings for every entry.
        /// </summary>
        public override IResultSet BuildResultSet()
        {
            object rs = null;
            JavaArrayList<MIRORELItem> data = new MelmeTro.core.j2cs.JavaArrayList<MIRORELItem>();
            foreach (DataSourceEntry item in Context.Entries)
            {
                MIRORELItem uri = MelmeTroUtil.GetEmptyItem();
                data.Add(uri as MIRORELItem);
                (uri as MIRORELItem).SetAttr(nameColumn.GetColumnName(), item.Name);

                ((MIRORELItem)uri).SetAttr(typeColumn.GetColumnName(), MelmeTro.core.ConnectionOption.DecodeString(13, 1116023733, 5));

                ((MIRORELItem)uri).SetAttr(statusColumn.GetColumnName(), MelmeTro.core.ConnectionOption.DecodeString(0, 1116023731, 3));
            }
            // The columns passed to the constructor are used here, not the static set; the static
            // columns only supply the attribute names.
            rs = new DaemonSysResultSet(Columns, data as JavaArrayList<MIRORELItem>, CoreTypeConverter.Default);

            return rs as IResultSet;
        }
        public override void CloseResources()
        {

        }

        /// <summary>
        /// Builds the three static columns once for the type, after registering the resource
        /// resolver, so every instance shares them.
        /// </summary>
        static RowItemResultSetProvider()
        {
            QueryNormalizer2.RegisterResourceResolver();
            nameColumn = new ColumnInfo(ResponseParser.DecodeStringFromTable(0, 851954562, 't'), 16, 2000);
            typeColumn = new ColumnInfo(MelmeTro.Formatters.toitalic.Ⴃ(991495789, 'Ó', 1), 3, 1);
            statusColumn = new ColumnInfo(MelmeTro.core.ConnectionOption.DecodeString(9, 1116044238, 1), 2, 1);
            allColumns = new ColumnInfo[] { nameColumn, typeColumn, statusColumn };
        }
    }

    sealed class EmptyResultSetProvider : ResultSetProvider
    {
        public EmptyResultSetProvider(DataSourceRegistry context, ColumnInfo[] columns)
            : base(context, columns)
        { }
        public override IResultSet BuildResultSet()
        {
            // Passes null as the data, so the result set carries only the column definitions.
            return new DaemonSysResultSet(Columns, null, CoreTypeConverter.Default);
        }
        public override void CloseResources()
        {
        }

        static EmptyResultSetProvider()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
