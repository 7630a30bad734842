/*
 * An envelope set to mode 17, plus a generic helper that sets whether a group box takes part in
 * tab navigation.
 */
using System.Windows.Forms;

namespace DataAccess;

internal sealed class GroupBoxStyler : Envelope2
{
  public GroupBoxStyler() => this.SetMode(17);

  static GroupBoxStyler() => QueryNormalizer2.RegisterResourceResolver();

  internal static void ApplyTabStop<T0>(T0 groupBox, bool tabStop, int first, short second) where T0 : GroupBox
  {
    groupBox.TabStop = tabStop;
  }
}
