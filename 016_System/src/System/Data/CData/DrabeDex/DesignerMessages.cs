/*
 * Japanese text constants for the designers: the test connection results (CONN_FAILED takes the
 * error message as {0}), the runtime version error box, and the verb captions.
 */
using System;
using System.Windows.Forms;

namespace System.Data.CData.DrabeDex
{
  public class DesignerMessages
  {
    public const String CONN_FAILED = "テスト接続が失敗しました。メッセージ：{0}";
    public const String CONN_SUCCEEDED = "テスト接続に成功しました。";
    public const String V4_NEEDED = @"コンポーネントの.NET 2.0用のバージョンでは、設計時のサポートはありません。設計時のサポートを有効にするには、.NET 4.0用のアセンブリをご使用ください。";
    public const String VERB_CONF_ADAPTER = "データアダプタ構成";
    public const String VERB_GENERATE = "データセットの生成";
    public const String VERB_PREVIEW = "データのプレビュー";
    public const String VERB_CONNSTRING = "接続文字列";
  }
}
