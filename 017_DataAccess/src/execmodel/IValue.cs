namespace execmodel
{
    public interface IValue
    {
        object GetValue();
        void SetValue(object value);
        /// <summary>
        /// Fixes the value as a constant.
        /// </summary>
        void FixConstant(object value);
        bool GetIsNull();
        int CompareTo(IValue value);
        int SystemType();
        /// <summary>
        /// The system type and the EvdeFen type code are separate codes.
        /// </summary>
        int EvdefenType();
    }
}
