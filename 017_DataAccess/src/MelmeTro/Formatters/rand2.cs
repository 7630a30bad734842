namespace MelmeTro.Formatters
{
	/// <summary>
	/// Returns a random number (the RAND function as a formatter) (App.Messaging.RandFunction).
	/// </summary>
	public class rand2 : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			return new App.Messaging.RandFunction().GetValue(values, parameters);
		}

		/// <summary>
		/// The callback run to arm the next actions, and the settings validator.
		/// </summary>
		internal sealed class ArmState
		{
			internal System.Action<System.Collections.Generic.IList<string>> arm;
			internal global::DataAccess.ISettingsValidator Validator;
		}
	}
}
