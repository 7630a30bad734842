namespace App.Messaging
{
    /// <summary>
    /// Constant operand.
    /// </summary>
    internal class ScalarValue : RankedValue
    {
        /// <summary>
        /// Shared instances are returned. Replace on a ScalarValue does nothing, so these constants
        /// cannot be changed through it.
        /// </summary>
        public static ScalarValue One = new ScalarValue(1,"1");

        public static ScalarValue MinusOne = new ScalarValue(-1, "-1");

        public static ScalarValue Zero = new ScalarValue(0, "0");

        public static ScalarValue NullValue = new ScalarValue(null, "<null>");

        private string label;

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ScalarValue(object x, string l) : this(x, l, -99) { }


        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ScalarValue(object x, string l, int n) : base(x, n)
        {
            label = l;
        }

        /// <summary>
        /// Deep clone.
        /// </summary>
        /// <returns>Clone of given operand.</returns>
        public virtual IValue Copy()
        {
            return new ScalarValue(GetRawValue(), label, GetFormatCode());
        }
        
        /// <summary>
        /// NoOp operation, as constant cannot be changed.
        /// </summary>
        public override void Replace(object v)
        {
            // noop
        }

        /// <summary>
        /// Sets result of constant expression calculation again.
        /// </summary>
        public override void CacheConverted(object v)
        {
            // This bypasses the no-op Replace, so a cached conversion still updates the stored
            // value.
            base.Replace(v);
        }

        /// <summary>
        /// Returns string representation of constant parameter.
        /// </summary>
        public override string ToString()
        {
            // A null label prints as NullValue's label, "<null>".
            if (label != null)
            {
                return label;
            }
            return NullValue.ToString();
        }    
    }
}
