/*
 * Provides two chained query transformers: one applies configured SQL normalization, and the other
 * adds equality conditions on two columns to the joins of a query. Each Transform does its own
 * work on the parser and logs and swallows any exception at level 2 with the target name. It then
 * passes the same parser to its parent, so a transformer runs before the one it was built with.
 * ConditionJoinModifier performs the join rewrite using values that SqlQueryVisitor collected from
 * the statement.
 */
#pragma warning disable 1591

namespace DataAccess
{
    
    internal sealed class NormalizingTransformer : QueryTransformerBase
    {

        public NormalizingTransformer(QueryTransformerBase parent)
            : base(parent) {
        }

        public override EvdeFen.Sql.SqlParser Transform(EvdeFen.Sql.SqlParser parser) {
            // Missing configuration falls back to an empty array; when BuildNormalizationOption
            // yields null, normalization is skipped and the parser goes straight on to the parent.
            string[] options = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.NormalizationOptions, new string[0]);
            EvdeFen.Sql.NormalizationOption normalization = ((EvdeFen.Sql.NormalizationOption)(EvdeFen.Sql.NormalizationOption.BuildNormalizationOption(options)));
            if ((normalization != null)) {
                try {
                    // Normalization runs without any metadata object.
                    parser.Normalize(normalization, ((EvdeFen.Sql.IDataMetadata)(null)));
                }
                catch (System.Exception ex) {
                    if ((daemonLogger != null)) {
                        daemonLogger.Log(2, targetName, MelmeTro.core.Utilities.GetExceptionMessage(ex));
                    }
                }
            }
            // End of chain: the parser goes back to the caller.
            if ((parentTransformer == null)) {
                return parser;
            }
            return parentTransformer.Transform(parser);
        }
    }
    
    internal sealed class ModifyingTransformer : QueryTransformerBase
    {

        public ModifyingTransformer(QueryTransformerBase parent)
            : base(parent) {
        }

        public override EvdeFen.Sql.SqlParser Transform(EvdeFen.Sql.SqlParser parser) {
            SqlQueryVisitor visitor = new SqlQueryVisitor();
            try {
                // The visitor scans the whole statement first; the rewrite is applied only when
                // its IsEmpty returns true, using the two values and the table it gathered.
                parser.GetStatement().Accept(visitor);
                if (visitor.IsEmpty()) {
                    new ModifyingTransformer.ConditionJoinModifier(visitor.GetValue(), visitor.GetConditionValue(), visitor.GetTable2()).Modify(parser);
                }
            }
            catch (System.Exception ex) {
                if ((daemonLogger != null)) {
                    daemonLogger.Log(2, targetName, MelmeTro.core.Utilities.GetExceptionMessage(ex));
                }
            }
            if ((parentTransformer == null)) {
                return parser;
            }
            return parentTransformer.Transform(parser);
        }
        
        /// <summary>
        /// Rewrites each join so that two columns must equal the two collected values.
        /// </summary>
        internal sealed class ConditionJoinModifier : EvdeFen.Sql.SqlModifier
        {
            
            private readonly EvdeFen.Sql.SqlValue value;
            
            private readonly EvdeFen.Sql.SqlTable table;
            
            private readonly EvdeFen.Sql.SqlValue conditionValue;
            
            public ConditionJoinModifier(EvdeFen.Sql.SqlValue value, EvdeFen.Sql.SqlValue conditionValue, EvdeFen.Sql.SqlTable table) {
                this.value = value;
                this.conditionValue = conditionValue;
                this.table = table;
            }
            
            /// <summary>
            /// When the joined table is a subquery, both criteria go into the subquery's own
            /// conditions with unqualified column names. Otherwise they are built on columns
            /// qualified by the collected table's alias and ANDed after any existing join
            /// condition. For example, an existing ON a = b becomes (a = b) AND (first column =
            /// value AND second column = conditionValue).
            /// </summary>
            protected override EvdeFen.Sql.SqlJoin Visit(EvdeFen.Sql.SqlJoin node) {
                EvdeFen.Sql.SqlExpression condition = null;
                EvdeFen.Sql.SqlStatement query = node.GetTable().GetQuery();
                if ((query is EvdeFen.Sql.SqlQueryStatement)) {
                    ((EvdeFen.Sql.SqlQueryStatement)(query)).AddCondition(new EvdeFen.Sql.SqlCondition(new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¹', 278969635)), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(value)), EvdeFen.Sql.SqlLogicalOperator.And, new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(ResponseParser.DecodeStringFromTable(2, 851964038, 'Y')), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(conditionValue))));
                }
                else {
                    condition = new EvdeFen.Sql.SqlCondition(new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(new EvdeFen.Sql.SqlTable(table.GetAlias()), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\'', 278969632)), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(value)), EvdeFen.Sql.SqlLogicalOperator.And, new EvdeFen.Sql.SqlCriteria(new EvdeFen.Sql.SqlGeneralColumn(new EvdeFen.Sql.SqlTable(table.GetAlias()), ResponseParser.DecodeStringFromTable(5, 851964033, 'x')), EvdeFen.Sql.ComparisonType.EQUAL, new EvdeFen.Sql.SqlValueExpression(conditionValue)));
                    if ((node.GetCondition() != null)) {
                        condition = new EvdeFen.Sql.SqlCondition(node.GetCondition(), EvdeFen.Sql.SqlLogicalOperator.And, (condition as EvdeFen.Sql.SqlConditionNode));
                    }
                }
                // The join is rebuilt with its original type and table, so only its condition can
                // differ.
                return new EvdeFen.Sql.SqlJoin(node.GetJoinType(), node.GetTable(), ((EvdeFen.Sql.SqlConditionNode)(condition)));
            }
            
            protected override EvdeFen.Sql.SqlConditionNode Visit(EvdeFen.Sql.SqlConditionNode node) {
                // Delegates to the base modifier; a result of any other node type becomes null
                // through the as cast.
                return (base.Visit(node) as EvdeFen.Sql.SqlConditionNode);
            }
        }

        /// <summary>
        /// Returns the Calendar of the given culture; the type parameter only constrains the
        /// argument to CultureInfo or a subclass.
        /// </summary>
        internal static System.Globalization.Calendar GetCalendar<T0>(T0 culture, int key1, int key2) where T0 : System.Globalization.CultureInfo
        {
            return culture.Calendar;
        }
    }
}

#pragma warning restore 1591
