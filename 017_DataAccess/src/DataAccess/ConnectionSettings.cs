/*
 * Turns a parsed tree node's name/value settings into one conditional step, tests that condition
 * against a FeedContext, and, when it holds, runs the step's child targets followed by an optional
 * chained successor. The node-taking constructor reads the settings into the tokenizer and string
 * fields. SetSession asks EvaluateMatch for the result, which reads those fields and may pop an
 * entry from the context. Filter expression results are shared across all instances through one
 * static cache. SetContext and WriteQuery walk the same child and successor structure to write a
 * textual dump of the step.
 */
using System;
using System.Data;
using System.Text;
using System.Runtime.CompilerServices;
using MelmeTro;
using MelmeTro.core;
using nsoftware;
using TDS;

namespace DataAccess {
internal class ConnectionSettings : IResultTarget, IChannelBinder { 
  protected internal PathTokenizer Primary;
  protected internal string Host;
  protected internal IResultTarget Successor;
  protected internal PathTokenizer Secondary;
  protected internal string Mode;
  protected internal PathTokenizer Fallback;
  protected internal PathTokenizer Filter;
  protected internal TreeNode Node;
  /// <summary>
  /// Holds the text used as the first argument of every QueryException raised here and returned by
  /// GetResultText.
  /// </summary>
  private FeedSession.StringHolder resultText = new FeedSession.StringHolder();

  /// <summary>
  /// Static, so filter results computed by any instance are reused by every other instance whose
  /// Filter reads the same expression text.
  /// </summary>
  private static App.Messaging.LruCache<string, bool> matchCache;
  internal static readonly ConnectionOptions Defaults;

  /// <summary>
  /// Registers the resolver before the cache and Defaults are built, so the Defaults constructor
  /// and later string lookups run after registration.
  /// </summary>
  static ConnectionSettings() {
    QueryNormalizer2.RegisterResourceResolver();
    matchCache = new App.Messaging.LruCache<string, bool>();
    Defaults = new ConnectionOptions(MelmeTro.core.ConnectionOption.DecodeString(13, 1116037708, 0), ReturnValueCommand.DecodeTableEntry(1079500303, 1, 3, 8L), MelmeTro.core.ConnectionOption.DecodeString(4, 1116037706, 3), ReturnValueCommand.DecodeTableEntry(1079500338, 26, 7, 11L), new string[0]);
  }
        
  public ConnectionSettings() {
    Mode = ReturnValueCommand.DecodeTableEntry(1079456109, 7, 6, 10L);
    // The parameterless form has no node, so its result text comes from Defaults rather than from
    // a parsed tree.
    resultText.Text = Defaults.ResolveAlias(ResponseParser.DecodeStringAlternate(0, 333513042, '\u008A'));
  }

  public ConnectionSettings(TreeNode parseInfo) {
    // Default Mode, used when no setting overrides it.
    Mode = ReturnValueCommand.DecodeTableEntry(1079456108, 8, 7, 1L);
    Node = parseInfo;
    // Result text is set before the settings loop so that any exception thrown while reading
    // settings already carries it.
    resultText.Text = (string)Defaults.BuildQueryText(parseInfo);
    Successor = null;
    // Each element of Node.values is a ConnectionSetting whose name is matched case-insensitively
    // against six fixed names. Each match fills one field, and a repeated name overwrites the
    // earlier value.
    MelmeTro.core.j2cs.JavaEnumeration specs = (MelmeTro.core.j2cs.JavaEnumeration)Node.values.Elements();
    while (specs.HasMoreElements()) {
      ConnectionSetting item = (ConnectionSetting)specs.NextElement();
      object specType = item.GetName();
      object elem = item.GetDescription();
      if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(specType as string, StringResolver.DecodeString(15L, null, 994156103, 7))) {
        Primary = new PathTokenizer(elem as string, Node);
      } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)specType, MelmeTro.core.ConnectionOption.DecodeString(8, 1116022931, 7))) {
        Fallback = new PathTokenizer(elem as string, Node);
      } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(specType as string, ReturnValueCommand.DecodeTableEntry(1079494631, 11, 2, 14L))) {
        Host = (string) elem;
      } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(specType as string, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 0, 675264281))) {
        Secondary = new PathTokenizer(elem as string, Node);
      } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(specType as string, MelmeTro.core.ConnectionOption.DecodeString(7, 1116038929, 5))) {
        // Mode is stored lowercased, so every later comparison against Mode sees a single casing.
        Mode = MelmeTro.core.Utilities.ToLowerCaseInvariant((string)elem);
      } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase((string)specType, DaemonDataSourceFactory.ResolveName('a', 8, 1485123839, typeof(QueryParser)))) {
        Filter = new PathTokenizer(elem as string, Node);
      } else {
        throw new QueryException(resultText.Text, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'x', 278985572), specType as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(TftpTransfer), 8, 1094158630), 'ů', 261), Node);
      }
    }
    // A step needs either a Primary path or a Filter expression, because EvaluateMatch has nothing
    // to test without one of them.
    if (Primary == null && Filter == null) {
      throw new QueryException(resultText.Text, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(12L, null, 994166483, 7), resultText.Text, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.OutputStreamWriter), 3, 1094158637), 'Ç', 173), Node);
    }
  }

  /// <summary>
  /// Compares a field value a with an expected value b according to Mode. The first four recognised
  /// modes are equality tests: exact and case-insensitive, then their negations. The next two are
  /// ordering tests, and any other Mode yields false.
  /// </summary>
  private bool CompareValues(string a, string b) {
    bool c = false;
    if (SmpSessionTable.KeysEqual<string, string>(Mode, ReturnValueCommand.DecodeTableEntry(1079499133, 30, 0, 11L), 'ˡ', 'ʏ')) {
      return SmpSessionTable.KeysEqual<string, string>(a, b, 'ƫ', 'ǅ');
    } else if (SmpSessionTable.KeysEqual<string, string>(Mode, StringResolver.DecodeString(14L, null, 994166499, 4), 'Ȋ', 'ɤ')) {
      return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(a, b);
    } else if (SmpSessionTable.KeysEqual<string, string>(Mode, DaemonDataSourceFactory.ResolveName('à', 0, 1485123821, typeof(InflateState)), '3', ']')) {
      return !SmpSessionTable.KeysEqual<string, string>(a, b, '̕', 'ͻ');
    } else if (SmpSessionTable.KeysEqual<string, string>(Mode, ReturnValueCommand.DecodeTableEntry(1079499111, 6, 1, 1L), 'z', '\u0014')) {
      return !MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(a, b);
    }
    // Ordering modes first try both values as numbers, so "10" against "9" compares 10 with 9
    // rather than character by character.
    try {
      double aNum = ConnectionProxy.ParseNumber<string>(a, 'ǘ', 'ƺ');
      double bNum = ConnectionProxy.ParseNumber<string>(b, 'ª', 'È');
      // Only one of these two modes can match, and when neither does, or its comparison fails, c
      // stays false and the method returns false.
      if (SmpSessionTable.KeysEqual<string, string>(Mode, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675279826), '?', 'Q')) {
        if (aNum < bNum) {
          return true;
        }
      } else if (SmpSessionTable.KeysEqual<string, string>(Mode, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675279838), 'L', '"')) {
        if (aNum > bNum) {
          return true;
        }
      }
    } catch (System.Exception) {
      if (SmpSessionTable.KeysEqual<string, string>(Mode, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675279828), '˸', 'ʖ')) {
        if (AttributedResultSet.CompareStrings<string, string>(a, b, 735, 'ʖ') < 0) {
          c = true;
        }
      } else if (Mode.Equals(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 4, 675279838))) {
        if (a.CompareTo(b) > 0) {
          c = true;
        }
      }
    }
    return c;
  }

  /// <summary>
  /// Brackets the whole run with NotifyStart and NotifyEnd, and the finally block guarantees that
  /// NotifyEnd is called even when a child, the host check or the successor throws.
  /// </summary>
  public virtual void SetSession(FeedContext runtimeInfo) {
    runtimeInfo.SetLevel(Node.kind);
    runtimeInfo.NotifyStart(this);
    try {
      if (Matches(runtimeInfo)) {
        // Children run in list order, and each one gets the same runtimeInfo. A child whose tag is
        // null has no target attached and is skipped.
        MelmeTro.core.j2cs.JavaEnumeration children = (MelmeTro.core.j2cs.JavaEnumeration)((MelmeTro.core.j2cs.JavaVector)Node.GetCacheList()).Elements();
        while (children.HasMoreElements()) {
          TreeNode child = (TreeNode)children.NextElement();
          IResultTarget target = (IResultTarget)child.tag;
          if (target == null) continue;
          target.SetSession(runtimeInfo);
        }
      }

      // The Host check sits outside the Matches test, so it can raise its exceptions even when the
      // condition failed and no child ran.
      if (Host != null) {
        if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(Host, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u000F', 278985435))) {
          throw new RetryException(Node);
        } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(Host, MelmeTro.core.ConnectionOption.DecodeString(7, 1116038202, 7))) {
          throw new ConnectionOpenException(Node);
        }
      }

      // The successor runs whether or not this step matched. It is set only through BindChannel.
      if (Successor != null) {
        Successor.SetSession(runtimeInfo);
      }
    } catch (MelmeTro.MIRORELException ex) {
      runtimeInfo.NotifyError(this, ex);
      throw;
    } finally {
      runtimeInfo.NotifyEnd(this);
    }
  }

  protected internal virtual bool Matches(FeedContext runtimeInfo) {
    return EvaluateMatch(this, runtimeInfo);
  }

  /// <summary>
  /// Decides whether the step's condition holds. When a Filter is present, the result depends only
  /// on the Filter and the other path fields are ignored. Otherwise the method locates an item and
  /// an attribute name, then applies Mode to them.
  /// </summary>
  public static bool EvaluateMatch(ConnectionSettings instance, FeedContext runtimeInfo) {
    bool matches = false;
    if (instance.Filter != null) {
      string cacheKey = instance.Filter.ReadSegment(runtimeInfo);
      // An empty or null expression text is treated as not matching and is never cached.
      if (!MelmeTro.core.Utilities.IsNullOrEmpty(cacheKey)) {
        if (matchCache.Contains(cacheKey)) {
          matches = matchCache.Get(cacheKey);
        } else {
          App.Messaging.Expression includesEval = null;
          try {
            // The expression text is compiled and evaluated on every cache miss. Calculate
            // receives null rather than runtimeInfo, so the stored result is keyed only by the
            // text.
            includesEval = App.Messaging.Expression.Compile(cacheKey, 1);
          } catch (App.Messaging.ExpressionException e) {
            throw new QueryException(instance.GetResultText(), EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ü', 278986166), cacheKey, ReturnValueCommand.DecodeTableEntry(1079453613, 12, 7, 2L), MelmeTro.core.Utilities.GetExceptionMessage(e), '̎', '̒'), instance.Node);
          }
          if (includesEval != null) {
            object retValue;
            try {
              retValue = includesEval.Calculate(null);
            } catch (App.Messaging.ExpressionException e) {
              throw new QueryException(instance.GetResultText(), EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991532394, '´', 1), cacheKey, ReturnValueCommand.DecodeTableEntry(1079453610, 15, 0, 12L), MelmeTro.core.Utilities.GetExceptionMessage(e), 'ˇ', '˛'), instance.Node);
            }
            try {
              // The result is read as a boolean first. If that conversion fails, any non-empty
              // result counts as a match.
              matches = MelmeTro.core.Utilities.GetValueAsBool((string)retValue, false);
            } catch (MelmeTro.core.MIRORELOperationException) {
              matches = !MelmeTro.core.Utilities.IsNullOrEmpty((string)retValue);
            }
            matchCache.Put(cacheKey, matches);
          }
        }
      }
      return matches;
    }

    object item = null;
    string attr = null;
    // The item comes from the context entry named by Secondary, if one is set. Primary can replace
    // it below.
    if (instance.Secondary != null) {
      item = runtimeInfo.TryGetEntry(instance.Secondary.ReadSegment(runtimeInfo));
    }
    if (instance.Primary != null) {
      // A Primary such as "entry.attr" is split at its first '.'. The part before the dot names
      // the context entry, and the part from fnIndex + 1 onward names the attribute.
      int fnIndex = Sha256Variant.IndexOfChar<string>(instance.Primary.ReadSegment(runtimeInfo), '.', 767, 649);
      if (fnIndex != -1) {
        item = runtimeInfo.TryGetEntry(QueryFormatter.ExtractSegment<string>(instance.Primary.ReadSegment(runtimeInfo), 0, fnIndex, 619, 594));
        attr = ManagedRsa.DecodeConstant<string>(instance.Primary.ReadSegment(runtimeInfo), fnIndex + 1, 772, '̶');
      } else {
        // Without a dot, the whole Primary text is the attribute name. When Secondary is also
        // absent, the item is popped from the context, which consumes that entry.
        attr = instance.Primary.ReadSegment(runtimeInfo);
        if (instance.Secondary == null) {
          item = runtimeInfo.PopEntry();
        }
      }
    }

    // When no ConfigNode was found, one Mode matches outright and another fails quietly. A third
    // Mode is excluded from the error by the negated test and also returns false, while every
    // other Mode throws.
    ConfigNode node = item as ConfigNode;
    if (node == null) {
      if (SmpSessionTable.KeysEqual<string, string>(instance.Mode, ResponseParser.DecodeStringFromTable(3, 851952763, 'ù'), 'ŉ', 'ħ')) {
        matches = true;
      } else if (SmpSessionTable.KeysEqual<string, string>(instance.Mode, MelmeTro.core.ConnectionOption.DecodeString(12, 1116039045, 7), 'Ā', 'Ů')) {
        matches = false;
      } else if (!SmpSessionTable.KeysEqual<string, string>(instance.Mode, ReturnValueCommand.DecodeTableEntry(1079456109, 14, 6, 13L), 'Q', '?')) {
        string message = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0095');
        if (instance.Secondary != null) {
          message = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079499561, 9, 4, 14L), instance.Secondary.ReadSegment(runtimeInfo), 536, 526);
        }
        // When both paths are set, the message built from Primary replaces the one built from
        // Secondary.
        if (instance.Primary != null) {
          message = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('8', 7, 1485124108, typeof(FileReadStream)), instance.Primary.ReadSegment(runtimeInfo), 48, 38);
        }
        throw new QueryException(instance.GetResultText(), QueryPreparationStatement.ConcatenateValues<string, string>(message, TDS.Core.TDS_Token.DecodeCachedString(typeof(CollectionFormulaRewriter), 4, 1094188052), 602, 588), instance.Node);
      }
      return matches;
    }

    // attr stays null only when Primary is unset, that is, when a node was found through Secondary
    // alone.
    if (attr == null) {
      if (instance.Mode.Equals(ReturnValueCommand.DecodeTableEntry(1079456108, 5, 7, 7L))) {
        matches = true;
      } else if (!instance.Mode.Equals(ResponseParser.DecodeStringFromTable(3, 851952763, '4'))) {
        throw new QueryException(instance.GetResultText(), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 7, 675269647), instance.Node);
      }
      return matches;
    }

    string attrValue = null;
    // count is the number of children named attr in the node. It separates a missing attribute
    // (0), a single one, and repeated ones.
    int count = node.CountChildren(attr);
    string value = null;
    if (instance.Fallback != null) {
      value = instance.Fallback.ReadSegment(runtimeInfo);
    }

    // A comparison with CompareValues happens only when the attribute exists and Fallback produced
    // an expected value. Otherwise Mode falls back to presence and absence tests.
    if (count > 0 && value != null) {
      attrValue = node.GetString(attr);
      matches = instance.CompareValues(attrValue, value);
    } else if (SmpSessionTable.KeysEqual<string, string>(instance.Mode, ResponseParser.DecodeStringFromTable(2, 851952762, 'Y'), 'Ì', '¢')) {
      if (count == 0) {
        matches = true;
      }
    } else if (SmpSessionTable.KeysEqual<string, string>(instance.Mode, ReturnValueCommand.DecodeTableEntry(1079456107, 0, 0, 4L), '¬', 'Â')) {
      if (count > 0) {
        matches = true;
      }
    } else if (SmpSessionTable.KeysEqual<string, string>(instance.Mode, MelmeTro.core.ConnectionOption.DecodeString(7, 1116039043, 1), 'Ƌ', 'ǥ')) {
      attrValue = node.GetString(attr);
      // This Mode matches when the attribute's string exists and differs from one fixed value.
      if (attrValue != null && !SmpSessionTable.KeysEqual<string, string>(attrValue, ResponseParser.DecodeStringAlternate(8, 333513050, '¯'), '̊', 'ͤ')) {
        matches = true;
      }
    } else {
      // Any other Mode reaching this point throws. A repeated attribute gives one message, a
      // missing value another, and the remaining case a message joined from Fallback and attr.
      if (count > 1) {
        throw new QueryException(instance.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(10, 1116038383, 0), attr, MelmeTro.Formatters.toitalic.Ⴃ(991537997, 'e', 6), 'đ', 379), instance.Node);
      }
      if (attrValue == null) {
        throw new QueryException(instance.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(2, 1116038380, 3), attr, MelmeTro.Formatters.toitalic.Ⴃ(991537703, 'Î', 5), '\u0001', 107), instance.Node);
      }
      object[] parts = new object[] {
        StringResolver.DecodeString(7L, null, 994171163, 1),
        instance.Fallback,
        MelmeTro.core.ConnectionOption.DecodeString(8, 1116038643, 0),
        attr,
        MelmeTro.Formatters.toitalic.Ⴃ(991537729, '\u0002', 6)
      };
      throw new QueryException(instance.GetResultText(), ArrayJoiner.JoinValues(parts, 'Ϩ', '\u0382'), instance.Node);
    }
    return matches;
  }

  /// <summary>
  /// A child whose tag is a PartNode is detached from Node and kept as the successor, which
  /// SetSession and WriteQuery then handle after the children rather than among them.
  /// </summary>
  public void BindChannel(TreeNode parseInfo) {
    if (parseInfo.tag is PartNode) {
      Node.RemoveNode(parseInfo);
      Successor = (PartNode) parseInfo.tag;
    }
  }

  public virtual string GetResultText() {
    return resultText.Text;
  }

  /// <summary>
  /// Only a QueryFormatter receives the full dump of node, fields, children and successor. Any
  /// other writer gets just the Fail call with the result text.
  /// </summary>
  public void SetContext(BufferedWriter a) {
    bool enableOuter = a is QueryFormatter;
    if (!enableOuter) {
      a.Fail(this.GetResultText());
      return;
    }
    this.WriteQuery((QueryFormatter)a);
    a.Fail(this.GetResultText());
  }

  /// <summary>
  /// The writing order mirrors SetSession: the node, this step's fields, each child's output, the
  /// host markers, the successor, and then a closing line.
  /// </summary>
  private void WriteQuery(QueryFormatter ar) {
    if (Node != null) {
      ar.AppendNode(Node).AppendNewLine();
    }

    WriteFields(ar);

    MelmeTro.core.j2cs.JavaEnumeration children = (MelmeTro.core.j2cs.JavaEnumeration)((MelmeTro.core.j2cs.JavaVector)Node.GetCacheList()).Elements();
    while (children.HasMoreElements()) {
      TreeNode child = (TreeNode)children.NextElement();
      IResultTarget target = (IResultTarget)child.tag;
      if (target == null) {
        continue;
      }
      target.SetContext(ar);
    }

    if (Host != null) {
      if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(Host, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0007', 278985436))) {
        ar.Append2(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0086', 278985440)).BeginLine();
      }
      if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(Host, MelmeTro.core.ConnectionOption.DecodeString(11, 1116038206, 3))) {
        ar.Append2(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 3, 675279427)).BeginLine();
      }
    }

    if (Successor != null) {
      // Trailing content is trimmed and a separator block is closed before the successor writes,
      // so its output begins on a fresh block.
      ar.TrimTrailing().Append2(DaemonDataSourceFactory.ResolveName('Ù', 1, 1485124685, typeof(Community.CsharpSqlite.Sqlite3.dxDeviceCharacteristics))).AppendNewLine().EndBlock();
      Successor.SetContext(ar);
    }
    ar.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(7, 333518271, '\u0012')).AppendNewLine();
  }

  /// <summary>
  /// Writes the result text and all six setting fields in one AppendValues call, so the order of
  /// the array must match the format text passed with it.
  /// </summary>
  protected internal virtual void WriteFields(QueryFormatter arb) {
    arb.Append2(MelmeTro.Formatters.toitalic.Ⴃ(991537533, ';', 3));
    arb.AppendValues(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '0', 278986512), new object[] {this.GetResultText(), Secondary, Primary, Mode, Fallback, Filter, Host}).Append2(ResponseParser.DecodeStringAlternate(0, 333517662, '$'));
    arb.AppendCurrent().Append2(MelmeTro.Formatters.toitalic.Ⴃ(991532423, '\u0002', 2)).AppendNewLine().EndBlock();
  }
}
}
