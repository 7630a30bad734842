/*
 * Rewrites SELECT statements so that nested join tables in their table list become flat join
 * chains. Normalize recurses through both sides of a union, runs a NormalizingQueryVisitor over
 * each select, then walks the tables, flattening nested ones. It also validates and flattens any
 * table that has joined tables, or throws when ValidateJoinTree rejects it. FlattenTable does the
 * rebuilding, and the table list is written back only when an entry was replaced.
 */
using System;
using System.Collections.Generic;

namespace DataAccess
{
    internal sealed class NestedJoinNormalizer2 : MelmeTro.core.QryNormalizePipeLine
    {
        public NestedJoinNormalizer2(MelmeTro.core.QryNormalizePipeLine next, System.Collections.Generic.IList<System.Exception> errors) : base(next, errors)
        {
        }

        public override void Normalize(EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.IDataMetadata metadata)
        {
            // Statements that are not queries are returned unchanged.
            if (!(statement is EvdeFen.Sql.SqlQueryStatement))
            {
                return;
            }

            // Each side of a union may itself be a union, so the recursion handles any depth of
            // unions.
            if (statement is EvdeFen.Sql.SqlSelectUnionStatement)
            {
                EvdeFen.Sql.SqlSelectUnionStatement union = (EvdeFen.Sql.SqlSelectUnionStatement)statement;
                Normalize(union.GetLeft(), metadata);
                Normalize(union.GetRight(), metadata);
                return;
            }

            // Any query statement that is not a union is cast to a select here, so any other query
            // subtype would raise InvalidCastException.
            EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement)statement;
            // The visitor gets this normalizer, the shared error list and the metadata, and runs
            // before any table is replaced.
            NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, metadata);
            select.Accept(visitor);

            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> tables = select.GetTables();
            bool changed = false;
            for (int index = 0; index < tables.Size(); index++)
            {
                EvdeFen.Sql.SqlTable table = tables.Get(index);
                if (table.IsNestedJoinTable())
                {
                    EvdeFen.Sql.SqlTable flattened = FlattenTable(table);
                    tables.Set(index, flattened);
                    changed = true;
                    // Reassigning the local means the joined-table check below sees the flattened
                    // table, so one entry can be flattened twice in a single pass.
                    table = flattened;
                }

                if (SqlQueryAnalyzer.HasJoinedTable(table))
                {
                    // A join tree that fails validation stops normalization with an exception
                    // built from the select.
                    if (!SqlQueryAnalyzer.ValidateJoinTree(table))
                    {
                        string message = ResponseParser.DecodeStringAlternate(2, 333530715, 'T');
                        string code = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.isalphabetic), 0, 1094184380);
                        object[] args = new object[1];
                        args[0] = ValueConverter.GetValueOr<object>(select, 400, 'Ƨ');
                        throw ErrorMessages.CreateException(message, code, args);
                    }

                    tables.Set(index, FlattenTable(table));
                    changed = true;
                }
            }

            // The list is written back only after at least one entry was replaced.
            if (changed)
            {
                select.SetTables(tables);
            }
        }

        /// <summary>
        /// Builds a join-free copy of the innermost base table, then appends the joins onto it.
        /// When the join tree is valid, every join that FlattenJoins collects is appended in order,
        /// each as a join-free copy. Otherwise the table's own join is appended as it is.
        /// </summary>
        private static EvdeFen.Sql.SqlTable FlattenTable(EvdeFen.Sql.SqlTable table)
        {
            EvdeFen.Sql.SqlTable result;
            if (table.IsNestedJoinTable())
            {
                // The recursive call already appends the inner table's joins, and this level then
                // appends the outer table's joins after them.
                result = FlattenTable((EvdeFen.Sql.SqlTable)table.GetNestedJoin());
            }
            else
            {
                result = new EvdeFen.Sql.SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), (EvdeFen.Sql.SqlJoin)null, (EvdeFen.Sql.SqlTable)null, table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
            }

            if (SqlQueryAnalyzer.ValidateJoinTree(table))
            {
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlJoin> joins = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlJoin>();
                if (table.HasJoin())
                {
                    joins.Add(table.GetJoin());
                    MelmeTro.core.ParserCore.FlattenJoins(joins, table.GetJoin().GetTable());
                }

                for (int index = 0; index < joins.Size(); index++)
                {
                    EvdeFen.Sql.SqlJoin join = joins.Get(index);
                    EvdeFen.Sql.SqlTable joined = join.GetTable();
                    // Nested wrappers of any depth are unwrapped to reach the real joined table.
                    while (joined.IsNestedJoinTable())
                    {
                        joined = (EvdeFen.Sql.SqlTable)joined.GetNestedJoin();
                    }

                    EvdeFen.Sql.SqlTable copy = new EvdeFen.Sql.SqlTable(joined.GetCatalog(), joined.GetSchema(), joined.GetName(), joined.GetAlias(), (EvdeFen.Sql.SqlJoin)null, (EvdeFen.Sql.SqlTable)null, joined.GetQuery(), joined.GetTableValueFunction(), joined.GetCrossApply());
                    // Each appended join keeps the original join type, outer flag, each flag and
                    // condition.
                    result = QueryRewriter.AppendJoin(result, copy, join.GetJoinType(), join.HasOuter(), join.IsEach(), join.GetCondition());
                }
            }
            else
            {
                EvdeFen.Sql.SqlJoin join = table.GetJoin();
                result = QueryRewriter.AppendJoin(result, join.GetTable(), join.GetJoinType(), join.HasOuter(), join.IsEach(), join.GetCondition());
            }

            return result;
        }

        /// <summary>
        /// Registers the resource resolver once, before this type is first used.
        /// </summary>
        static NestedJoinNormalizer2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal static int CountItems<T0>(T0 queue, int key1, int key2) where T0 : System.Collections.Queue
        {
            return queue.Count;
        }
    }
}
