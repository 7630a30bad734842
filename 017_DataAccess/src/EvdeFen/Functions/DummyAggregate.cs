using EvdeFen.Sql;

namespace EvdeFen.Functions
{
	/// <summary>
	/// The base of 017's aggregates: 015's AggregateFunctionNames under the names they call (the
	/// aggregate names, and OnPrepare for the result column of a bound argument).
	/// </summary>
	internal abstract class DummyAggregate : App.Messaging.AggregateFunctionNames
	{
		public static readonly string Avg = AverageName;
		public static readonly string Stdev = StdevName;
		public static readonly string StdevP = StdevPName;
		public static readonly string Var = VarName;
		public static readonly string VarP = VarPName;
		public static readonly string Median = MedianName;
		public static readonly string Sum = SumName;
		public static readonly string Max = MaxName;
		public static readonly string Min = MinName;
		public static readonly string Count = CountName;
		public static readonly string CountBig = CountBigName;

		protected DummyAggregate(string name, int returnType) : base(name, returnType)
		{
		}

		protected DummyAggregate(string name) : base(name)
		{
		}

		protected override IFunctionArg CreateDynamicArgument(IFunctionArg[] args)
		{
			return OnPrepare(args);
		}

		protected virtual IFunctionArg OnPrepare(IFunctionArg[] args)
		{
			return base.CreateDynamicArgument(args);
		}
	}
}
