/*
 * Base for aggregate SQL functions that only describe their result when prepared. Evaluate always
 * returns null, and the class reports itself as deterministic, server-side and aggregate. Prepare
 * requires exactly one argument and first asks CreateDynamicArgument for column metadata. If that
 * gives nothing, it falls back to the argument's static value. Subclasses change the result column
 * type by overriding CreateDynamicArgument, and pass one of the name constants below to a
 * constructor.
 */
namespace App.Messaging
{
    internal abstract class AggregateFunctionNames : SqlFunctionBase {
        protected AggregateFunctionNames(System.String name, int returnType) : base(name, returnType, 1, 1) {
        }
        /// <summary>
        /// Used by aggregates without their own type code; -99 is passed as the return type, with
        /// the same trailing values as the other constructor.
        /// </summary>
        protected AggregateFunctionNames(System.String name) : base(name, -99, 1, 1) {
        }
        /// <summary>
        /// Returns null when the argument is not bound to a column; otherwise builds metadata named
        /// after this function that copies the column's data type and size unchanged.
        /// </summary>
        protected virtual EvdeFen.Sql.IFunctionArg CreateDynamicArgument(EvdeFen.Sql.IFunctionArg[] args)
        {
            EvdeFen.Sql.ColumnInfo binding = args[0].GetDynamicBinding();
            if (binding == null)
            {
                return null;
            }
            return new FunctionArgument(new EvdeFen.Sql.MetaInfo(-1, "", "", "", "", GetName(), GetName(), binding.GetDataType(), 0, binding.GetColumnSize(), 0, 0, false, false, false, true, true, false, false, null, null, null), null);
        }
        public override bool IsDeterministic()
        {
            return true;
        }
        public override object Evaluate(object[] args)
        {
            return null;
        }
        public override bool IsServerSideFunction()
        {
            return true;
        }
        public override bool IsAggregateFunction()
        {
            return true;
        }
        public override EvdeFen.Sql.IFunctionArg Prepare(EvdeFen.Sql.IFunctionArg[] args)
        {
            if (args.Length != 1)
            {
                throw new System.Exception("Wrong list of parameters in the aggregate function " + GetName());
            }
            EvdeFen.Sql.IFunctionArg dynamicArgument = CreateDynamicArgument(args);
            if (dynamicArgument != null)
            {
                return dynamicArgument;
            }
            // A missing static binding is replaced by the shared null SqlValue instance, so the
            // returned argument always carries a value object.
            EvdeFen.Sql.SqlValue staticValue = args[0].GetStaticBinding();
            if (staticValue == null)
            {
                staticValue = EvdeFen.Sql.SqlValue.GetNullValueInstance();
            }
            return new FunctionArgument(null, staticValue);
        }
        public static readonly System.String AverageName = "AVG";
        public static readonly System.String StdevName = "STDEV";
        public static readonly System.String StdevPName = "STDEVP";
        public static readonly System.String VarName = "VAR";
        public static readonly System.String VarPName = "VARP";
        public static readonly System.String MedianName = "MEDIAN";
        public static readonly System.String SumName = "SUM";
        public static readonly System.String MaxName = "MAX";
        public static readonly System.String MinName = "MIN";
        public static readonly System.String CountName = "COUNT";
        public static readonly System.String CountBigName = "COUNT_BIG";
    }
}
