/*
 * Adds an inner IValue to CountedValue. The constructor sets Wrapped to a Value holding decimal
 * zero, GetWrapped returns it, and SetWrapped replaces it. ParseState is a nested struct grouping
 * offsets, flags, token buffers and operand streams.
 */
using execmodel;
using System.Runtime.InteropServices;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class WrappedValue : CountedValue
    {
        static WrappedValue()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        /// <summary>
        /// Because Wrapped starts as decimal zero, GetWrapped returns a value even before any
        /// SetWrapped call.
        /// </summary>
        public WrappedValue(object a) : base(a)
        {
            ((CountedValue)this).Wrapped = new execmodel.Value((object)new decimal(0));
        }
        
        public IValue GetWrapped()
        {
            IValue result;
            object wrapped = ((CountedValue)this).Wrapped;
            result = wrapped as IValue;
            return result;
        }
        
        public void SetWrapped(IValue a)
        {
            ((CountedValue)this).Wrapped = a;
        }
        
        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder the fields, so this struct cannot be marshalled
        /// to native code that expects a fixed layout.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ParseState
        {
            internal CacheWarmer Header;
            
            internal ByteBuffer6 FirstToken;
            
            internal ByteBuffer6 SecondToken;
            
            internal bool IsQuoted;
            
            internal int Position;
            
            internal ItemList Mode;
            
            internal long StartOffset;
            
            internal long EndOffset;
            
            internal bool IsEscaped;
            
            internal ByteStream LeftOperand;
            
            internal ByteStream RightOperand;
            
            internal bool HasPrefix;
            
            internal int Depth;
            
            internal int Length;
            
            internal bool IsComplete;
        }
    }
}
