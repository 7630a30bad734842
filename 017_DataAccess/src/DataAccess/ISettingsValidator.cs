/*
 * Validates single names and lists or sets of names, is configured with broker settings and a
 * TraceListener, and returns the collected errors.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace DataAccess {
  internal interface ISettingsValidator {
     bool IsValidName(string name);
     /// <summary>
     /// IsValidList and IsValidSet take the same IList&lt;string&gt; type.
     /// </summary>
     bool IsValidList(IList<string> names);
     bool IsValidSet(IList<string> names);
     void Configure(MelmeTro.core.SQLBrokerSettings settings, TraceListener listener);
     List<string> GetErrors();
  }
}
