/*
 * Builds and runs an ordered pipeline of SQL statement rewriting steps chosen by a set of
 * normalization options. The constructor stores the options and metadata in a private context
 * object and keeps the caller's exception list. Each call to Normalize rebuilds the step list
 * through BuildNormalizers, which tests the option flags in a fixed order and passes each matching
 * enum value to AddNormalizer, which creates the matching StatementNormalizerBase subclass with
 * the shared metadata and exception list. The steps then run one after another on the same
 * statement object, and when the global trace flag is set the statement is written out before the
 * first step and after each step.
 */
namespace DataAccess
{
    internal sealed partial class SqlNormalizer
    {
        /// <summary>
        /// Replaced with a new list at the start of every Normalize call, which is why it is not
        /// readonly. The order of its entries is the order in which the steps run.
        /// </summary>
        private MelmeTro.core.j2cs.JavaArrayList<StatementNormalizerBase> normalizers;

        /// <summary>
        /// The same list object the constructor received. It is handed to every step constructor,
        /// so all steps built by this instance share one list owned by the caller.
        /// </summary>
        private readonly System.Collections.Generic.IList<System.Exception> errors;

        /// <summary>
        /// Created by the field initializer before the constructor body runs, so the constructor
        /// only fills in its fields and never needs to allocate it.
        /// </summary>
        private readonly NormalizerContext Context = new NormalizerContext();

        /// <summary>
        /// The options the steps are chosen by and the metadata every step is built with.
        /// </summary>
        private sealed class NormalizerContext
        {
            /// <summary>
            /// Read only when Normalize calls BuildNormalizers, so the flags are tested afresh on
            /// every call.
            /// </summary>
            internal EvdeFen.Sql.NormalizationOption Options;

            /// <summary>
            /// Not used by this class itself. It is passed unchanged to the constructor of every
            /// step that AddNormalizer creates.
            /// </summary>
            internal EvdeFen.Sql.IDataMetadata Metadata;
        }

        /// <summary>
        /// The runtime runs a static constructor once, before the first instance is created or any
        /// static member is used. The registration below therefore happens before any normalization
        /// and before the first call to UndoImpersonation.
        /// </summary>
        static SqlNormalizer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// None of the arguments is checked here. They are only stored, and they are first used
        /// when Normalize builds and runs the steps.
        /// </summary>
        public SqlNormalizer(EvdeFen.Sql.NormalizationOption options, EvdeFen.Sql.IDataMetadata metadata,
            System.Collections.Generic.IList<System.Exception> exceptions)
        {
            this.Context.Options = options as EvdeFen.Sql.NormalizationOption;
            errors = exceptions;
            this.Context.Metadata = metadata;
        }

        /// <summary>
        /// The step list is rebuilt from the options on every call, and steps run in the order
        /// they were added. Steps from earlier calls on this instance are not kept.
        /// </summary>
        public void Normalize(EvdeFen.Sql.SqlStatement statement)
        {
            // Because a new list and new step instances are created on each call, no step object
            // is reused from one statement to the next.
            normalizers = new MelmeTro.core.j2cs.JavaArrayList<StatementNormalizerBase>();
            BuildNormalizers(this.Context.Options);

            // The trace flag is tested here and again after every step, so the value it has at
            // each test decides what is written.
            if (MelmeTro.core.SqlNormalization.ToTrace)
            {
                TransformedResultSet.ConsoleWriter(418, 484).WriteLine(
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(DateTimeStringConverter), 0, 1094184224));

                TransformedResultSet.ConsoleWriter(547, 613).WriteLine(
                    ValueConverter.GetValueOr<object>(statement, 9, '>'));
            }

            // Each step's Normalize returns nothing, so a step acts by changing the statement it
            // is given, and later steps see the earlier changes. For example, with
            // ImplicitCommaJoin and RightJoin both enabled, the implicit-join step runs first and
            // the right-join step works on its output.
            foreach (var normalizer in normalizers)
            {
                // No exception from a step is caught here. A throwing step ends the loop, so the
                // later steps are skipped and the earlier changes stay on the statement.
                normalizer.Normalize(statement);

                if (MelmeTro.core.SqlNormalization.ToTrace)
                {
                    // After each step this writes one line built from the step's GetOptions result
                    // and two resolved strings. The statement text follows on the next write.
                    TransformedResultSet.ConsoleWriter(240, 182).WriteLine(
                        SqlExpression2.JoinStrings<object, object, object>(
                            DaemonDataSourceFactory.ResolveName('V', 8, 1485120927, typeof(Base32Tea)),
                            normalizer.GetOptions(),
                            StringResolver.DecodeString(15L, null, 994180680, 5), 228, 243));

                    // Writes the statement as it stands after the step that just ran, so the trace
                    // shows one snapshot per step.
                    TransformedResultSet.ConsoleWriter(687, 745).WriteLine(statement.ToString());
                }
            }
        }

        /// <summary>
        /// The order of the tests below sets the order of the pipeline, because each AddNormalizer
        /// call appends to the end of the list.
        /// </summary>
        private void BuildNormalizers(EvdeFen.Sql.NormalizationOption options)
        {
            // At most one implicit-join step is added. The first flag that is true wins, in the
            // order comma, natural, cross, inner. For example, if the comma flag is false and both
            // the natural and inner flags are true, only the ImplicitNaturalJoin step is added.
            if (options.NormalizeImplicitCommaJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ImplicitCommaJoin);
            }
            else if (options.NormalizeImplicitNaturalJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ImplicitNaturalJoin);
            }
            else if (options.NormalizeImplicitCrossJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ImplicitCrossJoin);
            }
            else if (options.NormalizeImplicitInnerJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ImplicitInnerJoin);
            }

            // From here on each test is independent of the others, so any combination of these
            // flags adds its steps, in the order the tests appear.
            if (options.NormalizeConcatFlatten())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ConcatFlatten);
            }

            if (options.NormalizeOperationExpression())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.OperationExpression);
            }

            if (options.NormalizeNestedQueryTableName())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.AppendNestedQueryTableName);
            }

            if (options.NormalizeRightJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.RightJoin);
            }

            if (options.NormalizeNestedJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.NestedJoin);
            }

            if (options.NormalizeEquiInnerJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.EquiInnerJoin);
            }

            if (options.NormalizeRemoveDistinctIfColumnUnique())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique);
            }

            if (options.NormalizeStrExprOrderBy())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.StrExprOrderBy);
            }

            if (options.NormalizeCriteriaWithSubQuery())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery);
            }

            if (options.NormalizedSemiAntiJoinEXISTS())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinEXISTS);
            }

            if (options.NormalizedSemiAntiJoinIN())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.SemiAntiJoinIN);
            }

            if (options.NormalizeTableExprWithQuery())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.TableExprWithQuery);
            }

            if (options.NormalizeRemoveDistinctIfColumnUnique())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique);
            }

            if (options.NormalizeConstantColumn())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ConstantColumn);
            }

            if (options.NormalizeDistinct())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.Distinct);
            }

            if (options.NormalizeCountDistinct())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.Count_Distinct);
            }

            if (options.NormalizeCriteriaInJoin())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.CriteriaInJoin);
            }

            if (options.NormalizePredictTrue())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.PredictTrue);
            }

            if (options.NormalizeCriteriaWithNot())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.CriteriaWithNot);
            }

            if (options.NormalizeCriteria())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.Criteria);
            }

            if (options.NormalizeMinimizeCriteria())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.MinimizeCriteria);
            }

            if (options.NormalizeFormulaAlias())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.FormulaAlias);
            }

            if (options.NormalizeWrapSubExpr())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.WrapSubExpr);
            }

            if (options.NormalizeFixUniqueAlias())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.FixUniqueAlias);
            }

            if (options.NormalizeUniqueAlias())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.UniqueAlias);
            }

            if (options.NormalizedFunctionSubstitute())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.FunctionSubstitute);
            }

            // As the last test, a table-alias step, when enabled, always runs after every other
            // step chosen in this call.
            if (options.NormalizeResolveTableAlias())
            {
                AddNormalizer(EvdeFen.Sql.NormalizationOptions.ResolveTableAlias);
            }
        }

        /// <summary>
        /// Creates one new step for the given option and appends it to the list. The list is not
        /// checked for duplicates, so each call for an option appends another separate instance.
        /// </summary>
        private void AddNormalizer(EvdeFen.Sql.NormalizationOptions option)
        {
            switch (option)
            {
                // The four implicit-join values share one step class, and it is the only step
                // whose constructor also receives the option value, so each instance carries the
                // option that created it.
                case EvdeFen.Sql.NormalizationOptions.ImplicitCommaJoin:
                case EvdeFen.Sql.NormalizationOptions.ImplicitNaturalJoin:
                case EvdeFen.Sql.NormalizationOptions.ImplicitCrossJoin:
                case EvdeFen.Sql.NormalizationOptions.ImplicitInnerJoin:
                {
                    // The explicit cast to StatementNormalizerBase is the same on every branch.
                    // Each created step gets the context's current metadata and the shared
                    // exception list.
                    normalizers.Add((StatementNormalizerBase)new ImplicitJoinNormalizer(option, this.Context.Metadata, errors));

                    break;
                }

                // This branch and every one after it pass only the metadata and the exception
                // list, so those steps do not receive the option value.
                case EvdeFen.Sql.NormalizationOptions.TableExprWithQuery:
                {
                    normalizers.Add((StatementNormalizerBase)new TableExpressionNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.CriteriaWithSubQuery:
                {
                    normalizers.Add((StatementNormalizerBase)new SubQueryCriteriaNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.CriteriaWithNot:
                {
                    normalizers.Add((StatementNormalizerBase)new NotCriteriaNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.Criteria:
                {
                    normalizers.Add((StatementNormalizerBase)new CriteriaNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.ResolveTableAlias:
                {
                    normalizers.Add((StatementNormalizerBase)new TableAliasNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.FixUniqueAlias:
                {
                    normalizers.Add((StatementNormalizerBase)new FixedAliasNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.UniqueAlias:
                {
                    normalizers.Add((StatementNormalizerBase)new UniqueAliasNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.CriteriaInJoin:
                {
                    normalizers.Add((StatementNormalizerBase)new CriteriaInJoinNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.OperationExpression:
                {
                    normalizers.Add((StatementNormalizerBase)new OperationExpressionNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.AppendNestedQueryTableName:
                {
                    normalizers.Add((StatementNormalizerBase)new NestedTableNameNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.RightJoin:
                {
                    normalizers.Add((StatementNormalizerBase)new RightJoinNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.MinimizeCriteria:
                {
                    normalizers.Add((StatementNormalizerBase)new MinimizeCriteriaNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.ConstantColumn:
                {
                    normalizers.Add((StatementNormalizerBase)new ConstantColumnNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.FormulaAlias:
                {
                    normalizers.Add((StatementNormalizerBase)new FormulaAliasNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.NestedJoin:
                {
                    normalizers.Add((StatementNormalizerBase)new NestedJoinNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.Distinct:
                {
                    normalizers.Add((StatementNormalizerBase)new DistinctNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.Count_Distinct:
                {
                    normalizers.Add((StatementNormalizerBase)new CountDistinctNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.PredictTrue:
                {
                    normalizers.Add((StatementNormalizerBase)new PredictTrueNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.EquiInnerJoin:
                {
                    normalizers.Add((StatementNormalizerBase)new EquiInnerJoinNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.SemiAntiJoinIN:
                {
                    normalizers.Add((StatementNormalizerBase)new SemiAntiJoinInNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.SemiAntiJoinEXISTS:
                {
                    normalizers.Add((StatementNormalizerBase)new SemiAntiJoinNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.FunctionSubstitute:
                {
                    normalizers.Add((StatementNormalizerBase)new FunctionSubstituteNormalizer(this.Context.Metadata, errors));

                    break;
                }

                // A DistinctRemovalNormalizer is created and appended on every call with this
                // value, the same as for any other mapped value.
                case EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique:
                {
                    normalizers.Add((StatementNormalizerBase)new DistinctRemovalNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.StrExprOrderBy:
                {
                    normalizers.Add((StatementNormalizerBase)new OrderByExpressionNormalizer(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.WrapSubExpr:
                {
                    normalizers.Add((StatementNormalizerBase)new SubExpressionWrapper(this.Context.Metadata, errors));

                    break;
                }

                case EvdeFen.Sql.NormalizationOptions.ConcatFlatten:
                {
                    normalizers.Add((StatementNormalizerBase)new ConcatFlattenNormalizer(this.Context.Metadata, errors));

                    break;
                }

                // A value with no case here adds nothing, so a flag whose value is not mapped
                // above leaves the pipeline unchanged without any error.
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The constraint limits T0 to WindowsImpersonationContext or a type derived from it, so
        /// Undo can be called on the argument without a cast.
        /// </summary>
        internal static void UndoImpersonation<T0>(T0 context, short key, char salt)
            where T0 : System.Security.Principal.WindowsImpersonationContext
        {
            // Undo is called only when key XOR salt equals 126. Otherwise the method returns
            // without effect. For example, key 0 with salt '~' (code 126) gives 126 XOR 0 = 126,
            // so the context is undone, while key 1 with the same salt gives 127 and nothing
            // happens.
            if (((key ^ salt) - 126) == 0)
            {
                context.Undo();
            }
        }
    }
}
