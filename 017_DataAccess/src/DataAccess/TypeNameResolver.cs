/*
 * Supplies the token values for its base class's template expansion. It compares the requested
 * token with a chain of decoded names using EqualIgnoreCase and returns the decoded value paired
 * with the first match, or null when none matches. It also holds a helper that reads a web
 * response's last-modified time when two short arguments agree. A static constructor registers a
 * resource resolver before the type is first used. Two auto-layout structs bundle an events
 * interface and a group of connection fields.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class TypeNameResolver : TemplateExpander
	{
		/// <summary>
		/// Every candidate name is decoded anew on each call and compared with the argument. The
		/// first branch that matches decides the result, so later branches are never evaluated once
		/// one succeeds.
		/// </summary>
		protected internal override string ResolveToken(string a)
		{
			object b;
			if (MelmeTro.core.Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('Ù', 0, 1485122101, typeof(MelmeTro.Formatters.psvescape)), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 6, '¢', 278977033);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079448925, 31, 1, 9L), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ö', 278977194);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(8, 333527715, ']'), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 2, '|', 278977266);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.DecodeString(8, 8, 675277594), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Õ', 278977837);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991530192, '\u008F', 1), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Ê', 278978334);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u0097', 4, 1485122077, typeof(execmodel.BaseValue.ReversedDoubleOperand)), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 7, 'k', 278978528);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079448949, 0, 2, 10L), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u008E', 278970925);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(2, 333528395, '´'), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 2, 'é', 278971362);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.DecodeString(11, 0, 675277619), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Û', 278971832);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.ConnectionOption.DecodeString(12, 1116035605, 0), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 5, '¦', 278971984);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.DecodeString(991530230, 'X', 7), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u008A', 278972112);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(3, 851940702, '\u001B'), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 1, 'h', 278972183);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('Ù', 0, 1485122168, typeof(execmodel.UnionStatement)), a))
			{
				b = nsoftware.IPWorks.ECertMgr.DecodeString(5, 2, 675277681);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(StringResolver.DecodeString(7L, null, 994173357, 7), a))
			{
				b = ResponseParser.DecodeStringFromTable(7, 851940659, 'Å');
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079449009, 17, 6, 5L), a))
			{
				b = MelmeTro.core.MIMEPart.DecodeString(null, 3, 'X', 278972123);
			}
			else if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0099', 278977066), a))
			{
				b = TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock640), 1, 1094180653);
			}
			else
			{
				// A token with no matching branch resolves to null, and the base class passes that
				// null straight into ReplaceString.
				b = null;
			}
			return (string)b;
		}

		/// <summary>
		/// Returns the response's LastModified only when c XOR b equals 39; for example, b = 7 and
		/// c = 32 give 7 ^ 32 = 39. Any other pair returns default(DateTime), which is
		/// DateTime.MinValue, without reading the response.
		/// </summary>
		internal static DateTime GetLastModified<T0>(T0 a, short b, short c) where T0 : HttpWebResponse
		{
			if ((c ^ b) == 39)
			{
				return a.LastModified;
			}
			return default(DateTime);
		}

		public TypeNameResolver() : base()
		{
		}

		static TypeNameResolver()
		{
			// Runs once, before the first instance is created or any static member is used, so the
			// registration is in place before ResolveToken can be reached.
			QueryNormalizer2.RegisterResourceResolver();
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct EventHolder
		{
			internal nsoftware.IPWorksEncrypt.IEIDEAEvents Events;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct ConnectionInfo
		{
			internal string Name;

			internal string Path;

			internal string Title;

			internal string Source;

			internal int Length;

			internal string Label;

			internal ItemList Kind;
		}
	}
}
