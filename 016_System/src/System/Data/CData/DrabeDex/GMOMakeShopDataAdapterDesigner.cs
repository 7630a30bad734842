/*
 * Designer for a data adapter that ties its four commands (select, insert, update, delete) to the
 * adapter. It offers verbs to configure the adapter, generate a dataset and preview data through
 * Visual Studio dialogs. When a command property is replaced, or when this designer is disposed,
 * hidden command components are removed from the container through RemoveObj. When a command
 * component is removed elsewhere, every adapter property pointing to it is cleared, so the adapter
 * keeps no reference to a removed component.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Reflection;

namespace System.Data.CData.DrabeDex
{
  public class GMOMakeShopDataAdapterDesigner : GMOMakeShopBaseDesigner
  {
    protected override DesignerVerbCollection GetVerbs()
    {
      DesignerVerbCollection verbs = new DesignerVerbCollection();

      verbs.Add(new DesignerVerb(DesignerMessages.VERB_CONF_ADAPTER, new EventHandler(OnConfigureDataAdapter)));
      verbs.Add(new DesignerVerb(DesignerMessages.VERB_GENERATE, new EventHandler(OnGenerateDataSet)));
      verbs.Add(new DesignerVerb(DesignerMessages.VERB_PREVIEW, new EventHandler(OnPreviewData)));
      return verbs;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing) {
        // Each command is detached from the adapter before RemoveObj runs; visible commands are
        // only detached, not removed.
        IDbDataAdapter da = (IDbDataAdapter)this.Component;

        IComponent ic = (IComponent)da.SelectCommand;
        if (ic != null) {
          da.SelectCommand = null;
          RemoveObj(ic);
        }

        ic = (IComponent)da.UpdateCommand;
        if (ic != null) {
          da.UpdateCommand = null;
          RemoveObj(ic);
        }

        ic = (IComponent)da.InsertCommand;
        if (ic != null) {
          da.InsertCommand = null;
          RemoveObj(ic);
        }

        ic = (IComponent)da.DeleteCommand;
        if (ic != null) {
          da.DeleteCommand = null;
          RemoveObj(ic);
        }
      }
      base.Dispose(disposing);
    }
    
    protected override void OnComponentChanged(Object source, ComponentChangedEventArgs e)
    {
      if (e.Member == null) return;
      if (e.Component == null) return;
      if (e.Component != this.Component) return;

      switch (e.Member.Name) {
        case "SelectCommand":
        case "UpdateCommand":
        case "InsertCommand":
        case "DeleteCommand":
          // The old command is removed only if it existed and was actually replaced; assigning the
          // same command again leaves it in place.
          if (e.OldValue != null && e.OldValue != e.NewValue) {
            RemoveObj((IComponent)e.OldValue);
          }
          break;
      }
    }

    protected override void OnComponentRemoved(Object source, ComponentEventArgs e)
    {
      // 取り出し
      if (this.Component == null || e.Component == null) return;
      // Only command removals matter. One command can fill several properties, and each matching
      // property is cleared.
      if (!(e.Component is IDbCommand)) return;
      IDbDataAdapter da = (IDbDataAdapter)this.Component;
      PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(da);

      if (da.SelectCommand == (IDbCommand)e.Component) {
        // Cleared through the property descriptor so the host records each change.
        properties["SelectCommand"].SetValue(da, null);
      }

      if (da.UpdateCommand == (IDbCommand)e.Component) {
        properties["UpdateCommand"].SetValue(da, null);
      }

      if (da.InsertCommand == (IDbCommand)e.Component) {
        properties["InsertCommand"].SetValue(da, null);
      }

      if (da.DeleteCommand == (IDbCommand)e.Component) {
        properties["DeleteCommand"].SetValue(da, null);
      }
    }

    public void OnConfigureDataAdapter(System.Object sender, EventArgs e)
    {

      IDbDataAdapter adapter = (IDbDataAdapter)this.Component;

      if (adapter != null) {
        IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
        IWin32Window parentWindowHandle = DesignUtil.GetParentWindowHandle(host);

        // The wizard runs only on runtime major version 2; on any other version the V4_NEEDED
        // message is shown instead.
        if (Environment.Version.Major != 2) {
          DesignUtil.ShowIncorrectVersionMessage(parentWindowHandle);
          return;
        }

        // The wizard gets the designer host as its service provider, and the finally block
        // disposes the form however the dialog ends.
        Form dlg = DesignUtil.GetDataAdapterWizard(host, adapter);
        try {
          if (parentWindowHandle != null) {
            dlg.ShowDialog(parentWindowHandle);
          } else {
            dlg.ShowDialog();
          }
        } finally {
          if (dlg != null)
            dlg.Dispose();
        }
      }
    }
    
    public void OnGenerateDataSet(System.Object sender, EventArgs e)
    {
      using (Form dlg = DesignUtil.GetSchemaGenDialog(this.Component.Site)) {
        dlg.ShowDialog();
      }
    }

    public void OnPreviewData(System.Object sender, EventArgs e)
    {
      // Same preview dialog as the command designer, here given the adapter as the object to
      // preview.
      using (Form dlg = DesignUtil.GetPreviewDialog(this.Component.Site, this.Component)) {
        dlg.ShowDialog();
      }
    }
  }

}
