/*
 * Copies connection settings from one item onto another: each listed attribute that is non-empty
 * on the connection item is written to the input item under the same name, so empty source values
 * never overwrite what the input item already holds. Attributes matching "QueryParam*" are then
 * copied with that text removed from the name, each value built from the attribute object's
 * TableName and Value properties joined by a semicolon.
 */
using System;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Schema;
using Microsoft.Win32;
namespace MelmeTro.core
{
    public partial class Utilities
    {

        public static void GetCommonConnectionStringProperties(MIRORELItem inputItem, MIRORELItem connectionItem)
        {
            // A null or empty source value skips the copy and leaves the input item's existing
            // value in place; the same rule applies to every attribute below.
            if (!IsNullOrEmpty(connectionItem.GetAttr("Url")))
            {
                inputItem.SetAttr("Url", connectionItem.GetAttr("Url"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("Password")))
            {
                inputItem.SetAttr("Password", connectionItem.GetAttr("Password"));

            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("User")))
            {
                inputItem.SetAttr("User", connectionItem.GetAttr("User"));

            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("UseWindowsIntegratedSecurity")))
            {
                inputItem.SetAttr("UseWindowsIntegratedSecurity", connectionItem.GetAttr("UseWindowsIntegratedSecurity"));

            }

            if (!IsNullOrEmpty(connectionItem.GetAttr("OAuthAccessToken")))
            {
                inputItem.SetAttr("OAuthAccessToken", connectionItem.GetAttr("OAuthAccessToken"));
            }

            if (!IsNullOrEmpty(connectionItem.GetAttr("OAuthSecret")))
            {
                inputItem.SetAttr("OAuthSecret", connectionItem.GetAttr("OAuthSecret"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("OAuthClient")))
            {
                inputItem.SetAttr("OAuthClient", connectionItem.GetAttr("OAuthClient"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("OAuthRefresh")))
            {
                inputItem.SetAttr("OAuthRefresh", connectionItem.GetAttr("OAuthRefresh"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("IP")))
            {
                inputItem.SetAttr("IP", connectionItem.GetAttr("IP"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("Port")))
            {
                inputItem.SetAttr("Port", connectionItem.GetAttr("Port"));
            }
            if (!IsNullOrEmpty(connectionItem.GetAttr("TimeZone")))
            {
                inputItem.SetAttr("TimeZone", connectionItem.GetAttr("TimeZone"));
            }

            // A non-null result is cast to a string array, so ListAttrs must return string[] here
            // or the cast throws InvalidCastException.
            object temp = connectionItem.ListAttrs("QueryParam*");
            if (temp != null)
            {
                String[] tempArr = (String[])temp;
                for (int i = 0; i < tempArr.Length; i++)
                {
                    object obj = tempArr[i];
                    Object obj1 =
                        connectionItem.GetAttr((String)obj);
                    // TableName is read by reflection; if the object has no such property, the
                    // null-conditional yields null and the else branch throws.
                    if (!IsNullOrEmpty((String)obj1.GetType().GetProperty("TableName")?.GetValue(obj1, null))) 
                    {
                        // Example: "QueryParamRegion" with TableName "Sales" and Value "West"
                        // becomes "Region" = "Sales;West". Replace removes every occurrence of
                        // "QueryParam" in the name, and a missing Value property formats as empty,
                        // giving "Sales;".
                        inputItem.SetAttr(((String)obj).Replace("QueryParam", ""),
                            string.Format("{0};{1}", obj1.GetType().GetProperty("TableName")?.GetValue(obj1, null),
                                obj1.GetType().GetProperty("Value")?.GetValue(obj1, null)));
                    }
                    else
                    {
                        // Throwing stops the loop, but parameters already copied earlier in the
                        // list stay set on the input item.
                        throw new MIRORELException("", "Query parameter value not set ");
                    }
                }
            }

        }
    }
}
