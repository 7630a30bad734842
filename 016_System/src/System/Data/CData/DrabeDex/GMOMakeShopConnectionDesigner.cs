/*
 * Designer for a connection component with a single verb. The verb opens the connection string
 * editor seeded with the current string. Only when the dialog returns OK does it write the edited
 * string back through the property descriptor, so the host records it like an ordinary property
 * edit.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace System.Data.CData.DrabeDex {

  public class GMOMakeShopConnectionDesigner : GMOMakeShopBaseDesigner {
    protected override DesignerVerbCollection GetVerbs() {
      DesignerVerbCollection verbs = new DesignerVerbCollection();
      verbs.Add(new DesignerVerb(DesignerMessages.VERB_CONNSTRING, new EventHandler(OnConnectionString)));
      return verbs;
    }

    public void OnConnectionString(System.Object sender, EventArgs e) {
      GMOMakeShopConnectionStringEditor editor = new GMOMakeShopConnectionStringEditor(this.Component.Site);
      editor.Site = this.Component.Site;
      GMOMakeShopConnectionStringBuilder builder = new GMOMakeShopConnectionStringBuilder();
      // Requires the component to be a DbConnection; the as-cast is dereferenced directly.
      builder.ConnectionString = (this.Component as System.Data.Common.DbConnection).ConnectionString;
      editor.ConnectionStringBuilder = builder;
      if (editor.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
        TypeDescriptor.GetProperties(this.Component)["ConnectionString"].SetValue(this.Component, editor.ConnectionStringBuilder.ConnectionString);
      }
    }
  }

}
