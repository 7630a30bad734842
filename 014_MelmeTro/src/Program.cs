using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MelmeTro
{
  public class Program
  {
    [DllImport("ODBCCP32.dll", SetLastError = false)]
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

      // Request 2 adds a system DSN, visible to all users. Attributes are keyword=value pairs
      // separated by a null character. The zero parent handle means no setup dialog is shown.
      try
      {
        // Add a system data source.

        SQLConfigDataSource(IntPtr.Zero,
                            2,
                            "CData ODBC Driver for SharePoint",
                            string.Format("DSN={0}\0PLAT=AUTO", "CData SharePoint Source"));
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
