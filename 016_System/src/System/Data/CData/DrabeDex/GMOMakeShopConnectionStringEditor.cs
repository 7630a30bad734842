/*
 * Shows a dialog for editing a GMOMakeShop connection string in a property grid. The grid edits
 * whichever builder is assigned through ConnectionStringBuilder. A combo box lists existing
 * connections, and Load replaces that builder with one parsed from the selected connection's
 * string. Test opens a connection with the current builder's string and reports the outcome in a
 * message box. OK and Cancel close the dialog through their DialogResult values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;


using Microsoft.Win32;

using MelmeTro.core;
using System.Data.CData.DrabeDex;
using System.Resources;

namespace System.Data.CData.DrabeDex {
  public class GMOMakeShopConnectionStringEditor : Form {
    private GMOMakeShopConnectionStringBuilder builder;
    private MelmeTro.core.MyPropertyGrid propertyGrid1;
    private System.Windows.Forms.Button bOK;
    private System.Windows.Forms.Button bCancel;
    private System.Windows.Forms.Button bTest;
    private System.Windows.Forms.Button bLoad;
    private System.Windows.Forms.Label existingLabel;
    private System.Windows.Forms.ComboBox existingComboBox;
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// The combo box is filled here, but builder stays null until ConnectionStringBuilder is set,
    /// so the caller must assign it before Test is used.
    /// </summary>
    public GMOMakeShopConnectionStringEditor(IServiceProvider serviceProvider) {
      InitializeComponent();
      LoadComboBox(serviceProvider);
    }

    public GMOMakeShopConnectionStringBuilder ConnectionStringBuilder {
      get { return builder; }
      set {
        builder = value;
        // Every newly assigned builder is flagged and filtered again, so a builder loaded from the
        // combo box is shown the same way as the first one.
        builder.BrowsableConnectionString = false;
        propertyGrid1.SelectedObject = builder;
        propertyGrid1.FilterAttribute = new MyBrowsableAttribute();
      }
    }

    private void LoadComboBox(IServiceProvider serviceProvider) {
      // Only connections registered under this provider name are listed.
      List<ConnectionInfo> conns = DesignUtil.GetConnections(serviceProvider, "System.Data.CData.GMOMakeShop");
      existingComboBox.DataSource = conns;
      existingComboBox.DisplayMember = "ConnectionName";
    }

    private void bLoad_Click(object sender, EventArgs e) {
      try {
        ConnectionInfo connInfo = existingComboBox.SelectedItem as ConnectionInfo;
        // With no selection the current builder is kept; a string that fails to parse ends in the
        // catch below.
        if (connInfo != null) {
          ConnectionStringBuilder = new GMOMakeShopConnectionStringBuilder(connInfo.ConnectionString);
        }
      } catch (Exception ex) {
        MessageBox.Show(string.Format("テスト接続が失敗しました。メッセージ：{0}", ex.Message));
      } finally {
        this.Enabled = true;
      }
    }

    private void bTest_Click(object sender, EventArgs e) {
      try {
        // The form stays disabled while the connection opens; the finally block re-enables it on
        // success or failure.
        this.Enabled = false;
        GMOMakeShopConnection cnn = new GMOMakeShopConnection(builder.ConnectionString);
        cnn.Open();
        cnn.TestConnection();
        MessageBox.Show("テスト接続に成功しました。");
      }
      catch (Exception ex) {
        MessageBox.Show(string.Format("テスト接続が失敗しました。メッセージ：{0}", ex.Message));
      }
      finally {
        this.Enabled = true;
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// One static resource manager supplies the texts for every control and for the dialog's
    /// caption.
    /// </summary>
    private static global::System.Resources.ResourceManager resources = new global::System.Resources.ResourceManager(typeof(GMOMakeShopConnectionStringEditor));
    
    private void InitializeComponent() {
      this.existingLabel = new System.Windows.Forms.Label();
      this.existingComboBox = new System.Windows.Forms.ComboBox();
      this.propertyGrid1 = new MelmeTro.core.MyPropertyGrid(null, resources);
      this.bLoad = new System.Windows.Forms.Button();
      this.bOK = new System.Windows.Forms.Button();
      this.bCancel = new System.Windows.Forms.Button();
      this.bTest = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // propertyGrid1
      // 
      this.propertyGrid1.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.propertyGrid1.Location = new System.Drawing.Point(3, 35);
      this.propertyGrid1.Name = "propertyGrid1";
      this.propertyGrid1.Size = new System.Drawing.Size(344, 381);
      this.propertyGrid1.TabIndex = 3;
      // 
      // bLoad
      // 
      this.bLoad.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.bLoad.Location = new System.Drawing.Point(272, 9);
      this.bLoad.Text = resources.GetString("bLoad.Text");
      this.bLoad.Size = new System.Drawing.Size(75, 23);
      this.bLoad.TabIndex = 2;
      this.bLoad.Click += new System.EventHandler(bLoad_Click);
      // 
      // existingLabel
      // 
      this.existingLabel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
      this.existingLabel.Location = new System.Drawing.Point(3, 12);
      this.existingLabel.Text = resources.GetString("existingLabel.Text");
      this.existingLabel.Name = "existingLabel";
      this.existingLabel.Size = new System.Drawing.Size(50, 13);
      this.existingLabel.TabIndex = 0;
      // 
      // existingComboBox
      // 
      this.existingComboBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.existingComboBox.Location = new System.Drawing.Point(63, 10);
      this.existingComboBox.Size = new System.Drawing.Size(200, 23);
      this.existingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.existingComboBox.TabIndex = 1;
      // 
      // bOK
      //
      this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.bOK.Location = new System.Drawing.Point(183, 435);
      this.bOK.Name = "bOK";
      this.bOK.Size = new System.Drawing.Size(75, 23);
      this.bOK.TabIndex = 5;
      this.bOK.Text = resources.GetString("bOK.Text");
      this.bOK.UseVisualStyleBackColor = true;
      // 
      // bTest
      // 
      this.bTest.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.bTest.Location = new System.Drawing.Point(3, 435);
      this.bTest.Name = "bTest";
      this.bTest.Size = new System.Drawing.Size(100, 23);
      this.bTest.TabIndex = 4;
      this.bTest.Text = resources.GetString("bTest.Text");
      this.bTest.UseVisualStyleBackColor = true;
      this.bTest.Click += new System.EventHandler(this.bTest_Click);
      // 
      // bCancel
      // 
      this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.bCancel.Location = new System.Drawing.Point(264, 435);
      this.bCancel.Name = "bCancel";
      this.bCancel.Size = new System.Drawing.Size(75, 23);
      this.bCancel.TabIndex = 6;
      this.bCancel.Text = resources.GetString("bCancel.Text");
      this.bCancel.UseVisualStyleBackColor = true;
      // 
      // GMOMakeShopConnectionStringEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(350, 470);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.MinimizeBox = false;
      this.MaximizeBox = false;
      this.AcceptButton = this.bOK;
      this.CancelButton = this.bCancel;
      this.ShowIcon = false;
      this.Controls.Add(this.existingLabel);
      this.Controls.Add(this.existingComboBox);
      this.Controls.Add(this.bCancel);
      this.Controls.Add(this.bOK);
      this.Controls.Add(this.bTest);
      this.Controls.Add(this.bLoad);
      this.Controls.Add(this.propertyGrid1);
      this.Name = "CData GMOMakeShop Connection Manager";
      this.Text = resources.GetString("ConnManagerUIForm.Text");
      this.ResumeLayout(false);
    }
  }
}
