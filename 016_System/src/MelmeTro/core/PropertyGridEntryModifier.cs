/*
 * Walks the property grid's private tree of current entries by reflection and overwrites each
 * entry's attributes in place with whatever the visitor returns. Modify reads PropertyGrid's
 * non-public currentPropEntries field and recurses through each entry's non-public
 * ChildCollection. Any member that cannot be found ends that step quietly, and exceptions from the
 * whole pass are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;

namespace MelmeTro.core
{
    class PropertyGridEntryModifier
    {
        private PropertyGrid _propertyGrid;
        private IAttributeVisitor _visitor;

        public PropertyGridEntryModifier(PropertyGrid propertyGrid, IAttributeVisitor visitor)
        {
            _propertyGrid = propertyGrid;
            _visitor = visitor;
        }

        public void Modify()
        {
            try
            {
                // The field is looked up on PropertyGrid itself, so the lookup also works for
                // subclasses such as MyPropertyGrid.
                FieldInfo propEntriesField = typeof(PropertyGrid).GetField("currentPropEntries", BindingFlags.NonPublic | BindingFlags.Instance);
                if (propEntriesField == null)
                    return;

                ICollection currentPropEntries = propEntriesField.GetValue(_propertyGrid) as ICollection;
                if (currentPropEntries == null)
                    return;

                VisitGridEntryCollection(currentPropEntries);
            }
            catch (Exception)
            {
                // Do not crash because of this.
            }
        }

        private void VisitGridEntryCollection(ICollection collection)
        {
            foreach (object gridEntry in collection)
            {
                // Depth-first: an entry's own attributes are visited before its children.
                VisitAttributeCollection(gridEntry);

                PropertyInfo childProp = gridEntry.GetType().GetProperty("ChildCollection", BindingFlags.Instance | BindingFlags.NonPublic);
                if (childProp == null)
                    continue;

                MethodInfo getChildMethod = childProp.GetGetMethod(true);
                if (getChildMethod == null)
                    continue;

                ICollection childCollection = getChildMethod.Invoke(gridEntry, null) as ICollection;
                if (childCollection != null)
                {
                    VisitGridEntryCollection(childCollection);
                }
            }
        }

        private void VisitAttributeCollection(object gridEntry)
        {
            if (gridEntry == null)
                return;

            PropertyInfo attributesProp = gridEntry.GetType().GetProperty("Attributes", BindingFlags.Instance | BindingFlags.NonPublic);
            if (attributesProp == null)
                return;

            MethodInfo getAttributesMethod = attributesProp.GetGetMethod(true);
            if (getAttributesMethod == null)
                return;

            AttributeCollection attributes = getAttributesMethod.Invoke(gridEntry, null) as AttributeCollection;
            if (attributes == null)
                return;

            // AttributeCollection offers no setter, so its private _attributes array is written in
            // place; anything holding this same collection sees the replaced attributes.
            FieldInfo attributesField = typeof(AttributeCollection).GetField("_attributes", BindingFlags.Instance | BindingFlags.NonPublic);
            if (attributesField == null)
                return;

            Attribute[] attributesArray = attributesField.GetValue(attributes) as Attribute[];
            if (attributesArray == null)
                return;

            for (int i = 0; i < attributesArray.Length; ++i)
            {
                // A null visitor ends the pass for this entry without any change.
                if (_visitor == null)
                    return;

                Attribute attribute = attributesArray[i];
                // The visitor's result replaces the slot, and it may be the same instance when
                // nothing needs changing.
                attributesArray[i] = _visitor.Visit(attribute);
            }
        }
    }
}
