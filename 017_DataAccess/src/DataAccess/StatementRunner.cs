using System;
using MelmeTro;
using MelmeTro.core.j2cs;

#nullable disable
namespace DataAccess;

internal sealed class StatementRunner : IResultTarget
{
  internal static ConnectionOptions Defaults;
  private bool succeeded = false;
  private string errorCode;
  private ConfigNode errorNode;
  private string errorNodeName = null;
  private KeyedHashVariantF.ErrorInfo state;

  public StatementRunner(TreeNode a)
  {
    this.state.Context = a;
    this.state.Message = StatementRunner.Defaults.BuildQueryText(a);
    this.succeeded = false;
    ExpressionParser.Parse(this.state.Context.GetParent());
    bool allowed = FeedParser.Defaults.IsExcludedName(this.state.Context.GetParent().GetKeyText()) || SessionHandler.DefaultContext.IsExcludedName(this.state.Context.GetParent().GetKeyText()) || HeaderParser.DefaultOptions.IsExcludedName(this.state.Context.GetParent().GetKeyText()) || PageNode.ConnectionDefaults.IsExcludedName(this.state.Context.GetParent().GetKeyText());
    if (!allowed)
      throw new QueryException(this.GetResultText(), EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(this.GetResultText(), MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'v', 278985743), this.state.Context.GetParent().GetLabel(), TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Sql.IDataStatement), 3, 1094158637), '̴', '̨'), this.state.Context);
    this.state.Detail = new PathTokenizer(ResponseParser.DecodeStringFromTable(2, 851956682, '÷'), this.state.Context);
    JavaEnumeration settings = (JavaEnumeration) this.state.Context.values.Elements();
    while (settings.HasMoreElements())
    {
      ConnectionSetting setting = (ConnectionSetting) settings.NextElement();
      string name = setting.GetName() as string;
      string value = setting.GetDescription() as string;
      if (!SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('÷', 0, 1485127304, typeof (nsoftware.IPWorks.DefaultESysLogEvents)), 'Ϲ', 'Η'))
        throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'o', 278985575), name, TDS.Core.TDS_Token.DecodeCachedString(typeof (MelmeTro.core.SQLBrokerUserInfo), 0, 1094158638), 'ŧ', 269), this.state.Context);
      this.state.Detail = new PathTokenizer(value, this.state.Context);
    }
  }

  public bool HasSucceeded()
  {
    return this.succeeded;
  }

  public void SetSession(FeedContext a)
  {
    a.SetLevel(this.state.Context.kind);
    a.NotifyStart((IResultTarget) this);
    try
    {
      if (this.state.Exception == null)
        return;
      this.succeeded = StatementRunner.HandleFailure(this, this.state.Exception, a);
      if (this.succeeded)
      {
        try
        {
          JavaEnumeration children = (JavaEnumeration) ((JavaVector) this.state.Context.GetCacheList()).Elements();
          while (children.HasMoreElements())
          {
            IResultTarget target = (IResultTarget) ((TreeNode) children.NextElement()).tag;
            if (target != null)
              target.SetSession(a);
          }
        }
        finally
        {
          StatementRunner.Finish(this, a);
        }
      }
      else
        return;
    }
    catch (MIRORELException ex)
    {
      a.NotifyError((IResultTarget) this, ex);
      throw;
    }
    finally
    {
      a.NotifyEnd((IResultTarget) this);
    }
  }

  public void SetException(MIRORELException a)
  {
    this.succeeded = false;
    this.state.Exception = (MIRORELException) a;
  }

  public string GetResultText()
  {
    return this.state.Message as string;
  }

  public void SetContext(BufferedWriter a)
  {
    if (!(a is QueryFormatter formatter))
      a.Fail(this.GetResultText());
    else
      this.WriteTo(formatter);
  }

  private void WriteTo(QueryFormatter a)
  {
    if (this.state.Context != null)
      a.AppendNode(this.state.Context).AppendNewLine();
    object header = a.AppendFormatted(ResponseParser.DecodeStringFromTable(3, 851948981, 'T'), new object[2]
    {
      (object) this.GetResultText(),
      (object) this.state.Detail
    });
    a.BeginLine();
    string format = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(2, 851948866, 'ã'), a.ResolveName(DaemonDataSourceFactory.ResolveName('Ç', 2, 1485124387, typeof (SessionHandler))), DaemonDataSourceFactory.ResolveName('Ù', 0, 1485124372, typeof (Subsystem.ႷႭႨ)), 'ɯ', 517);
    a.AppendFormat(format, new string[3]
    {
      header as string,
      a.ResolveName(ResponseParser.DecodeStringFromTable(8, 851948880, 'Ë')),
      a.Current()
    }).Append2(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675264716)).AppendNewLine().EndBlock();
    a.Append2(a.ResolveName(DaemonDataSourceFactory.ResolveName('Q', 0, 1485124385, typeof (nsoftware.core.IZipEvents)))).Append2(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 8, 675279402)).BeginLine();
    a.Append2(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675279401)).AppendNewLine().EndBlock();
    a.TrimTrailing().Append2(DaemonDataSourceFactory.ResolveName('F', 8, 1485124444, typeof (IBlockCodec))).AppendNewLine().EndBlock();
    a.AppendFormat(TDS.Core.TDS_Token.DecodeCachedString(typeof (StdevPFunction), 1, 1094188215), new string[2]
    {
      (string) header,
      a.Current()
    }).BeginLine();
    JavaEnumeration children = (JavaEnumeration) ((JavaVector) this.state.Context.GetCacheList()).Elements();
    while (children.HasMoreElements())
    {
      IResultTarget target = (IResultTarget) ((TreeNode) children.NextElement()).tag;
      if (target != null)
        target.SetContext(a);
    }
    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(0, 333518264, '\u008A')).AppendNewLine();
    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(5, 333518269, 'v')).AppendNewLine();
  }

  public static bool HandleFailure(StatementRunner a, MIRORELException b, FeedContext c)
  {
    if (b == null)
      return false;
    bool hasCode;
    if (a.state.Detail.IsComplete())
    {
      hasCode = false;
    }
    else
    {
      a.errorCode = a.state.Detail.ReadSegment(c);
      hasCode = a.errorCode != null;
    }
    if (hasCode && !ConfigParser.MatchesIgnoreCase(b.GetCode(), a.errorCode))
      return false;
    string message = b.GetMessage() as string;
    string text = ConfigParser.GetExceptionText((Exception) b) as string;
    Exception inner = (Exception) b;
    while (RowSetWriter.GetInnerException<Exception>(inner, 640, 674) != null)
    {
      inner = RowSetWriter.GetInnerException<Exception>(inner, 677, 647);
      text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(993, 1019), 560, 550) as string;
      text = QueryPreparationStatement.ConcatenateValues<string, string>(text, ConfigParser.GetExceptionText(inner), 227, 245) as string;
    }
    text = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(text, MelmeTro.core.ConnectionOption.DecodeString(10, 1116039143, 5), prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(inner, 'ƶ', 447), nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(568, 546), '\n', '\u0016') as string;
    object entry = c.PopEntry();
    if (a.errorNode == null || a.errorNodeName == null)
    {
      a.errorNodeName = c.ExpandTemplate(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 7, 675279796));
      a.errorNode = c.GetOrAddEntry(a.errorNodeName);
    }
    a.errorNode.SetValue(ResponseParser.DecodeStringAlternate(3, 333534450, 'S'), message);
    a.errorNode.SetValue(DaemonDataSourceFactory.ResolveName('\u000B', 1, 1485124399, typeof (Sha384Algorithm)), message);
    a.errorNode.SetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 7, 675279807), b.GetCode());
    a.errorNode.SetValue(MelmeTro.core.ConnectionOption.DecodeString(15, 1116038166, 7), b.GetDetails());
    a.errorNode.SetValue(MelmeTro.Formatters.toitalic.Ⴃ(991532441, 'þ', 3), text);
    a.errorNode.AddChild(entry as ConfigNode);
    c.ReturnEntry(a.errorNode);
    return true;
  }

  public static void Finish(StatementRunner a, FeedContext b)
  {
    b.TryPopEntry();
    a.errorNode.ClearValues((string) null);
    a.errorNode.ClearChildren();
  }

  static StatementRunner()
  {
    QueryNormalizer2.RegisterResourceResolver();
    Defaults = new ConnectionOptions(ResponseParser.DecodeStringFromTable(2, 851948924, 'S'), ResponseParser.DecodeStringAlternate(5, 333534350, '\r'), ResponseParser.DecodeStringFromTable(4, 851948914, '¥'), ResponseParser.DecodeStringAlternate(1, 333534390, '\u008B'), new string[0]);
  }
}
