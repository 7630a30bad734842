/*
 * Process-wide static settings: two string-to-Type lookup maps, a factory that builds a
 * SessionImpl from connection settings, and a PropertyBag of feature options.
 */
namespace App.Errors
{
	internal class DataSourceSettings
	{
		public static LookupMap<string, System.Type> TypeCache = new LookupMap<string, System.Type>();
		public static LookupMap<string, System.Type> FallbackType = null;
		
		public static DriverConnection CreateSession(ConnectionSettings settings, RequestContext context)
		{
			DriverConnection db = new SessionImpl(settings);

			return db;
		}
		/// <summary>
		/// Its initializer runs before the static constructor body, so Options already exists when
		/// the constructor fills it.
		/// </summary>
		public static PropertyBag Options = new PropertyBag();
		
		static DataSourceSettings()
		{
			// Each FeatureKind gets one value: mostly booleans, plus strings, a FormatOptions
			// instance and a string array.
			Options.P(FeatureKind.Option116, true);
			Options.P(FeatureKind.DbSeq, false);
			Options.P(FeatureKind.Option112, true);
			Options.P(FeatureKind.VarcharQuery, true);
			Options.P(FeatureKind.ConnPropsAreLocked, true);
			Options.P(FeatureKind.NomnlAcct, "General");
			Options.P(FeatureKind.WebFarmTstStzType, true);
			Options.P(FeatureKind.SmalltalkQuoteStr, true);
			Options.P(FeatureKind.SmalltalkQuoteStrCmd, true);
			Options.P(FeatureKind.FtrvlDT, "\"");
			Options.P(FeatureKind.RsltSt, "\"");
			Options.P(FeatureKind.ExcelQuoteStr, new FormatOptions());
			Options.P(FeatureKind.DcmlStrRndMode, false);
			Options.P(FeatureKind.GpCdPvtResltSt, true);
			Options.P(FeatureKind.WebFarmMeta, new string[] {"Server", "ServiceName"});
		}
	}
}
