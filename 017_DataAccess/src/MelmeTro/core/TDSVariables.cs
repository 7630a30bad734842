/*
 * Keeps a list of typed TDS session variables and looks them up by name. The constructor declares
 * NVARCHAR and BIT variables, then assigns the version value. Declare skips any name that Find
 * already matches, and Set needs the name to be declared first.
 */
using System;

namespace MelmeTro.core
{
    public class TDSVariables
    {
		public const string SPID_STRING = "@@SPID";
		public const string VERSION_STRING = "@@VERSION";
		public const string REQUIRE_SSL_BOOLEAN = "@@REQUIRE_SSL";
		public const string ENABLE_SSL_BOOLEAN = "@@ENABLE_SSL";

		private static String VERSION = MelmeTro.Formatters.toitalic.DecodeString(991495917, 'è', 1);

		private MelmeTro.core.j2cs.JavaArrayList<TDSVariable> _variables;

		public TDSVariables ()
		{
			_variables = new MelmeTro.core.j2cs.JavaArrayList<TDSVariable>();

			Declare(TDSVariables.VERSION_STRING, TDS.Core.TDS_TYPE_INFO.NVARCHARTYPE);
			Declare(nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675243686), TDS.Core.TDS_TYPE_INFO.NVARCHARTYPE);
            Declare(REQUIRE_SSL_BOOLEAN, TDS.Core.TDS_TYPE_INFO.BITNTYPE);
            Declare("@@ENABLE_ESP", TDS.Core.TDS_TYPE_INFO.BITNTYPE);

			Set(VERSION_STRING, VERSION);	
		}

		public void Declare(String name, TDS.Core.TDS_TYPE_INFO typeInfo)
		{
			var variable = Find(name);

			if (variable == null)
			{
				variable = new TDSVariable(name, typeInfo);
				_variables.Add(variable);
			}
		}

		public void Set(String name, object value)
		{
			var variable = Find(name);
			// The name must already be declared, because Find returns null when no variable
			// matches.
			variable.SetValue(value);
		}

        public TDSVariable Find(String name)
        {
			TDSVariable variable = null;
			// Linear scan in declaration order, where the first variable whose Match accepts the
			// name wins.
			foreach (var v in _variables)
			{
				if (v.Match(name))
				{
					variable = v;
					break;
				}
			}

			return variable;
		}

		public MelmeTro.core.j2cs.JavaArrayList<TDSVariable> GetAllVariable()
		{
			// Returns the field's own list, so callers that change it change this instance's
			// variables.
			return _variables;
		}
    }
}
