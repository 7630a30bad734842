/*
 * Holds a sorted set of distinct values that can also be passed around as a single IValue. Items
 * are the keys of the underlying tree map, and every key maps to one shared placeholder object.
 * The ValueComparer2 comparator orders those keys, placing null values before non-null ones.
 * DistinctValueSet keeps the same storage but turns off the string conversion that ValueSet
 * applies before its duplicate check.
 */
using System;
using System.Collections.Generic;
using execmodel;

namespace DataAccess
{
    internal class ValueSet : MelmeTro.core.j2cs.JavaTreeMap<IValue, Object>, IValue
    {
        // Container for holding list
        private static Object theSingleVal = new Object();
        /// <summary>
        /// Type code fixed at construction; it decides whether ContainsNormalized converts items to
        /// strings before looking them up.
        /// </summary>
        private int cType;
        public ValueSet(int type)
            : base(new ValueComparer2())
        {
            cType = type;
        }

        public virtual bool ContainsNormalized(IValue aItem)
        {
            // For a set built with type 16, a non-null item is converted to a string value before
            // lookup; null items are looked up unchanged.
            if (cType == 16 && !aItem.GetIsNull())
            {
                aItem = new Value((Object)QueryContext.DataConverter(false).ConvertToString(aItem.GetValue()));
            }

            return base.ContainsKey(aItem);
        }

        public void AddValue(IValue aItem)
        {
            // Skips the item when an equal key is already present, so each value is stored once.
            if (!ContainsNormalized(aItem))
                Put(aItem, theSingleVal);
        }
        public Object GetValue()
        {
            return null;
        }
        public void SetValue(Object theVal)
        {

        }
        public void FixConstant(Object initialVal)
        {

        }
        /// <summary>
        /// An empty set reports itself as null.
        /// </summary>
        public bool GetIsNull()
        {
            return Size() == 0;
        }
        public int CompareTo(IValue theValue)
        {
            return 0;

        }
        public int SystemType()
        {
            return BaseValue.InternalType.TUnknown.Rank();
        }
        public int EvdefenType()
        {
            return -99;
        }

        public sealed class ValueComparer2 : IComparer<IValue>
        {
            public int Compare(IValue f, IValue s)
            {
                int res = 0;
                if (f.GetIsNull() && s.GetIsNull())
                {
                    return 0;
                }
                else if (f.GetIsNull())
                {
                    // A null first operand sorts before any non-null value, and two nulls compare
                    // equal.
                    res = -2147483647;
                }
                else
                {
                    res = (s.GetIsNull()) ? int.MaxValue : f.CompareTo(s);
                }

                return res;
            }
        }
    }

    internal sealed class DistinctValueSet : ValueSet
    {
        public DistinctValueSet()
            : base(-99)
        {
        }

        /// <summary>
        /// Looks items up exactly as given, with no string conversion.
        /// </summary>
        public override bool ContainsNormalized(IValue aItem)
        {
            return base.ContainsKey(aItem);
        }
    }
}
