using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Messaging
{
    /// <summary>
    /// The helpers of StringUtil that work on the provider's own types: script calls and items,
    /// lists, maps and streams.
    /// </summary>
    internal static partial class StringUtil
    {
        /// <summary>Copies every value of every attribute; with overwrite false, attributes the target already has are kept.</summary>
        public static void CopyAttributes(DataRow2 source, DataRow2 target, bool overwrite)
        {
            if (source == null || target == null)
            {
                return;
            }
            foreach (string name in source.GetNames())
            {
                if (!overwrite && target.GetCount(name) > 0)
                {
                    continue;
                }
                int count = source.GetCount(name);
                for (int index = 0; index < count; index++)
                {
                    target.SetValueAtName(name, source.GetValueAt(name, index), index);
                }
            }
        }

        public static void CopyItem(DataRow2 source, DataRow2 target, bool overwrite)
        {
            CopyAttributes(source, target, overwrite);
        }

        /// <summary>Stores the error and response settings of a procedure on its properties, one value per index.</summary>
        public static void ApplyErrorSettings(DataRow2 properties, string[] errorMessagePaths, string[] errorCodePaths, string[] aggregatePaths, string[] delimitedPaths, string errorSuffix, string[] filterPaths, string[] arrayPaths, string text)
        {
            SetValues(properties, "errormessagepath", errorMessagePaths);
            SetValues(properties, "errorcodepath", errorCodePaths);
            SetValues(properties, "aggregatepath", aggregatePaths);
            SetValues(properties, "delimitedpath", delimitedPaths);
            SetValues(properties, "filterpath", filterPaths);
            SetValues(properties, "arraypath", arrayPaths);
            if (errorSuffix != null)
            {
                properties.SetAttributeValue("errorsuffix", errorSuffix);
            }
            if (text != null)
            {
                properties.SetAttributeValue("text", text);
            }
        }

        private static void SetValues(DataRow2 properties, string name, string[] values)
        {
            if (values == null)
            {
                return;
            }
            for (int index = 0; index < values.Length; index++)
            {
                properties.SetValueAtName(name, values[index], index);
            }
        }

        /// <summary>An integer setting of a script call; a value that is no number raises an error of the component.</summary>
        public static int GetRequiredInt(RequestContext3 context, string name, string component)
        {
            string value = context.GetValue(name);
            int result;
            if (!int.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                throw new MirorelException(component, "Invalid value for " + name + ": [" + value + "].");
            }
            return result;
        }

        /// <summary>The schema file of a script: the name with .rsd added when it has no extension.</summary>
        public static string GetFileName(RequestContext3 context, string script)
        {
            if (IsNullOrEmpty(script) || Path.HasExtension(script))
            {
                return script;
            }
            return script + ".rsd";
        }

        /// <summary>The object a script stands for: its file name without folder and extension.</summary>
        public static string GetObjectName(RequestContext3 context, string script)
        {
            if (IsNullOrEmpty(script))
            {
                return script;
            }
            return Path.GetFileNameWithoutExtension(script);
        }

        public static byte[] ReadFileBytes(RequestContext3 context, string file)
        {
            return File.ReadAllBytes(context.ResolvePath(file));
        }

        public static Stream OpenFile(RequestContext3 context, string file)
        {
            return new FileStream(context.ResolvePath(file), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>The bytes of a source: a value of the call (bytes or text) or else the file it names.</summary>
        public static byte[] ReadBytes(RequestContext3 context, string source)
        {
            object value = context.GetContextValue(source);
            if (value is byte[])
            {
                return (byte[])value;
            }
            if (value is string)
            {
                return GetUtf8Bytes((string)value);
            }
            return File.ReadAllBytes(context.ResolvePath(source));
        }

        public static void WriteFile(RequestContext3 context, string text, string file, bool append)
        {
            WriteToFile(text, context.ResolvePath(file), append);
        }

        public static IReadable GetKeys(KeyValueMap<string, FormatString> map)
        {
            return map.GetKeys();
        }

        public static ItemList2<string> ToItemList2(string[] values)
        {
            ItemList2<string> list = new ItemList2<string>();
            foreach (string value in values)
            {
                list.Add(value);
            }
            return list;
        }

        public static ItemList<string> ToItemList(string[] values)
        {
            ItemList<string> list = new ItemList<string>();
            foreach (string value in values)
            {
                list.Add(value);
            }
            return list;
        }

        /// <summary>Joins the items of the list; an item that is a list itself is joined item by item.</summary>
        public static string Join(ObjectList3 values, string separator, bool skipNull)
        {
            StringBuilder builder = new StringBuilder();
            bool first = true;
            foreach (object value in values)
            {
                System.Collections.IEnumerable inner = value is string ? null : value as System.Collections.IEnumerable;
                foreach (object item in inner ?? new object[] { value })
                {
                    if (item == null && skipNull)
                    {
                        continue;
                    }
                    if (!first)
                    {
                        builder.Append(separator);
                    }
                    builder.Append(item);
                    first = false;
                }
            }
            return builder.ToString();
        }

        /// <summary>Reads the stream to its end.</summary>
        public static byte[] ReadAll(ByteStream2 stream)
        {
            MemoryStream output = new MemoryStream();
            byte[] buffer = new byte[8192];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Hides sensitive values in a logged request: the values of the named headers and
        /// parameters, and the password wherever it stands (also URL-encoded when encoded is set).
        /// </summary>
        public static string MaskSensitiveValues(ItemList<string> names, string text, string password, bool encoded)
        {
            if (IsNullOrEmpty(text))
            {
                return text;
            }
            foreach (string name in names)
            {
                if (IsNullOrEmpty(name))
                {
                    continue;
                }
                text = Regex.Replace(text, "(" + Regex.Escape(name) + "\\s*[:=]\\s*)[^&\\r\\n]*", "$1****", RegexOptions.IgnoreCase);
            }
            if (!IsNullOrEmpty(password))
            {
                text = text.Replace(password, "****");
                if (encoded)
                {
                    text = text.Replace(UrlEncode(password), "****");
                }
            }
            return text;
        }

        /// <summary>The date of the text, read with the input format when one is given; an empty text gives the default.</summary>
        public static DateValue ToDateValue(string value, DateValue defaultValue, string inputFormat)
        {
            if (IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            DateTime date = IsNullOrEmpty(inputFormat) ? DateTime.Parse(value, CultureInfo.InvariantCulture) : DateTime.ParseExact(value, inputFormat, CultureInfo.InvariantCulture);
            return new DateValue(date);
        }

        /// <summary>The name a connection property is shown under, found from its lower-case key.</summary>
        public static string ToDisplayName(string key)
        {
            ConnectionPropertyList properties = ProviderConfig.GetConnectionSettings();
            for (int index = 0; index < properties.Count(); index++)
            {
                string name = properties.GetItem(index).GetValue("PropertyName");
                if (EqualsIgnoreCase(name, key))
                {
                    return name;
                }
            }
            return key;
        }

        public static string FormatPropertyName(string key)
        {
            return ToDisplayName(key);
        }
    }
}
