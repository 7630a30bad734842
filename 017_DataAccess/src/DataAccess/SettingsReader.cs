/*
 * Loads a configuration file into a JavaHashtable of settings. The constructor stores the path,
 * and LoadSettings reads the whole file, hands its text to an EntityEncoder, and walks the
 * resulting nodes to collect each key and value. Any exception while loading is swallowed, so
 * callers get whatever entries were collected before it. GetSetting calls LoadSettings and looks
 * up one cleaned key.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    /// <summary>
    /// Config file parser.
    /// </summary>
    internal sealed class SettingsReader
    {

        public SettingsReader(String path)
        {
            // The holder is always created, so a null path leaves Text unset instead of leaving
            // fileName null.
            this.fileName = new FeedSession.StringHolder();
            if ((Object)(path) != null)
            {
                this.fileName.Text = path;
            }
        }

        /// <summary>
        /// Returns a hashtable with all config variables in the file
        /// </summary>
        public JavaHashtable LoadSettings()
        {
            JavaHashtable settings = null;
            FileReadStream reader = null;
            try
            {
                settings = new JavaHashtable();
                // An empty path or a missing file gives an empty table rather than an error.
                if (Utilities.IsNullOrEmpty(this.fileName.Text))
                {
                    return settings;
                }
                if (!new JavaFile(this.fileName.Text).Exists())
                {
                    return settings;
                }
                EntityEncoder parser = new EntityEncoder(this, this);
                parser.SetEnabled(true);
                reader = new FileReadStream(this.fileName.Text);
                ByteBuffer2 contents = new ByteBuffer2();
                byte[] chunk = new byte[4096];
                int read = 0;
                // A 10000-byte file is read as 4096, 4096 and 1808 bytes, and the loop ends when
                // Read returns zero or less.
                while ((read = reader.Read(chunk)) > 0)
                {
                    contents.WriteRange(chunk, 0, read);
                }
                // The text is built once from the full byte array, so chunk boundaries do not
                // affect it.
                parser.SplitFields(ByteConverter.BytesToText(contents.ToArray()));
                parser.ProcessToken(DaemonDataSourceFactory.ResolveName('\u00FD', 4, 1485127674, typeof(ConnectionContext2)));
                // Node indexes run from 1 up to and including the count; a count of 3 visits 1, 2
                // and 3.
                for (int index = 1; index <= parser.ActiveCursor.GetNodeCount(); index++)
                {
                    parser.ProcessToken(SqlExpression2.JoinStrings<object, object, object>(DaemonDataSourceFactory.ResolveName('G', 5, 1485127651, typeof(EvdeFenStatement)), index, StringResolver.DecodeString(9L, null, 994157582, 3), 30, 9));
                    string key = (string)parser.ReadCurrentValue();
                    string value = (string)parser.ReadCurrentKey();
                    settings.Put(StringCleaner.Clean<string>(key, '\u036B', '\u0371'), value);
                    parser.ProcessToken(DaemonDataSourceFactory.ResolveName('0', 5, 1485127675, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Cachesize)));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The reader is closed even after a failure, and errors from Close are ignored.
                if (reader != null)
                {
                    try
                    {
                        reader.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return settings;
        }

        public string GetSetting(string key)
        {
            // The file is read and parsed again on every call.
            JavaHashtable settings = LoadSettings();
            return (string)settings.Get(StringCleaner.Clean<string>(key, '\u025A', '\u0240'));
        }

        /// <summary>
        /// Runs once, before the type is first used, to set the two static strings.
        /// </summary>
        static SettingsReader()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultSettingsKey = TDS.Core.TDS_Token.DecodeCachedString(typeof(XmlUtilities), 3, 1094182839);
            SettingsFileKey = TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedSocketBase), 1, 1094182739);
        }

        public static string DefaultSettingsKey;

        public static string SettingsFileKey;

        private FeedSession.StringHolder fileName;
    }
}
