/*
 * Static helpers that let the designers reach Visual Studio designer dialogs and services through
 * reflection. GetVSType picks a designer assembly by the running CLR major version and resolves a
 * type name in it. The dialog getters and GetConnections then create instances of those types from
 * the caller's service provider. GetParentWindowHandle supplies the owner window for dialogs and
 * message boxes, and UniqueCommandName finds a free component name in a design container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace System.Data.CData.DrabeDex
{

  internal static class DesignUtil
  {
    public const string VS_DESIGNER_2008_ASSEMBLY = "Microsoft.VSDesigner, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
    public const string VS_DESIGNER_2010_ASSEMBLY = "Microsoft.VSDesigner, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

    /// <summary>
    /// Returns the IUIService dialog owner window, or null when either the provider or that service
    /// is absent; callers then show parentless dialogs.
    /// </summary>
    public static IWin32Window GetParentWindowHandle(IServiceProvider provider)
    {
      if (provider != null) {
        IUIService uiService = (IUIService)provider.GetService(typeof(IUIService));
        if (uiService != null) {
          return uiService.GetDialogOwnerWindow();
        }
      }
      return null;
    }

    /// <summary>
    /// Creates the wizard through a constructor taking (service provider, adapter); the cast
    /// requires the resolved type to derive from Form.
    /// </summary>
    public static Form GetDataAdapterWizard(IServiceProvider serviceProvider, IDbDataAdapter adapter)
    {
			var t = GetVSType("Microsoft.VSDesigner.Data.VS.DataAdapterWizard");
      Form instance = (Form)Activator.CreateInstance(t, new object[] { serviceProvider, adapter });
      return instance;
    }

    public static Form GetSchemaGenDialog(IServiceProvider serviceProvider)
    {
      var t = GetVSType("Microsoft.VSDesigner.Data.VS.SchemaGeneratorDialog");
      Form instance = (Form)Activator.CreateInstance(t, new object[] { serviceProvider });
      return instance;
    }

    public static Form GetPreviewDialog(IServiceProvider serviceProvider, object obj)
    {
      var t = GetVSType("Microsoft.VSDesigner.Data.VS.DataPreviewDialog");
      Form instance = (Form)Activator.CreateInstance(t, new object[] { serviceProvider, obj });
      return instance;
    }

    /// <summary>
    /// Uses the owner-window overload when a handle exists so the box is modal to that window.
    /// </summary>
    public static void ShowIncorrectVersionMessage(IWin32Window parentWindowHandle)
    {
      if (parentWindowHandle != null) {
        System.Windows.Forms.MessageBox.Show(parentWindowHandle, DesignerMessages.V4_NEEDED, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
      }
      else {
        System.Windows.Forms.MessageBox.Show(DesignerMessages.V4_NEEDED, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// Reads each entry of the connection manager by index, from 0 to count-1, and keeps those
    /// whose provider string equals providerName.
    /// </summary>
    public static List<ConnectionInfo> GetConnections(IServiceProvider serviceProvider, string providerName)
    {
      Type t = GetVSType("Microsoft.VSDesigner.Data.VS.VsConnectionManager");
      // Takes the first public constructor and invokes it with the service provider as its only
      // argument.
      ConstructorInfo ctor = t.GetConstructors()[0];

      Object mgr = ctor.Invoke(new object[] { serviceProvider });

      int count = (int)t.GetMethod("GetConnectionCount").Invoke(mgr, null);
      MethodInfo getConnectionName = t.GetMethod("GetConnectionName");
      MethodInfo getProvider = t.GetMethod("GetProvider");
      MethodInfo getConnectionString = t.GetMethod("GetConnectionString");

      List<ConnectionInfo> connections = new List<ConnectionInfo>();
      if (count > 0) {
        for (int i = 0; i < count; i++) {
          // A failure while reading one entry skips only that entry, and the loop continues with
          // the next index.
          try {
            string cs = (string)getConnectionString.Invoke(mgr, new object[] { i });
            string p = (string)getProvider.Invoke(mgr, new object[] { i });
            string cn = (string)getConnectionName.Invoke(mgr, new object[] { i });

						// Ordinal, case-sensitive comparison; providerName must not be null or
						// this line throws.
						if (providerName.Equals(p)) {
              connections.Add(new ConnectionInfo(cn, cs));
            }
          } catch (Exception) { }
        }
      }
      return connections;
    }

    public static Type GetVSType(string name)
    {
      if (Environment.Version.Major == 2)
        return Type.GetType(string.Format("{0}, {1}", name, VS_DESIGNER_2008_ASSEMBLY));
      else
        return Type.GetType(string.Format("{0}, {1}", name, VS_DESIGNER_2010_ASSEMBLY));
    }

    /// <summary>
    /// Appends 1, 2, 3 and so on to baseName until the container has no component with that name.
    /// For example, if gmomakeshopSelectCommand1 is taken, the result is gmomakeshopSelectCommand2.
    /// Returns null when container is null.
    /// </summary>
    public static string UniqueCommandName(IContainer container, string baseName)
    {
      string name = null;
      if (container != null) {
        ComponentCollection commands = container.Components;

        int uniqueNumber = 1;
        name = baseName + uniqueNumber.ToString();

        while (commands[name] != null) {
          uniqueNumber++;
          name = baseName + uniqueNumber.ToString();
        }
      }
      return name;
    }
  }

}
