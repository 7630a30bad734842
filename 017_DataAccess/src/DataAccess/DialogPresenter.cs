/*
 * A StreamFormatter preset to mode 12 for block values, plus a generic helper that shows a common
 * dialog modally over an owner window and returns its result.
 */
using System.Windows.Forms;

namespace DataAccess;

internal sealed class DialogPresenter : StreamFormatter
{
  public DialogPresenter() => this.Configure(12, 4);

  static DialogPresenter() => QueryNormalizer2.RegisterResourceResolver();

  internal static DialogResult ShowDialog<T0, T1>(T0 dialog, T1 owner, char first, char second)
    where T0 : CommonDialog
    where T1 : IWin32Window
  {
    return dialog.ShowDialog((IWin32Window) owner);
  }
}
