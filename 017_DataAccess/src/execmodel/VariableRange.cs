/*
 * Models the allowed values of one variable as a list of AndBoundaries groups: the bounds inside a
 * group all hold together, and the groups are alternatives, as BuildCriteria shows by joining them
 * with AND and then OR. ProjectOnConstraints, SummarizeWithRange, MultiplyWithRange and Calculate
 * each build a new range lazily through the private constructor and leave this one unchanged. Each
 * result keeps the same variable. Each depends on EvaluateProjectedBoundaries for the
 * BoundaryStatus it is given, and it can return null or an object that is not an AndBoundaries.
 * BuildCriteria turns a range into an SQL filter string.
 */
using System;
using System.Diagnostics;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace execmodel {
    public class VariableRange : JavaArrayList<AndBoundaries> {
        /// <summary>
        /// The variable every bound in this range refers to. AcceptableViolation and
        /// IsSameDimension compare against it.
        /// </summary>
        public Variable variable;

        /// <summary>
        /// Creates a range with no groups. The builders use it and then add only the groups that
        /// survive their checks.
        /// </summary>
        private VariableRange(Variable variable) {
            this.variable = variable;
        }

        public VariableRange(Variable variable, AndBoundaries boundaries) {
            this.variable = variable;
            this.Add(boundaries);
        }

        public Variable GetVariable() {
            return (Variable)(ScopeOperator<IPlugOperand>)variable;
        }

        /// <summary>
        /// Returns true only when the bound is on this range's variable and uses one of the five
        /// listed comparison types. Any other comparison type, or a bound on another variable,
        /// gives false.
        /// </summary>
        private bool AcceptableViolation(VariableBoundary boundary) {
            bool bRet = false;
            if (!variable.Equals(boundary.GetVariable())) {
                return bRet;
            }
            switch (boundary.GetComparisionType()) {
            case EvdeFen.Sql.ComparisonType.EQUAL:
            case EvdeFen.Sql.ComparisonType.BIGGER_EQUAL:
            case EvdeFen.Sql.ComparisonType.BIGGER:
            case EvdeFen.Sql.ComparisonType.SMALLER_EQUAL:
            case EvdeFen.Sql.ComparisonType.SMALLER:
                bRet = true;
                break;
            default:
                bRet = false;
                break;
            }
            return bRet;
        }

        /// <summary>
        /// Projects each group and skips a group whose projection is null or not an AndBoundaries.
        /// Under ValuePropagation the projection first passes through ArrangeStaticValues, so that
        /// call can also drop a group. The result is created once any projection is an
        /// AndBoundaries, but empty groups are never added. That result is turned back into null
        /// when it has no groups, so callers get null or a non-empty range.
        /// </summary>
        private VariableRange ProjectOnConstraints(BoundaryStatus minStatus, MetaDataHandler metaDataHandler) {
            VariableRange rangeDec=null;
            foreach (AndBoundaries boundaryList in this) {
                Object projectedList = boundaryList.EvaluateProjectedBoundaries(minStatus);
                if (projectedList == null) {
                    continue;
                }
                if (minStatus == BoundaryStatus.ValuePropagation) {
                    projectedList = ((AndBoundaries)projectedList).ArrangeStaticValues(this.GetVariable(),metaDataHandler);
                }
                if (!(projectedList is AndBoundaries)) {
                    continue;
                }
                if (rangeDec == null) {
                    rangeDec = new VariableRange(GetVariable());
                }
                if (((AndBoundaries)projectedList).Size() <= 0) {
                    continue;
                }
                rangeDec.Add((AndBoundaries)projectedList);
            }
            
            if (rangeDec!=null) {
                if (rangeDec.Size() == 0) {
                    return null;
                }
            }

            return rangeDec;
        }

        /// <summary>
        /// Forms the OR of both ranges: the projected groups of this range come first, then those
        /// of range. For example, 2 groups plus 3 gives 5. A single null projection on either side
        /// makes the whole result null. Unlike ProjectOnConstraints, it does not call
        /// ArrangeStaticValues and keeps empty groups.
        /// </summary>
        public VariableRange SummarizeWithRange(
                VariableRange range,
                BoundaryStatus minStatus,
                MetaDataHandler metaDataHandler) {
            // With no second range, this reduces to projecting this range alone.
            if (range == null) {
                return this.ProjectOnConstraints(minStatus,metaDataHandler);
            }

            VariableRange boundaryListRef = null;
            foreach (AndBoundaries boundaryList1 in this) {
                Object projectedBoundaries=boundaryList1.EvaluateProjectedBoundaries(minStatus);
                if (projectedBoundaries == null) {
                    return null;
                }
                if (boundaryListRef == null) {
                    boundaryListRef = new VariableRange(GetVariable(),(AndBoundaries)projectedBoundaries);
                    continue;
                }
                boundaryListRef.Add((AndBoundaries)projectedBoundaries);
            }

            foreach (AndBoundaries boundaryList2 in range) {
                Object projectedBoundaries=boundaryList2.EvaluateProjectedBoundaries(minStatus);
                if (projectedBoundaries == null) {
                    return null;
                }
                if (!(projectedBoundaries is AndBoundaries)) {
                    return null;
                }
                if (boundaryListRef == null) {
                    boundaryListRef = new VariableRange(GetVariable(),(AndBoundaries)projectedBoundaries);
                    continue;
                }
                boundaryListRef.Add((AndBoundaries)projectedBoundaries);
            }

            System.Diagnostics.Debug.Assert(boundaryListRef!=null);
            return boundaryListRef;
        }

        /// <summary>
        /// Forms the AND of two ranges as a cross product: each pair of groups becomes one group,
        /// so 2 groups times 3 gives up to 6 groups. The bounds of the second group's projection
        /// are appended into the object returned for the first group's projection. When only one
        /// side projects to an AndBoundaries, that side is used alone. A pair is dropped when
        /// neither side projects to an AndBoundaries. Under ValuePropagation, a pair is also
        /// dropped when ArrangeStaticValues does not return an AndBoundaries.
        /// </summary>
        public VariableRange MultiplyWithRange(
                VariableRange range,
                BoundaryStatus evaluationStatus,
                MetaDataHandler metaDataHandler) {
            if (range == null) {
                return this.ProjectOnConstraints(evaluationStatus,metaDataHandler);
            }
            VariableRange rangeDec=null;
            foreach (AndBoundaries boundaryList1 in this) {
                foreach (AndBoundaries boundaryList2 in range) {
                    // Both projections are evaluated again for every pair, so each group of this
                    // range is projected once per group of range.
                    Object boundaryList1Projected = boundaryList1.EvaluateProjectedBoundaries(evaluationStatus);
                    Object boundaryList2Projected = boundaryList2.EvaluateProjectedBoundaries(evaluationStatus);

                    AndBoundaries boundaryList = boundaryList2Projected as AndBoundaries;
                    if (boundaryList1Projected is AndBoundaries) {
                        boundaryList = (AndBoundaries)boundaryList1Projected;
                        if (boundaryList2Projected is AndBoundaries) {
                            foreach (VariableBoundary boundaryList2ProjectedBoundray in (AndBoundaries)boundaryList2Projected) {
                                boundaryList.Add(boundaryList2ProjectedBoundray);
                            }
                        }
                    }

                    if (boundaryList == null) {
                        continue;
                    }

                    if (evaluationStatus == BoundaryStatus.ValuePropagation) {
                        boundaryList = boundaryList.ArrangeStaticValues(this.GetVariable(),metaDataHandler) as AndBoundaries;
                        if (boundaryList == null) {
                            continue;
                        }
                    }

                    if (rangeDec == null) {
                        rangeDec = new VariableRange(GetVariable());
                    }
                    if (boundaryList.Size() > 0) {
                        rangeDec.Add(boundaryList);
                    }
                }
            }

            // As in ProjectOnConstraints, a range that only held empty groups is reported as null.
            if (rangeDec!=null) {
                if (rangeDec.Size() == 0) {
                    return null;
                }
            }
            return rangeDec;
        }

        public bool IsSameDimension(VariableRange range) {
            
            // Two ranges share a dimension when their variables compare as equal. The groups are
            // not looked at.
            return this.variable.CompareTo(range.variable)==0;
        }

        /// <summary>
        /// Keeps, from each group, only the bounds AcceptableViolation accepts. A group with no
        /// such bound is skipped. The projection of the filtered group only decides whether the
        /// group is kept: the filtered group itself is what gets added. Returns null when no group
        /// is kept.
        /// </summary>
        public VariableRange Calculate(BoundaryStatus evaluationStatus) {
            VariableRange rangeDec = null;

            foreach (AndBoundaries boundaryList in this) {
                AndBoundaries clonedBoundaryList=null;
                foreach (VariableBoundary maVariableBoundary in boundaryList) {
                    if (!AcceptableViolation(maVariableBoundary)) {
                        continue;
                    }

                    if (!(clonedBoundaryList is AndBoundaries)) {
                        clonedBoundaryList = new AndBoundaries();
                    }

                    clonedBoundaryList.Add(maVariableBoundary);
                }

                if (clonedBoundaryList == null) {
                    continue;
                }
                Object projectedBoundaryList = clonedBoundaryList.EvaluateProjectedBoundaries(
                                    evaluationStatus);
                if (!(projectedBoundaryList is AndBoundaries)) {
                    continue;
                }

                if (rangeDec == null) {
                    rangeDec = new VariableRange(this.GetVariable(), clonedBoundaryList);
                }
                else {
                    rangeDec.Add(clonedBoundaryList);
                }
            }
            if (rangeDec != null) {
                return rangeDec;
            }
            else {
                return null;
            }
        }


        /// <summary>
        /// Builds one SqlCriteria per bound against the variable's SQL primitive. Within a group
        /// they are chained with AND, and the groups are chained with OR. For example, groups
        /// [x&gt;=1, x&lt;5] and [x=9] give ((x&gt;=1 AND x&lt;5) OR x=9). The finished tree is
        /// rendered by SqlBuilder.
        /// </summary>
        public String BuildCriteria() {
            SqlExpression primitieObject=GetVariable().GetOperator().GetSqlPrimitive();
            SqlConditionNode criteria=null;
            SqlConditionNode orCriteria=null;

            foreach (AndBoundaries boundarylCheckPredicated in this) {
                SqlConditionNode andCondtion=null;
                foreach (VariableBoundary boundaryObject in boundarylCheckPredicated) {
                    SqlExpression valueExpression = boundaryObject.BuildStaticExpression();
                    // A bound without a static value clears criteria. The loop then breaks below
                    // and null is returned instead of a partial filter.
                    if (valueExpression==null) {
                        criteria = null;
                        break;
                    }

                    criteria = new SqlCriteria(primitieObject,
                        boundaryObject.GetComparisionType(), valueExpression);
                    if(andCondtion==null) {
                        andCondtion=criteria;
                        continue;
                    }
                    criteria=new SqlCondition(andCondtion,SqlLogicalOperator.And,criteria);
                    andCondtion=criteria;
                }

                // A cleared criteria from the inner loop stops the outer loop, so the check after
                // the loop returns null.
                if(criteria==null) {
                    break;
                }
                else if(orCriteria==null) {
                    orCriteria=criteria;
                    continue;
                }
                criteria=new SqlCondition(orCriteria,SqlLogicalOperator.Or,
                    criteria);
                orCriteria=criteria;
            }

            if(criteria!=null) {
                return SqlBuilder.CreateBuilder().BuildCriteria(criteria);
            }
            return null;
        }

        /// <summary>
        /// True when the range has no groups or every group is empty. A single non-empty group
        /// makes it false.
        /// </summary>
        public bool IsEmptyRange() {
            foreach (AndBoundaries boundaries in this) {
                if (boundaries.Size() <= 0) {
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns whatever TransformFinalBlock returns, which for HashAlgorithm is a copy of the
        /// given input region. The digest itself becomes available on the algorithm's Hash property
        /// after this call.
        /// </summary>
        internal static byte[] ComputeHashBytes<T0>(T0 hashAlgorithm, byte[] buffer, int offset, int count, short key1, short key2)
            where T0 : System.Security.Cryptography.HashAlgorithm {
            return hashAlgorithm.TransformFinalBlock(buffer, offset, count);
        }
        
        /// <summary>
        /// WebRequest.Timeout is measured in milliseconds, so timeout must be given in
        /// milliseconds.
        /// </summary>
        internal static void SetRequestTimeout<T0>(T0 request, int timeout, char key1, char key2) where T0 : System.Net.WebRequest {
            request.Timeout = timeout;
        }
    }
}
