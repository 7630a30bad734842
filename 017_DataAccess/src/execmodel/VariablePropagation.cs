/*
 * Keeps groups of linked variables as a list of sets, each meant to hold one group. AddVariable
 * links a variable to a reference variable, creating a group or merging two groups as needed.
 * GetReplacement finds the group holding a given column of a table alias and returns a member
 * drawn from another table. CleanUp drops groups too small to offer any replacement.
 */
namespace execmodel {
    using System.Collections.Generic;
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;

    public class VariablePropagation : JavaArrayList<HashSet<Variable>>
    {
        /// <summary>
        /// Example: with groups {a,b} and {c}, AddVariable(c, a) finds {a,b}, finds c in {c},
        /// copies c over to give {a,b,c}, then removes {c}.
        /// </summary>
        public void AddVariable(Variable variable, Variable referenceVariable) {
            HashSet<Variable> variableSet = null;
            // There is no break, so if several sets hold referenceVariable, the last one found is
            // used.
            foreach (HashSet<Variable> set in this) {
                if (set.Contains(referenceVariable)) {
                    variableSet = set;
                }
            }
            // An unknown reference starts a group holding referenceVariable; variable then joins
            // it below, bringing along any group it already belongs to.
            if (variableSet == null) {
                HashSet<Variable> newVariableSet = new HashSet<Variable>();
                newVariableSet.Add(referenceVariable);
                Add(newVariableSet);
                variableSet = newVariableSet;
            }
            HashSet<Variable> concreteVariableSet = null;
            foreach (HashSet<Variable> set in this) {
                if (set.Contains(variable)) {
                    concreteVariableSet = set;
                    break;
                }
            }
            if (concreteVariableSet == null) {
                variableSet.Add(variable);
                return;
            }
            // variable already sits in the reference group, so there is nothing to merge.
            if (concreteVariableSet == variableSet) {
                return;
            }
            foreach (Variable variableFromConcreteSet in concreteVariableSet) {
                variableSet.Add(variableFromConcreteSet);
            }
            // The absorbed set is dropped so its members are not listed in two groups.
            Remove(concreteVariableSet);
        }

        /// <summary>
        /// Returns null when sourcePlug matches no group member, or when no other member of that
        /// group uses targetTable's alias.
        /// </summary>
        public IPlugOperand GetReplacement(IPlugOperand sourcePlug, SqlTable targetTable) {
            HashSet<Variable> variableSet = null;
            IOperator originalOperand = null;
            foreach (HashSet<Variable> concreteVariableSet in this) {
                foreach (Variable variableFromConcreteSet in concreteVariableSet) {
                    IPlugOperand operand = variableFromConcreteSet.GetOperator() as IPlugOperand;
                    // Column and alias are compared case-insensitively; break leaves only the
                    // inner loop, so a later matching group replaces an earlier one.
                    if (MelmeTro.core.Utilities.EqualsIgnoreCase__(operand.SourcColumn(), sourcePlug.SourcColumn())
                        && MelmeTro.core.Utilities.EqualsIgnoreCase__(operand.SourceTable().GetAlias(), sourcePlug.SourceTable().GetAlias())) {
                        variableSet = concreteVariableSet;
                        originalOperand = operand;
                        break;
                    }
                }
            }
            if (variableSet == null) {
                return null;
            }
            foreach (Variable variableFromSet in variableSet) {
                IPlugOperand operand = variableFromSet.GetOperator() as IPlugOperand;
                // The reference check skips the operand that matched sourcePlug, so it is never
                // returned as its own replacement.
                if ((object)operand == (object)originalOperand) {
                    continue;
                }
                if (MelmeTro.core.Utilities.EqualsIgnoreCase__(operand.SourceTable().GetAlias(), targetTable.GetAlias())) {
                    return operand;
                }
            }
            return null;
        }

        public void CleanUp() {
            JavaArrayList<HashSet<Variable>> variableSetsToRemove = null;
            foreach (HashSet<Variable> concreteVariableSet in this) {
                // A one-member group can never yield a replacement, since GetReplacement skips the
                // matching member.
                if (concreteVariableSet.Count < 2) {
                    if (variableSetsToRemove == null) {
                        variableSetsToRemove = new JavaArrayList<HashSet<Variable>>();
                    }
                    variableSetsToRemove.Add(concreteVariableSet);
                }
            }
            // Removal waits until the scan ends so the list is not changed while it is being
            // enumerated.
            if (variableSetsToRemove != null) {
                foreach (HashSet<Variable> variableSet in variableSetsToRemove) {
                    Remove(variableSet);
                }
            }
        }
    }
}
