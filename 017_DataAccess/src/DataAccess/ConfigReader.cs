/*
 * Builds a conditional node from a parsed TreeNode: two tokenized operands and a comparison mode,
 * either exact, pattern or regular expression. The constructor reads the node's settings and fails
 * fast on unknown or missing ones. SetSession evaluates the condition against a FeedContext, then
 * runs either the node's child targets or the else branch. BindChannel attaches that else branch,
 * and SetContext writes the node's definition back out through a QueryFormatter.
 */
using System;
using System.Text.RegularExpressions;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class ConfigReader : IResultTarget, IChannelBinder
	{
		static ConfigReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// Built once per type, before any instance exists, so every reader shares the same
			// ConnectionOptions used to build its result text.
			ConfigReader.SharedInfo = new ConnectionOptions(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675279705), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675267586), StringResolver.DecodeString(14L, null, 994168944, 3), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675267594), new string[0]);
		}

		public ConfigReader(TreeNode A_0)
		{
			this.state = new nsoftware.IPWorks.EUDPPort.Ⴐ();
			this.state.Ⴓ = null;
			this.mode = 0;
			this.state.fkf = A_0;
			// The result text is computed up front because GetResultText feeds both the error
			// messages below and WriteDefinition.
			this.state.Ⴓ = (ConfigReader.SharedInfo.BuildQueryText(A_0) as string);
			this.elseBranch = null;
			// The mode text starts from a decoded default, so a node without a mode setting still
			// goes through the three-way mode check at the end.
			object obj = StringResolver.DecodeString(14L, null, 994166447, 2);
			JavaEnumeration settings = (JavaEnumeration)this.state.fkf.values.Elements();
			while (settings.HasMoreElements())
			{
				ConnectionSetting setting = (ConnectionSetting)settings.NextElement();
				object obj2 = setting.GetName();
				string text = setting.GetDescription();
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)obj2, ResponseParser.DecodeStringFromTable(6, 851944309, 'a')))
				{
					this.state.Ⴈ = new PathTokenizer(text, this.state.fkf);
				}
				else
				{
					if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(obj2 as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EvdeFenConnection.Properties), 8, 1094170415)))
					{
						obj = text;
					}
					else
					{
						if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)obj2, MelmeTro.core.ConnectionOption.DecodeString(5, 1116022928, 4)))
						{
							this.state.Ⴅ = new PathTokenizer(text, this.state.fkf);
						}
						else
						{
							// Any setting name outside the three recognized ones rejects the whole
							// node.
							throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '3', 278985568), (string)obj2, TDS.Core.TDS_Token.DecodeCachedString(typeof(ByteWordConverter), 5, 1094158635), 'ǩ', 387), this.state.fkf);
						}
					}
				}
			}
			// Both operands are mandatory, so Matches can read both without null checks.
			if (this.state.Ⴅ == null || this.state.Ⴈ == null)
			{
				throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(13L, null, 994168844, 6), this.GetResultText(), TDS.Core.TDS_Token.DecodeCachedString(typeof(ConditionalFormula), 4, 1094158634), 'ˬ', 646), this.state.fkf);
			}
			if (SmpSessionTable.KeysEqual<string, string>((string)obj, StringResolver.DecodeString(12L, null, 994166445, 0), '˔', 'ʺ'))
			{
				this.mode = 0;
				return;
			}
			if (SmpSessionTable.KeysEqual<string, string>((string)obj, ResponseParser.DecodeStringAlternate(2, 333534633, 'Q'), 'α', 'ϟ'))
			{
				this.mode = 1;
				return;
			}
			if (SmpSessionTable.KeysEqual<string, string>((string)obj, MelmeTro.core.ConnectionOption.DecodeString(0, 1116038895, 3), 'Â', '¬'))
			{
				this.mode = 2;
				return;
			}
			// A mode text that matches none of the three constants is rejected rather than falling
			// back to a default mode.
			throw new QueryException(this.GetResultText(), MelmeTro.Formatters.toitalic.Ⴃ(991535741, '\u0097', 4), this.state.fkf);
		}

		public void SetSession(FeedContext A_0)
		{
			// NotifyStart is always paired with NotifyEnd by the finally block, even when a child
			// throws.
			A_0.SetLevel(this.state.fkf.kind);
			A_0.NotifyStart(this);
			try
			{
				if (ConfigReader.Matches(this, A_0))
				{
					JavaEnumeration children = (JavaEnumeration)((JavaVector)this.state.fkf.GetCacheList()).Elements();
					while (children.HasMoreElements())
					{
						// Child nodes whose tag is not set are skipped.
						IResultTarget target = (IResultTarget)((TreeNode)children.NextElement()).tag;
						if (target != null)
						{
							target.SetSession(A_0);
						}
					}
				}
				else if (this.elseBranch != null)
				{
					this.elseBranch.SetSession(A_0);
				}
			}
			catch (MIRORELException ex)
			{
				// The context is told about the failure, but the exception still propagates to the
				// caller.
				A_0.NotifyError(this, ex);
				throw;
			}
			finally
			{
				A_0.NotifyEnd(this);
			}
		}

		public static bool Matches(ConfigReader A_0, FeedContext A_1)
		{
			bool result = false;
			// Both segments are read from the context on every call, so operands can change
			// between evaluations.
			string value = A_0.state.Ⴅ.ReadSegment(A_1);
			string text = A_0.state.Ⴈ.ReadSegment(A_1);
			switch (A_0.mode)
			{
				case 0:
					if (SmpSessionTable.KeysEqual<string, string>(text, value, 'ä', '\u008A'))
					{
						result = true;
					}
					break;
				case 1:
					if (MelmeTro.core.StringMatcher.Match(value, text))
					{
						result = true;
					}
					break;
				case 2:
					// The compiled pattern is cached and is rebuilt only when none exists yet or
					// the pattern tokenizer reports IsComplete().
					if (A_0.state.Ⴃ == null || A_0.state.Ⴈ.IsComplete())
					{
						A_0.state.Ⴃ = new Regex(text);
					}
					Group match = ColumnNormalizer.MatchRegex<Regex, string>(A_0.state.Ⴃ, value, 1011, 989);
					if (Envelope.GroupSucceeded<Group>(match, '͉', 809))
					{
						result = true;
					}
					break;
			}
			// Any mode outside 0 to 2 yields false, but the constructor only ever assigns those
			// three.
			return result;
		}

		public void BindChannel(TreeNode A_0)
		{
			if (A_0.tag is PartNode)
			{
				// The node is detached from this reader's children so the else part is not also
				// run as a normal child. A later PartNode replaces an earlier one.
				this.state.fkf.RemoveNode(A_0);
				this.elseBranch = (PartNode)A_0.tag;
			}
		}

		public string GetResultText()
		{
			return this.state.Ⴓ;
		}

		public void SetContext(BufferedWriter A_0)
		{
			if (A_0 is QueryFormatter)
			{
				this.WriteDefinition((QueryFormatter)A_0);
			}
			else
			{
				// Writers other than QueryFormatter cannot render the node, so they receive the
				// result text as a failure.
				A_0.Fail(this.GetResultText());
			}
		}

		private void WriteDefinition(QueryFormatter A_0)
		{
			if (this.state.fkf != null)
			{
				A_0.AppendNode(this.state.fkf).AppendNewLine();
			}
			A_0.Append2(StringResolver.DecodeString(9L, null, 994168905, 6));
			A_0.AppendValues(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675268077), new object[]
			{
				this.GetResultText(),
				this.state.Ⴈ,
				this.mode,
				this.state.Ⴅ
			}).Append2(ResponseParser.DecodeStringAlternate(8, 333517654, '\u009B'));
			A_0.AppendCurrent().Append2(MelmeTro.Formatters.toitalic.Ⴃ(991532421, '©', 0)).AppendNewLine().EndBlock();
			// Children are written in order, nested inside this node's block. The else branch
			// follows and the closing text comes last.
			JavaEnumeration children = (JavaEnumeration)((JavaVector)this.state.fkf.GetCacheList()).Elements();
			while (children.HasMoreElements())
			{
				IResultTarget target = (IResultTarget)((TreeNode)children.NextElement()).tag;
				if (target != null)
				{
					target.SetContext(A_0);
				}
			}
			if (this.elseBranch != null)
			{
				A_0.TrimTrailing().Append2(DaemonDataSourceFactory.ResolveName('\u009D', 4, 1485124680, typeof(execmodel.ScalarGroupsSubQuery))).AppendNewLine().EndBlock();
				this.elseBranch.SetContext(A_0);
			}
			A_0.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(5, 333518269, '\r')).AppendNewLine();
		}

		internal static ConnectionOptions SharedInfo;

		private int mode;

		private IResultTarget elseBranch;

		private nsoftware.IPWorks.EUDPPort.Ⴐ state;
	}
}
