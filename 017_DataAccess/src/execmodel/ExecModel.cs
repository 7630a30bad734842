using EvdeFen.Sql;

namespace execmodel
{
	/// <summary>
	/// The data-access layer that runs what the next source cannot: 015's ExecutionModel under
	/// 017's name, built on a connection and the next layer of its chain. ToTrace is its
	/// TracingEnabled; nothing turns filter propagation off, so DeactivatedFiltersPropagation stays
	/// false.
	/// </summary>
	internal partial class ExecModel : App.Messaging.ExecutionModel
	{
		public static bool DeactivatedFiltersPropagation;

		public static bool ToTrace
		{
			get { return TracingEnabled; }
			set { TracingEnabled = value; }
		}

		public ExecModel(IDataConnection dataConnection, IDataAccess dataAccess) : base(dataConnection, dataAccess)
		{
		}

		internal class ႳႷႷ { }
	}
}
