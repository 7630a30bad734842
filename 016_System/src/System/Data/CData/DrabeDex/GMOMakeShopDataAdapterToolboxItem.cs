/*
 * Toolbox entry that creates a data adapter with four hidden commands and then runs the Visual
 * Studio data adapter wizard on it. The steps run in order: version check, bootstrap service
 * request, then creating and naming each command in the host container. After that it references
 * the adapter's assembly, adds the adapter, runs the wizard, and returns the adapter followed by
 * whichever commands still exist. On a runtime other than major version 2, it shows the version
 * message and returns the base creation result.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace System.Data.CData.DrabeDex
{

  [Serializable]
  [ToolboxItemFilter("System.Data.CData.GMOMakeShop.GMOMakeShopDataAdapter", ToolboxItemFilterType.Allow)]
  [ToolboxItem(typeof(GMOMakeShopDataAdapterToolboxItem))]
  internal class GMOMakeShopDataAdapterToolboxItem : ToolboxItem
  {

    public GMOMakeShopDataAdapterToolboxItem() : base(typeof(GMOMakeShopDataAdapter))
    {
    }

    public GMOMakeShopDataAdapterToolboxItem(Bitmap icon) : this()
    {
      Bitmap = icon;
    }

    private GMOMakeShopDataAdapterToolboxItem(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(typeof(GMOMakeShopDataAdapter))
    {
      Deserialize(info, context);
    }

    protected override IComponent[] CreateComponentsCore(System.ComponentModel.Design.IDesignerHost host)
    {

      IWin32Window parentWindowHandle = DesignUtil.GetParentWindowHandle(host);

      if (Environment.Version.Major != 2) {
        DesignUtil.ShowIncorrectVersionMessage(parentWindowHandle);
        return base.CreateComponentsCore(host);
      }

      var bootstrapType = DesignUtil.GetVSType("Microsoft.VSDesigner.VSDesignerPackage.VSDesignerBootStrap");
      // Requested only for the call itself; the returned service is not used.
      host.GetService(bootstrapType);

      IContainer container = host.Container;

      IDbDataAdapter da = new GMOMakeShopDataAdapter();

      if (da == null) {
        return null;
      }
      if (!(da is IComponent)) {
        return null;
      }

      ArrayList components = new ArrayList();

      GMOMakeShopProviderFactory factory = new GMOMakeShopProviderFactory();
      // Command names derive from this base; for example, the first select command in an empty
      // container becomes gmomakeshopSelectCommand1.
      string commandBaseName = "gmomakeshop";
      da.SelectCommand = (IDbCommand)factory.CreateCommand();
      // Hidden at design time so the designer does not show the command and the adapter designer's
      // RemoveObj can later delete it.
      if (da.SelectCommand is DbCommand) {
        ((DbCommand)da.SelectCommand).DesignTimeVisible = false;
      }
      container.Add((IComponent)da.SelectCommand, DesignUtil.UniqueCommandName(container, commandBaseName + "SelectCommand"));
      da.InsertCommand = (IDbCommand)factory.CreateCommand();
      if (da.InsertCommand is DbCommand) {
        ((DbCommand)da.InsertCommand).DesignTimeVisible = false;
      }
      container.Add((IComponent)da.InsertCommand, DesignUtil.UniqueCommandName(container, commandBaseName + "InsertCommand"));
      da.UpdateCommand = (IDbCommand)factory.CreateCommand();
      if (da.UpdateCommand is DbCommand) {
        ((DbCommand)da.UpdateCommand).DesignTimeVisible = false;
      }
      container.Add((IComponent)da.UpdateCommand, DesignUtil.UniqueCommandName(container, commandBaseName + "UpdateCommand"));
      da.DeleteCommand = (IDbCommand)factory.CreateCommand();
      if (da.DeleteCommand is DbCommand) {
        ((DbCommand)da.DeleteCommand).DesignTimeVisible = false;
      }
      container.Add((IComponent)da.DeleteCommand, DesignUtil.UniqueCommandName(container, commandBaseName + "DeleteCommand"));

      // 参照設定を追加する
      ITypeResolutionService trs = (ITypeResolutionService)host.GetService(typeof(ITypeResolutionService));
      // Adds a project reference to the assembly that defines the adapter; this is skipped when
      // the host has no type resolution service.
      Assembly asm = da.GetType().Module.Assembly;

      if (trs != null) {
        trs.ReferenceAssembly(asm.GetName());
      }

      // The adapter is added after its commands and named by the container.
      container.Add((IComponent)da);

      components.Add(da);

      Form dataAdapterWizardDialog = DesignUtil.GetDataAdapterWizard(host, da);
      try {
        if (parentWindowHandle != null) {
          dataAdapterWizardDialog.ShowDialog(parentWindowHandle);
        }
        else {
          dataAdapterWizardDialog.ShowDialog();
        }
      } finally {
        if (dataAdapterWizardDialog != null) {
          dataAdapterWizardDialog.Dispose();
        }
      }

      // Commands are read back after the wizard because the wizard works on the adapter and can
      // change them; null commands are skipped.
      IComponent[] commands = new IComponent[4] { (IComponent)da.SelectCommand, (IComponent)da.InsertCommand, (IComponent)da.UpdateCommand, (IComponent)da.DeleteCommand };
      foreach (IComponent c in commands) {
        if (c != null) {
          components.Add(c);
        }
      }

      // The adapter comes first, then select, insert, update and delete in that order.
      return (IComponent[])components.ToArray(typeof(IComponent));
    }
  }

}
