/*
 * Extends the Windows Forms property grid with a "show required" / "show all" button pair on the
 * grid's own toolbar, a "show password" context menu item, and read-only marking of named
 * properties. The two buttons are mutually exclusive: a click goes through ToolStripButton_Click
 * and RefreshBrowsableAttributes, which add or remove the filter attribute in BrowsableAttributes
 * and then call Refresh. Refresh sets _refreshing so OnSelectedObjectsChanged can tell a refresh
 * from a real selection change. After each refresh, SetReadOnlyFlag uses reflection to mark the
 * listed properties read-only. Password display goes through a shared PasswordTextAttributeVisitor
 * that PropertyGridEntryModifier applies to the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;


namespace MelmeTro.core
{
    internal class MyPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Bit OR'd into each matching grid entry's non-public Flags property in SetReadOnlyFlag.
        /// </summary>
        private const int FLAG_READONLY = 0x0400;
        private ToolStripButton showRequiredButton = null;
        private ToolStripButton showAllButton = null;
        private ToolStripMenuItem showPaswordToolStripMenuItem;
        private ContextMenuStrip contextMenuStrip;
        private PropertyGridEntryModifier _propertyGridModifier;
        private PasswordTextAttributeVisitor _passwordVisitor;
        private Attribute _myAttribute = null;
        private List<string> _readOnlyProperties;
        /// <summary>
        /// True only while base.Refresh runs, so a selection change raised by a refresh keeps the
        /// filter attribute.
        /// </summary>
        private bool _refreshing;
        private ToolStrip _toolStrip;
        /// <summary>
        /// Holds the three items in the order they end up at indexes 0 to 2, so they can be
        /// inserted again in the same order.
        /// </summary>
        private ToolStripItem[] _addedItems;
        /// <summary>
        /// The setter first strips any attribute of the old value's type from BrowsableAttributes,
        /// then reapplies the new one, but only if "show required" is checked.
        /// </summary>
        public Attribute FilterAttribute
        {
            get { return _myAttribute; }
            set
            {
                RemoveFilterAttribute(_myAttribute);
                _myAttribute = value;
                RefreshBrowsableAttributes();
            }
        }
        public MyPropertyGrid()
            : this(null)
        {
        }

        /// <summary>
        /// Runs on every selection change, including the ones Refresh causes, so the steps after
        /// the _refreshing check run only for a genuine new selection.
        /// </summary>
        protected override void OnSelectedObjectsChanged(EventArgs e)
        {
            base.OnSelectedObjectsChanged(e);
            // Mono's grid builds its toolbar again for each selection, without the items added in front.
            if (_toolStrip != null && !_toolStrip.Items.Contains(showAllButton))
            {
                // Inserting each item at its own index restores the order: required, all,
                // separator.
                for (int i = 0; i < _addedItems.Length; i++)
                    _toolStrip.Items.Insert(i, _addedItems[i]);
            }
            // Mono's grid looks the default property up by its label, so one with a display name is not found.
            PropertyDescriptor defaultProperty = SelectedObject == null ? null : TypeDescriptor.GetDefaultProperty(SelectedObject);
            // Climbs from the selected item to the root, so the depth-first search by property
            // Name covers the whole tree.
            GridItem root = SelectedGridItem;
            while (root != null && root.Parent != null)
                root = root.Parent;
            GridItem defaultItem = defaultProperty == null || root == null ? null : FindItem(root.GridItems, defaultProperty.Name);
            if (defaultItem != null)
                defaultItem.Select();
            if (_refreshing)
                return;
            // A real new selection drops the filter and forgets it. "Show required" then filters
            // nothing until FilterAttribute is set again.
            RemoveFilterAttribute(_myAttribute);
            _myAttribute = null;
        }

        public MyPropertyGrid(Attribute filterAttribute)
            : this(filterAttribute, null)
        {
        }

        public MyPropertyGrid(Attribute filterAttribute, ResourceManager resources)
        {
            // The buttons and the menu are created only when the base grid has a ToolStrip child.
            // Without one, they stay null.
            foreach (Control c in Controls)
            {
                if (c is ToolStrip)
                {
                    ToolStrip toolStrip = c as ToolStrip;
                    ToolStripSeparator toolStripSeparator1 = new ToolStripSeparator();
                    // Each later insert at 0 pushes earlier items right: after the separator, show
                    // all, then show required, the order is required, all, separator.
                    toolStrip.Items.Insert(0, toolStripSeparator1);

                    showAllButton = new ToolStripButton();
                    showAllButton.Text = GetResourceString(resources, "showAllButton.Text", "Show All");
                    showAllButton.ToolTipText = GetResourceString(resources, "showAllButton.ToolTipText", "Show All");
                    showAllButton.CheckOnClick = false;
                    // The grid starts in "show all" mode, so the filter attribute is only stored
                    // here and not applied.
                    showAllButton.Checked = true;
                    showAllButton.Image = GetResourceImage(resources, "ShowAllButton.png");
                    showAllButton.Click += new EventHandler(ToolStripButton_Click);

                    showRequiredButton = new ToolStripButton();
                    showRequiredButton.Text = GetResourceString(resources, "showRequiredButton.Text", "Show Required");
                    showRequiredButton.ToolTipText = GetResourceString(resources, "showRequiredButton.ToolTipText", "Show Required");
                    showRequiredButton.CheckOnClick = false;
                    showRequiredButton.Checked = false;
                    showRequiredButton.Image = GetResourceImage(resources, "ShowRequiredButton.png");
                    showRequiredButton.Click += new EventHandler(ToolStripButton_Click);

                    toolStrip.Items.Insert(0, showAllButton);
                    toolStrip.Items.Insert(0, showRequiredButton);
                    _toolStrip = toolStrip;
                    _addedItems = new ToolStripItem[] { showRequiredButton, showAllButton, toolStripSeparator1 };

                    if (filterAttribute != null)
                    {
                        _myAttribute = filterAttribute;
                    }

                    showPaswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
                    contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

                    this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                        this.showPaswordToolStripMenuItem});
                    this.contextMenuStrip.Name = "contextMenuStrip";
                    this.contextMenuStrip.Size = new System.Drawing.Size(153, 48);

                    this.showPaswordToolStripMenuItem.Checked = false;
                    this.showPaswordToolStripMenuItem.CheckOnClick = true;
                    this.showPaswordToolStripMenuItem.Name = "showPaswordToolStripMenuItem";
                    this.showPaswordToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
                    this.showPaswordToolStripMenuItem.Text = GetResourceString(resources, "showPaswordToolStripMenuItem.Text", "Show Password");
                    this.showPaswordToolStripMenuItem.Click += new System.EventHandler(showPaswordToolStripMenuItem_Click);

                    // Required is unchecked at this point, so this mainly triggers the first
                    // Refresh and read-only pass.
                    RefreshBrowsableAttributes();
                }
            }

            // Both are created after the toolbar setup. UpdateShowPassword depends on them, and it
            // runs only from later menu clicks and property edits.
            _passwordVisitor = new PasswordTextAttributeVisitor();
            _propertyGridModifier = new PropertyGridEntryModifier(this, _passwordVisitor);
        }

        public void EnableShowPassword(bool enable)
        {
            if (enable)
            {
                // The password toggle is reachable only through this context menu, so disabling
                // the menu also hides the toggle.
                this.ContextMenuStrip = contextMenuStrip;
            }
            else
            {
                this.ContextMenuStrip = null;
            }
        }

        public void ShowRequiredProperties()
        {
            // PerformClick goes through the Click handler, so the check states and the filter stay
            // in step, just as with a user click.
            showRequiredButton.PerformClick();
        }

        public void ShowAllProperties()
        {
            showAllButton.PerformClick();
        }

        /// <summary>
        /// The list is kept by reference, not copied. SetReadOnlyFlag compares it against
        /// lowercased property names, so the entries must be lowercase to match.
        /// </summary>
        public void SetReadOnlyProperties(List<string> properties)
        {
            _readOnlyProperties = properties;
        }
        protected override void OnLayout(LayoutEventArgs e)
        {
            foreach (Control c in Controls)
            {
                if (c is ToolStrip)
                {
                    ToolStrip ts = c as ToolStrip;
                    // Sizes the toolbar to its preferred size before base layout, so the inserted
                    // buttons fit.
                    ts.Size = ts.GetPreferredSize(Size.Empty);
                }
            }

            base.OnLayout(e);
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            base.OnPropertyValueChanged(e);
            // Editing a value can rebuild entries, so the current password setting is applied
            // again afterwards.
            UpdateShowPassword(showPaswordToolStripMenuItem.Checked);
        }

        public override void Refresh()
        {
            // Mono's Refresh sets the same selected objects again; that is not a new selection.
            _refreshing = true;
            base.Refresh();
            _refreshing = false;
            // Read-only marking follows every refresh, including those triggered by the buttons
            // and the password toggle.
            SetReadOnlyFlag();
        }

        private static string GetResourceString(ResourceManager resources, string name, string def)
        {
            string str = null;
            if (resources != null)
            {
                str = resources.GetString(name);
            }
            // Falls back to the default text when no manager is given or the key is missing.
            return str == null ? def : str;
        }

        private Image GetResourceImage(ResourceManager resources, string name)
        {
            if (resources != null)
            {
                Image image = resources.GetObject(name) as Image;
                if (image != null)
                    return image;
            }
            // Falls back to an embedded resource in this class's assembly, looked up by the same
            // name.
            return new Bitmap(this.GetType().Assembly.GetManifestResourceStream(name));
        }

        private void ToolStripButton_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripButton)
            {
                ToolStripButton TSItemclick = sender as ToolStripButton;
                // The clicked button always ends up checked and the other gets the opposite state.
                // For example, clicking "show required" leaves required true and all false.
                // Clicking an already checked button changes nothing.
                TSItemclick.Checked = true;
                if (TSItemclick.Equals(showRequiredButton))
                {
                    // Single mode - Show required
                    showAllButton.Checked = !(showRequiredButton.Checked);
                }
                else
                {
                    // Single mode - Show All
                    showRequiredButton.Checked = !(showAllButton.Checked);
                }
            }

            RefreshBrowsableAttributes();
        }

        private void showPaswordToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateShowPassword(showPaswordToolStripMenuItem.Checked);
        }

        private void UpdateShowPassword(bool ShowPassword)
        {
            // The order matters: set the flag on the visitor, apply it to the entries, then
            // redraw.
            _passwordVisitor.ShowPassword = ShowPassword;
            _propertyGridModifier.Modify();
            Refresh();
        }

        private void RefreshBrowsableAttributes()
        {
            if (showRequiredButton != null && _myAttribute != null)
            {
                // Adds only if the attribute is missing and removes only if present, so repeated
                // clicks never duplicate it.
                if (showRequiredButton.Checked && (BrowsableAttributes.Matches(_myAttribute)) == false)
                {
                    //The checkbox is on and the attribute does not exist. Adding the attribute
                    AddFilterAttribute(_myAttribute);
                }
                else if ((showRequiredButton.Checked == false) && (BrowsableAttributes.Matches(_myAttribute)))
                {
                    //The checkbox is off and the attribute exists. Removing the attribute
                    RemoveFilterAttribute(_myAttribute);
                }

                if (showRequiredButton.GetCurrentParent() != null)
                {
                    // Moves focus to the toolbar after the filter change.
                    showRequiredButton.GetCurrentParent().Focus(); //Added these 2 lines to fix first click issue
                }
            }

            // Runs even when there is no filter attribute, so a button click always redraws and
            // reapplies read-only flags.
            Refresh();
        }

        private void AddFilterAttribute(Attribute attribute)
        {
            if (attribute == null)
            {
                return;
            }

            // Copies the current filter attributes and appends the new one. For example, two
            // existing attributes become an array of three.
            Attribute[] newFilter = new Attribute[BrowsableAttributes.Count + 1];
            BrowsableAttributes.CopyTo(newFilter, 0);
            newFilter[BrowsableAttributes.Count] = attribute;
            BrowsableAttributes = new AttributeCollection(newFilter);
        }

        private void RemoveFilterAttribute(Attribute attribute)
        {
            if (attribute == null)
            {
                return;
            }

            List<Attribute> newFilter = new List<Attribute>();
            foreach (Attribute item in BrowsableAttributes)
            {
                // Matches by type, not value, so every attribute of that type is removed whatever
                // its settings.
                if (!item.GetType().Equals(attribute.GetType()))
                {
                    newFilter.Add(item);
                }
            }

            BrowsableAttributes = new AttributeCollection(newFilter.ToArray());
        }

        private void SetReadOnlyFlag()
        {
            GridItemCollection items = null;
            object view = null;
            foreach (Control control in Controls)
            {
                // The internal view control is found by its type name. If several match, the last
                // one wins.
                if (control.GetType().Name.Equals("PropertyGridView"))
                {
                    view = control;
                }
            }

            if (view != null && _readOnlyProperties != null && _readOnlyProperties.Count > 0)
            {

                // Calls the view's non-public, parameterless GetAllGridEntries to reach every
                // entry, including ones not expanded.
                items = (GridItemCollection)view.GetType().GetMethod("GetAllGridEntries", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null).Invoke(view, null);
                //Changing readonly when available
                if (items != null)
                {
                    foreach (GridItem item in items)
                    {
                        if (item.PropertyDescriptor != null && _readOnlyProperties.Contains(item.PropertyDescriptor.Name.ToLower()))
                        {
                            // Reads the entry's non-public Flags and writes it back with the
                            // read-only bit added, keeping the other bits.
                            PropertyInfo pi = item.GetType().GetProperty("Flags", BindingFlags.Instance | BindingFlags.NonPublic);
                            int value = (int)pi.GetValue(item, null);
                            pi.SetValue(item, value | FLAG_READONLY, null);
                        }
                    }
                }

                // Redraws the view through its public Refresh(bool) overload, so the changed flags
                // show.
                view.GetType().GetMethod("Refresh", new Type[] { typeof(bool) }).Invoke(view, new object[] { false });
            }
        }

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Matches on the control's Text and returns the first hit, or null. Child controls are not
        /// searched.
        /// </summary>
        private static Control FindControl(Control.ControlCollection controls, string name)
        {
            foreach (Control c in controls)
            {
                if (c.Text == name)
                    return c;
            }
            return null;
        }

        private static GridItem FindItem(GridItemCollection items, string name)
        {
            foreach (GridItem item in items)
            {
                // Depth-first: an item matching by descriptor Name wins before its children are
                // searched.
                GridItem found = item.PropertyDescriptor != null && item.PropertyDescriptor.Name == name ? item : FindItem(item.GridItems, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static MethodInfo FindMethod(Type type, string method)
        {
            // Returns the first public method with that name, whatever its overload, or null.
            foreach (MethodInfo mi in type.GetMethods())
            {
                if (method == mi.Name)
                    return mi;
            }
            return null;
        }

        private static FieldInfo FindField(Type type, string field)
        {
            // Looks up a non-public instance field. Returns null if it does not exist.
            FieldInfo fi = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);

            return fi;
        }
    }
}
