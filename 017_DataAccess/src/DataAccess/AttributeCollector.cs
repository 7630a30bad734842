/*
 * Collects attribute names and values from a MIRORELItem into one flat list that alternates name
 * and value, keeping only names allowed by an optional filter and values that are non-empty. The
 * attribute names come from the item's key index for vector items and from its attribute list
 * otherwise. A reused working list in the store is cleared on each call, and the caller gets a
 * fresh copy of it. A static constructor registers a resource resolver before the class is first
 * used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

using EvdeFen.Sql;

namespace DataAccess
{
    internal sealed class AttributeCollector
    {
        /// <summary>
        /// Holds the name filter from the constructor and the working list reused across
        /// ListAttributes calls.
        /// </summary>
        private EvdeFen.Functions.FDMONTH.AttributeStore store;
        public AttributeCollector(string[] attributeFilter)
        {
            // A null filter means every attribute passes in AddAttribute.
            store.Names = attributeFilter;
        }

        static AttributeCollector()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /**
         *  
         *  @param mirorelItem 
         *     - The MIRORELItem for which data is requested
         *  @return 
         *     - An instance of List<String> that holds the attribute names and values,
         *       or null if there are none
         *        
         */
        public List<String> ListAttributes(MIRORELItem mirorelItem)
        {
            // The working list is created once with room for 30 entries and then cleared on later
            // calls, so entries from an earlier item never carry over.
            if (store.Items == null)
            {
                store.Items = new JavaArrayList<string>(30);
            }
            else
            {
                store.Items.Clear();
            }

            if (mirorelItem.IsVectorItem())
            {
                foreach (string id in MelmeTro.core.AsteriskResolver.GetKeys<Hashtable>(mirorelItem.GetKeyIndex() as Hashtable, 712, '˨'))
                {
                    AddAttribute((JavaArrayList<string>)store.Items, mirorelItem, id, store.Names);
                }
            } else
            {
                String[] attrList = mirorelItem.ListAttrs();
                for (int i = 0; i < attrList.Length; i++)
                {
                    AddAttribute((JavaArrayList<string>)store.Items, mirorelItem, attrList[i], store.Names);
                }
            }

            // A copy is returned, so later calls that clear the working list leave earlier results
            // unchanged; an item with no qualifying attributes yields null rather than an empty
            // list.
            List<String> retArray = ((store.Items.Count > 0) ? new List<string>(store.Items) : null);

            return retArray;
        }

        //Checks if the attribute needs to be added to the columnList
        //If yes, it also adds the value of the attribute to columnList
        /**
         * 
         * @param mirorelItem
         * @param attr    
         */
        private static void AddAttribute(JavaArrayList<string> columnList, MIRORELItem mirorelItem, string attr, string[] filter)
        {
            object value = null;

            // An attribute is added only when its name is non-empty, the filter is null or
            // contains the name, and the value read at index 0 is non-null and not an empty
            // string; the name and value are appended as two consecutive entries.
            if (!Utilities.IsNullOrEmpty(attr) && (filter == null || Utilities.Contains(filter, attr)) &&
                    ((value = mirorelItem.GetAttr(attr, 0)) != null && !(Utilities.IsNullOrEmpty(value as string))))
            {
                columnList.Add(attr);
                columnList.Add(value as string);
            }
        }

        internal static string FormatText<T0>(T0 format, object[] args, char key, int check) where T0 : class
        {
            // Formatting happens only when check XOR key equals 38; for key 'A' (65), check must
            // be 103, and any other pair returns null.
            if (((check ^ key) - 38) != 0)
            {
                return null;
            }
            return string.Format(format as string, args);
        }

        /// <summary>
        /// Plain holder of connection options with no logic of its own.
        /// </summary>
        internal sealed class ConnectionSettings
        {
            internal ConnectionSettings()
            {
            }

            internal ConnectionDescriptor Options;
            internal string ServerName;
            internal string DatabaseName;
            internal string SchemaName;
            internal int RetryCount;
            internal bool IsEnabled;
            internal int TimeoutSeconds;
            internal bool UseCache;
            internal string Label;
            internal nsoftware.core.ISSHEvents EventSink;
        }
    }
}
