using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MelmeTro
{
  public class Program
  {
    [DllImport("ODBCCP32.dll", SetLastError = false, CharSet = CharSet.Unicode, EntryPoint = "SQLConfigDataSourceW")]
    private static extern Boolean

    SQLConfigDataSource( // Function to configure a DSN.

       IntPtr    parent,                         // Handle of parent window.
      int        request,                        // Type of request.
      String     driver,                         // Name of the driver.
      String     attributes);                    // Attribute string.

    [STAThread]
    public static void Main(String[] args)
    {
      // Enabling visual styles.

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Request 4 (ODBC_ADD_SYS_DSN) adds a system DSN, visible to all users. Attributes are
      // keyword=value pairs, each ended by a null character, and a second null ends the list; the
      // wide entry point takes the string with its nulls (an ANSI string ends at the first one under
      // Mono). The zero parent handle means no setup dialog is shown.
      try
      {
        // Add a system data source.

        SQLConfigDataSource(IntPtr.Zero,
                            4,
                            "CData ODBC Driver for SharePoint",
                            string.Format("DSN={0}\0PLAT=AUTO\0", "CData SharePoint Source"));
      }
      catch (Exception ex)
      {
        // A false return from SQLConfigDataSource throws nothing, so only exceptions such as a
        // missing ODBCCP32.dll reach here.
        MessageBox.Show(ex.Message);
      }
    }
  }
}
