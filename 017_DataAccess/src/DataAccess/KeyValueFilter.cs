/*
 * Answers key lookups against a configuration object that a provider supplies, as a RecordStore
 * subclass. A key of the form "prefix:name" is split at its first colon, and the lowercased prefix
 * chooses which IConfigReader call answers: folder, locale, mapping, alias, enabled flag, host, or
 * one tag picked through a handler. The provider field is set in the constructor and read by every
 * lookup, listing and setting method. GetMessageTypeValues is the shared helper that turns a
 * profile name into its tag list, for both FindNodes and the handler branch of GetValue.
 */
using System;
using System.IO;
using MelmeTro.core.j2cs;
using MelmeTro.core;

namespace DataAccess
{
	sealed class KeyValueFilter : RecordStore
	{
		/// <summary>
		/// Set once in the constructor; the lookup and setting methods check it for null before
		/// use.
		/// </summary>
		IProviderContext provider = null;

		public KeyValueFilter()
		{
			provider = NullFactory.CreateNullValue();
			ConnectionString = nsoftware.IPWorks.ECertMgr.Ⴍ(11, 6, 675270548);
		}

        public override ConfigNode SelectNode(string a, bool b)
        {
            // Both arguments are ignored; each call builds a fresh instance with its own provider
            // and connection string.
            return new KeyValueFilter() as ConfigNode;
        }

		public override string GetValue(string a, bool b)
		{
			// Default prefix when the key has no colon; in that case key stays the whole input.
			string c = ResponseParser.DecodeStringAlternate(5, 333513047, 'w');
            string key = a;
            // The split is at the first colon only: "Abc:x:y" gives c = "abc" and key = "x:y".
            // Only the prefix is lowercased.
            int indx = a.IndexOf(':');
            if (indx != -1)
            {
                c = ConfigParser.ToLowerInvariant(MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, indx));
                key = MelmeTro.core.j2cs.Converter.GetSubstring(a, indx + 1);
            }

            string e = null;
            if (provider == null)
                return e;

            // Each branch casts this object to IConfigReader; a prefix that matches no branch
            // leaves e null.
            object d = provider.GetConfig();

            if (c.Equals(ResponseParser.DecodeStringAlternate(5, 333513047, '\u0013')))
            {
                // This test compares the whole input a, prefix included, not the split key.
                if (ConfigParser.EqualsInvariantIgnoreCase(a, StringResolver.DecodeString(8L, null, 994171253, 2)))
                {
                    // An IOException from the locale read is rethrown as MIRORELException with the
                    // original message appended.
                    try { return ((IConfigReader)d).GetLocale() as string; }
                    catch (IOException err)
                    {
                        throw new MelmeTro.MIRORELException(ResponseParser.DecodeStringFromTable(1, 851950268, '\u000C'), ResponseParser.DecodeStringAlternate(5, 333535474, '\u00A0') + ProtocolException.FormatException(err));
                    }
                }
                // Reached when the locale test fails, so key is looked up as a folder.
                e = ((IConfigReader)d).GetFolder(key);
            }
            else if (c.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'b', 278978784)) || c.Equals(MelmeTro.Formatters.toitalic.Ⴃ(991548056, ')', 2)))
            {
                e = ((IConfigReader)d).GetMapping(key);
            }
            else if (c.Equals(StringResolver.DecodeString(1L, null, 994171299, 6)))
            {
                // This branch returns directly instead of falling through to e.
                ConnectionState2 handler = ConfigParser.FindHandler(key);
                if (handler == null)
                    return null;

                JavaVector v = GetMessageTypeValues(handler.Prefix);
                if (v == null || v.Size() <= 0)
                    return null;

                // Without escaping the first tag is used; with escaping Index is one-based, so
                // Index 1 gives element 0 and Index 0 gives -1, which fails the range check and
                // returns null.
                int index = 0;
                if (handler.IsEscaped)
                    index = handler.Index - 1;

                if (index >= 0 && index < v.Size())
                    return MelmeTro.core.Utilities.GetValueAsString(v.Get(index), null);
                return null;
            }
            else if (c.Equals(ResponseParser.DecodeStringAlternate(3, 333521372, '\u000C')))
            {
                e = ((IConfigReader)d).GetAlias(key);
            }
            else if (c.Equals(ReturnValueCommand.DecodeTableEntry(1079500689, 5, 2, 1L)))
            {
                if (ConfigParser.EqualsInvariantIgnoreCase(key, StringResolver.DecodeString(2L, null, 994171357, 1)))
                    e = SubExpressionWrapper.ToText<object>(((IConfigReader)d).IsEnabled(), '˶', 693);
            }
            else if (c.Equals(DaemonDataSourceFactory.ResolveName('1', 6, 1485135118, typeof(MessageBuilder))))
            {
                if (ConfigParser.EqualsInvariantIgnoreCase(key, MelmeTro.core.ConnectionOption.DecodeString(10, 1116038089, 6)))
                    e = ((IConfigReader)d).GetHost() ?? ResponseParser.DecodeStringAlternate(2, 333513040, 'Ì');
            }
            return e;
		}

		public override JavaVector FindNodes(string a, bool b)
		{
			// Only inputs whose lowercase form starts with the prefix string go to the profile
			// lookup; the first five characters are then skipped to get the profile name.
			if (provider == null || provider.GetConfig() == null || a == null || !Utilities.ToLowerCaseInvariant(a).StartsWith(ResponseParser.DecodeStringFromTable(6, 851949826, 'X')))
			{
				return base.FindNodes(a, b);
			}
			return GetMessageTypeValues(MelmeTro.core.j2cs.Converter.GetSubstring(a, 5));
		}

		public override MelmeTro.core.j2cs.JavaVector BuildValueList(string a, bool b) 
		{
			// A null pattern is replaced by a default pattern.
			if (a == null)
				a = ResponseParser.DecodeStringFromTable(3, 851956683, '\u0011');

			JavaVector ret = new JavaVector();

			string[] metatypes = new string[]{StringResolver.DecodeString(10L, null, 994171249, 6)};
			if (provider == null)
				return ret;

			// Roles, profiles and aliases are each given their own prefix and kept when
			// StringMatcher.Match accepts them against the pattern, in that order, followed by the
			// fixed metatype entry.
			string[] types = provider.GetConfig().GetRoles();
			for (int i = 0; i < types.Length; i++)
            {
                string rec = MelmeTro.core.ConnectionOption.DecodeString(5, 1116038142, 3) + types[i];

                if (MelmeTro.core.StringMatcher.Match(rec, a))
                {
                    ret.Add(rec);
                }
			}

			types = provider.GetConfig().GetProfiles();
			for(int i = 0; i < types.Length; i++)
			{
                String rec = ResponseParser.DecodeStringFromTable(2, 851949830, 'X') + types[i];

                if (StringMatcher.Match(rec, a))
                {
                    ret.Add(rec);
                }
			}

			types = provider.GetConfig().GetAliases();
			for(int i = 0; i < types.Length; i++)
			{
                string rec = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '¸', 278978853) + types[i];

				if (StringMatcher.Match(rec, a))
				{
					ret.Add(rec);
				}
			}

			foreach (string rec in metatypes)
			{
                string type = rec;
				if (StringMatcher.Match(type, a))
				{
                    ret.Add(rec);
				}
            }

			return ret;
		}

		public override void SetValue(string a, string b)
		{
			// Only the part after the first colon is checked; any prefix is ignored.
			string key = a;
			int indx = a.IndexOf(':');
			if (indx != -1)
				key = MelmeTro.core.j2cs.Converter.GetSubstring(a, indx + 1);

			// Unlike GetValue, this comparison is case-sensitive, and any other key throws.
			if (!key.Equals(StringResolver.DecodeString(8L, null, 994171342, 0)))
				throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675253684), MelmeTro.core.ConnectionOption.DecodeString(4, 1116038115, 3));

			if (provider != null)
				provider.GetConfig().SetTimeoutValue(b);
		}

        /// <summary>
        /// Returns null for a missing provider, config or name, when no profile matches, or when
        /// matching profiles have no tags; the first case-insensitive match with tags wins.
        /// </summary>
        JavaVector GetMessageTypeValues(string a)
        {
            object cachedList = null;
            if (provider == null || provider.GetConfig() == null || Utilities.IsNullOrEmpty(a))
                return null;

            cachedList = provider.GetConfig();
            string[] types = ((IConfigReader)cachedList).GetProfiles();

            for (int i = 0; i < types.Length; i++)
            {
                if (Utilities.EqualIgnoreCaseInvariant(a, types[i]))
                {
                    String[] msgs = ((IConfigReader)cachedList).GetTags(types[i]);
                    if (msgs != null && msgs.Length > 0)
                    {
                        JavaVector v1 = new JavaVector();
                        for (int j = 0; j < msgs.Length; j++)
                        {
                            v1.Add(msgs[j]);
                        }
                        return v1;
                    }
                }
            }
            return null;
        }

        static KeyValueFilter()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }

    }
}
