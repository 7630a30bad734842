/*
 * Builds, at construction, groups of variables that equality conditions tie together across the
 * given source tables, and looks up propagated scopes by table alias. For each table, the scope
 * evaluators from the runtime optimization are read, and every key variable is added together with
 * each non-constant variable it is compared equal to. The result is kept only when non-empty and
 * is returned by GetPropagation. GetPropagatedScopes reads the alias cache's back map, not the
 * propagation.
 */
using System;
using EvdeFen.Functions;
using EvdeFen.Sql;

namespace execmodel
{
public class ScopePropagation : MelmeTro.core.j2cs.JavaArrayList<OptimizationScopes>
	{

        /// <summary>
        /// Stays null when propagation is deactivated, when no table yields scopes, or when the
        /// result is empty.
        /// </summary>
        private VariablePropagation propagation = null;
        private StatementCompiler.AliasCache aliasCache = new StatementCompiler.AliasCache();
        public ScopePropagation(MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SqlTable> sources, OptimizationHolder runtimeOptimization, MetaDataHandler metaDataHandler)
        {
            if (ExecModel.DeactivatedFiltersPropagation) 
                return;
            MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SqlTable> sourcesTables = sources;
            VariablePropagation vrg = null;
            foreach (EvdeFen.Sql.ISqlElement element in sourcesTables)
            {
                // GetScopeEvaluators returns Object, so results that are not OptimizationScopes
                // are skipped.
                Object tmpOptScope = runtimeOptimization.GetScopeEvaluators((EvdeFen.Sql.SqlTable)element, -1, BoundaryStatus.ValuePropagation, metaDataHandler);
                if (tmpOptScope is OptimizationScopes)
                {
                    OptimizationScopes scopeOperators = (OptimizationScopes)tmpOptScope;
                    foreach (Variable equalityOperation in scopeOperators.Keys)
                    {
                        // Created lazily, so no object exists unless at least one table yields
                        // scope keys.
                        if (vrg == null)
                            vrg = new VariablePropagation();

                        // Registering the key with itself puts it in the propagation even when it
                        // has no equal partner.
                        vrg.AddVariable(equalityOperation, equalityOperation);

                        MelmeTro.core.j2cs.JavaArrayList<AndBoundaries> operands = scopeOperators.Get(equalityOperation);
                        foreach (AndBoundaries operand in operands)
                        {
                            foreach (VariableBoundary variableBoundary in operand)
                            {
                                Variable variablePatrner = variableBoundary.GetVariable();

                                // Convert.ToBoolean is true for any nonzero CompareTo result, so a
                                // boundary on the key itself (CompareTo 0) is skipped, as are
                                // constants and non-equality comparisons.
                                if (!variablePatrner.IsStaticValue() && variableBoundary.GetComparisionType() == ComparisonType.EQUAL && System.Convert.ToBoolean(equalityOperation.CompareTo(variablePatrner)))
                                {
                                    vrg.AddVariable(variablePatrner, equalityOperation);
                                }
                            }
                        }
                    }
                }
            }
            if (vrg != null) {
                vrg.CleanUp();
                if (ExecModel.ToTrace) {
                    if (vrg.Size()>0) {
                        Console.WriteLine("Variable Propagation Created");
                    }
                    foreach (System.Collections.Generic.HashSet<Variable> set in vrg){
                        MelmeTro.core.j2cs.ByteBuffer buf = new MelmeTro.core.j2cs.ByteBuffer();
                        foreach (Variable varCol in set)
                            buf.Append(varCol.GetSourceAlias()).Append(".").Append(varCol.GetOperator().SourcColumn()).Append(",");

                        Console.WriteLine(buf);
                    }
                }
            }
            // An empty result becomes null, so callers only need a null check.
            this.propagation = (vrg == null || vrg.Size()==0) ? null : vrg;
        }
        public MelmeTro.core.j2cs.JavaArrayList<OptimizationScopes> GetPropagatedScopes(MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.SqlTable> sourceTables)
        {
            Object optScope = null;
            foreach (EvdeFen.Sql.ISqlElement element in sourceTables)
            {
                String alias = ((EvdeFen.Sql.SqlTable)element).GetAlias();
                // The first table whose alias is in the back map wins, and the loop stops there.
                if (aliasCache.BackMap!=null && aliasCache.BackMap.ContainsKey((Object)alias))
                {
                    optScope = aliasCache.BackMap.Get(alias);
                    break;
                }
            }
            // The as cast yields null when no alias matched or the stored value is of another
            // type.
            return optScope as MelmeTro.core.j2cs.JavaArrayList<OptimizationScopes>;
        }

	public VariablePropagation GetPropagation(){
		return propagation;
	}
}
}
