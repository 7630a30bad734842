/*
 * Evaluates a CASE-style choice over a list of conditional branches, with an optional fallback.
 * With an input formula, the input value is compared for equality with each branch's condition,
 * and the first match's operand is returned. Without one, each branch is evaluated directly and
 * the first result that is not the ConditionalFormula.SyncRoot marker wins. If no branch matches,
 * the else formula gives the result; without it an exception is raised. The result type is derived
 * once from all branches and then cached.
 */
using System;

using MelmeTro.core;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class MembershipFormula : IFormulaEx
    {
        private readonly IFormulaEx input;
        /// <summary>
        /// Cache for GetReturningDataType; it stays null until the first call completes, and later
        /// calls return it without consulting the context again.
        /// </summary>
        private ReturnTypeInfo returnType = null;
        private LinkState branches = new LinkState();

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// instance exists.
        /// </summary>
        static MembershipFormula()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public MembershipFormula(IFormulaEx inputFormula, JavaArrayList<ConditionalFormula> conditions, IFormulaEx elseFormula)
        {
            input = inputFormula;
            branches.Conditions = conditions;
            branches.ElseFormula = elseFormula as IFormulaEx;
        }

        public System.Object Evaluate(EvalContext context, IResultSet resultSet)
        {
            bool hasInput;
            Object inputValue=null, value;
            
            // Evaluating the input here means it runs once, not once per branch.
            if (input != null)
            {
                inputValue = input.Evaluate(context, resultSet);
                hasInput = true;
            }
            else
            {
                inputValue = null;
                hasInput = false;
            }

            if (branches.Conditions != null)
            {
                // Branches are tried in list order and the method returns at the first match, so
                // later conditions and operands are never evaluated.
                for (int i = 0; i < branches.Conditions.Size(); i++)
                {
                    IFormulaEx condition = branches.Conditions.Get(i);
                    if (hasInput)
                    {
                        value = ((ConditionalFormula)condition).GetCondition().Evaluate(context, resultSet);
                        if (context.GetTypeConverter().Compare(inputValue, value, ComparisonType.EQUAL))
                            return ((ConditionalFormula)condition).GetOperand().Evaluate(context, resultSet);
                    }
                    else
                    {
                        value = ((ConditionalFormula)condition).Evaluate(context, resultSet);
                        // This is a reference comparison: a branch signals no match by returning
                        // the SyncRoot object itself.
                        if (ConditionalFormula.SyncRoot != value)
                            return value;
                    }
                }
            }
            // Reached when no branch matched or the condition list is null.
            if (branches.ElseFormula != null)
                return branches.ElseFormula.Evaluate(context, resultSet);
            else
                throw new System.Exception(ReturnValueCommand.DecodeTableEntry(1079451053, 29, 0, 1L));
        }


        public ReturnTypeInfo GetReturningDataType(EvalContext context)
        {
            System.Object typeInfo;
            if (returnType != null)
                return returnType;

            // The first branch always sets the type, and each later branch replaces it when
            // ContainsBothValues holds for the pair. An empty list leaves it null, which leads to
            // the exception below.
            for (int i = 0; i < branches.Conditions.Size(); i++)
            {
                typeInfo = branches.Conditions.Get(i).GetReturningDataType(context);
                if (returnType == null || SequenceMatcher.ContainsBothValues(returnType.DataType, (typeInfo as ReturnTypeInfo).DataType))
                    returnType = (ReturnTypeInfo)typeInfo;
            }

            if (returnType == null)
                throw new System.Exception(StringResolver.DecodeString(14L, null, 994154229, 5));

            // The optional else formula's type is weighed the same way, after all branches.
            if (branches.ElseFormula != null)
            {
                typeInfo = branches.ElseFormula.GetReturningDataType(context);
                if (SequenceMatcher.ContainsBothValues(returnType.DataType, (typeInfo as ReturnTypeInfo).DataType))
                    returnType = (typeInfo as ReturnTypeInfo);
            }

            return (ReturnTypeInfo)returnType;
        }
    }
}
