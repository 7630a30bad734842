/*
 * Serves as the designer toolbox entry for GMOMakeShopConnection: dropping it onto a design
 * surface creates the connection through the base ToolboxItem, then opens a connection string
 * editor dialog with a new builder and copies the chosen string onto the new connection only if
 * the user confirms.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace System.Data.CData.DrabeDex {
  [Serializable]
  [ToolboxItemFilter("System.Data.CData.GMOMakeShop.GMOMakeShopConnection", ToolboxItemFilterType.Allow)]
  [ToolboxItem(typeof(GMOMakeShopConnectionToolboxItem))]
  internal class GMOMakeShopConnectionToolboxItem : ToolboxItem {

    public GMOMakeShopConnectionToolboxItem() : base(typeof(GMOMakeShopConnection)) {
    }

    public GMOMakeShopConnectionToolboxItem(Bitmap icon) : this() {
      Bitmap = icon;
    }

    /// <summary>
    /// Used when the item is deserialized; Deserialize restores its saved state after the base
    /// records the component type.
    /// </summary>
    private GMOMakeShopConnectionToolboxItem(System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(typeof(GMOMakeShopConnection)) {
      Deserialize(info, context);
    }

    protected override IComponent[] CreateComponentsCore(System.ComponentModel.Design.IDesignerHost host, System.Collections.IDictionary defaultValues) {
      GMOMakeShopConnectionStringEditor dlg = new GMOMakeShopConnectionStringEditor(host);
      dlg.ConnectionStringBuilder = new GMOMakeShopConnectionStringBuilder();

      // Components are created before the dialog opens, so a cancelled dialog still returns the
      // connection, just without an assigned connection string.
      IComponent[] components = base.CreateComponentsCore(host, defaultValues);

      if (dlg.ShowDialog() == DialogResult.OK) {
        ((GMOMakeShopConnection)components[0]).ConnectionString = dlg.ConnectionStringBuilder.ConnectionString;
      }

      return components;
    }
  }
}
