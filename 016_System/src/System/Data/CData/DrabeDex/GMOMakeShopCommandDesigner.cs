/*
 * Designer for a DbCommand. It offers a data preview verb and remembers the command's
 * DesignTimeVisible flag so the component's attributes report it. When CommandText is changed to
 * empty while the connection has a connection string, it clears the parameters. When the command's
 * connection component is removed from the design surface, it drops the command's reference to
 * that connection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

namespace System.Data.CData.DrabeDex
{

  public class GMOMakeShopCommandDesigner : GMOMakeShopBaseDesigner
  {
    /// <summary>
    /// DesignTimeVisible value captured in Initialize and reported by PreFilterAttributes; it stays
    /// true when no component is given.
    /// </summary>
    private Boolean visible = true;

    public override void Initialize(IComponent component)
    {
      if (component != null) {
        // Throws InvalidCastException if the component is not a DbCommand.
        this.visible = ((DbCommand)component).DesignTimeVisible;
      }

      base.Initialize(component);
    }
    protected override DesignerVerbCollection GetVerbs()
    {
      DesignerVerbCollection verbs = new DesignerVerbCollection();
      verbs.Add(new DesignerVerb(DesignerMessages.VERB_PREVIEW, new EventHandler(OnPreviewData)));

      return verbs;
    }

    public void OnPreviewData(System.Object sender, EventArgs e)
    {
      // The preview dialog receives the site as its service provider and the command as the object
      // to preview.
      using (Form dlg = DesignUtil.GetPreviewDialog(this.Component.Site, this.Component)) {
        dlg.ShowDialog();
      }
    }

    protected override void OnComponentChanged(Object source, ComponentChangedEventArgs e)
    {
      if (e.Member == null) return;
      if (e.Component == null) return;
      if (e.Component != this.Component) return;

      // Only edits to CommandText on this designer's own command are handled.
      if (e.Member.Name != "CommandText") return;

      var oldCmdText = (string)e.OldValue;
      var newCmdText = (string)e.NewValue;
      if (oldCmdText != newCmdText) {
        var cmd = (IDbCommand)this.Component;
        // Parameters are cleared only when the text is now empty and the connection string is
        // non-empty; for example, changing a query to "" empties the parameter list.
        if (cmd.Connection != null && !string.IsNullOrEmpty(cmd.Connection.ConnectionString)) {
          if (string.IsNullOrEmpty(cmd.CommandText)) {
            cmd.Parameters.Clear();
          }
        }
      }
    }

    protected override void OnComponentRemoved(Object source, ComponentEventArgs e)
    {
      if (e.Component == null) return;
      // Ignores removal of the command itself and of any component that is not a connection.
      if (e.Component == this.Component) return;
      IDbConnection conn = e.Component as IDbConnection;
      if (conn == null) return;

      IDbCommand cmd = (IDbCommand)this.Component;
      if (conn == cmd.Connection) {
        // Set through the property descriptor, so the host sees it as a normal, recorded property
        // change.
        TypeDescriptor.GetProperties(cmd)["Connection"].SetValue(cmd, null);
      }
    }

    protected override void PreFilterAttributes(IDictionary attributes)
    {
      base.PreFilterAttributes(attributes);

      // Stored under its TypeId, replacing any existing DesignTimeVisibleAttribute with one
      // carrying the captured flag.
      DesignTimeVisibleAttribute atr = new DesignTimeVisibleAttribute(visible);
      attributes[atr.TypeId] = atr;
    }
  }

}
