/*
 * EncodeBytes and DecodeBytes pass a byte array and one of the mode numbers to a new
 * EncodingProcessor and return the bytes it yields. The spreadsheet methods use a new
 * SpreadsheetWriter: one writes an array of FieldDescriptor into a file, and the others read a
 * file back into one. Each call starts a fresh processor configured with "Name=value" strings,
 * beginning with GUIAvailable=false, so no state is shared between calls. The ReadSpreadsheet
 * overloads only fill in null options and all end in ReadSpreadsheetStream. TransformResult,
 * EncodedOutput and FieldDescriptor are plain holders for these calls; FieldDescriptor can load
 * its bytes lazily from a file path.
 */
using System;

namespace App.Messaging
{
    internal class DataTransformer
    {
        /// <summary>
        /// The mode numbers go straight to the processor. ModeUuencode is refused in both
        /// directions.
        /// </summary>
        public const int ModeUuencode = 0;
        public const int ModeXxencode = 1;
        public const int ModeBinHex = 2;
        public const int ModeYenc = 3;
        public const int ModeBase64 = 4;
        public const int ModeQuotedPrintable = 5;
        public const int ModeMime = 6;
        public const int ModeLegacy = 7;
        public const int ModeBase32 = 8;
        public const int ModeBase16 = 9;
        public const int ModeHmac = 10;
        public const int ModeRaw = 11;

        /// <summary>
        /// Encodes with no HMAC options and no extra setting.
        /// </summary>
        public static byte[] EncodeBytes(byte[] data, int mode)
        {
            return EncodeBytesWithOptions(data, mode, null, null, null, null);
        }
        public static byte[] EncodeBytesWithOptions(byte[] data, int mode, string hmacKey, string hmacAlgorithm, string hmacVariant, string setting)
        {
            // Null input comes back as null before any processor is created.
            if (data == null)
            {
                return data;
            }
            EncodingProcessor ep = new EncodingProcessor();
            ep.A("GUIAvailable=false");
            // The HMAC key and algorithm reach the processor only in ModeHmac. In every other mode
            // they are ignored.
            if (mode == DataTransformer.ModeHmac)
            {
                if (!StringUtil.IsNullOrEmpty(hmacKey))
                {
                    ep.A("HMACKey=" + hmacKey);
                }
                if (!StringUtil.IsNullOrEmpty(hmacAlgorithm))
                {
                    // Algorithm and variant are joined with '-': "X" and "Y" give
                    // "HMACAlgorithm=X-Y". A variant given without an algorithm is ignored.
                    if (StringUtil.IsNullOrEmpty(hmacVariant))
                    {
                        ep.A("HMACAlgorithm=" + hmacAlgorithm);
                    }
                    else
                    {
                        ep.A("HMACAlgorithm=" + hmacAlgorithm + "-" + hmacVariant);
                    }
                }
            }
            // The optional extra setting is handed to the processor before the data, so it takes
            // part in this run.
            if (!StringUtil.IsNullOrEmpty(setting))
            {
                ep.x(setting);
                ep.v(true);
            }
            ep.y(data);
            ep.O(mode);
            ep.v();
            // The check comes after the processor has run. For ModeUuencode the caller gets the
            // exception and never the bytes.
            if (mode == DataTransformer.ModeUuencode)
            {
                throw new MirorelException("UUdecode", "The UUencoding is not supported.");
            }
            return ep.w();
        }

        /// <summary>
        /// Decoding takes no HMAC options and no extra setting. Null input is returned unchanged.
        /// </summary>
        public static byte[] DecodeBytes(byte[] data, int mode)
        {
            if (data == null)
            {
                return data;
            }
            EncodingProcessor ep = new EncodingProcessor();
            ep.A("GUIAvailable=false");
            ep.v(true);
            ep.s(data);
            ep.O(mode);
            ep.s();
            if (mode == DataTransformer.ModeUuencode)
            {
                throw new MirorelException("UUdecode", "The UUencoding is not supported.");
            }
            return ep.A();
        }

        /// <summary>
        /// Builds a spreadsheet without an IncludeHeaders setting and without a password.
        /// </summary>
        public static EncodedOutput CreateSpreadsheet(FieldDescriptor[] fields)
        {
            return BuildSpreadsheet(fields, false, null, null);
        }
        public static EncodedOutput CreateProtectedSpreadsheet(FieldDescriptor[] fields, string password)
        {
            return BuildSpreadsheet(fields, false, password, null);
        }
        /// <summary>
        /// Fields are written by their array position j. Each property is passed only when it is
        /// non-empty or non-null, so a blank caption, for example, is left to the writer's default.
        /// </summary>
        public static EncodedOutput BuildSpreadsheet(FieldDescriptor[] fields, bool includeHeaders, string password, string setting)
        {
            EncodedOutput output = new EncodedOutput();
            SpreadsheetWriter writer = new SpreadsheetWriter();
            writer.yU("GUIAvailable=false");
            if (includeHeaders)
            {
                writer.yU("IncludeHeaders=true");
            }
            if (!StringUtil.IsNullOrEmpty(setting))
            {
                writer.y(setting);
            }
            if (!StringUtil.IsNullOrEmpty(password))
            {
                writer.A(password);
            }
            for (int j = 0; j < fields.Length; j++)
            {
                writer.w();
                FieldDescriptor field = fields[j];
                writer.i(j, field.GetOrder());
                // GetData may first read the bytes from GetFilePath. A field with both a path and
                // data is therefore handed to the writer both ways.
                if (field.GetData() != null)
                {
                    writer.Q(j, field.GetData());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetFilePath()))
                {
                    writer.L(j, field.GetFilePath());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetCaption()))
                {
                    writer.H(j, field.GetCaption());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetHint()))
                {
                    writer.k(j, field.GetHint());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetLabel()))
                {
                    writer.OO(j, field.GetLabel());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetStyle()))
                {
                    writer.Z(j, field.GetStyle());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetFormat()))
                {
                    writer.c(j, field.GetFormat());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetName()))
                {
                    writer.N(j, field.GetName());
                }
                if (!StringUtil.IsNullOrEmpty(field.GetComment()))
                {
                    writer.Ou(j, field.GetComment());
                }
            }
            // The content and the file name are read from the writer only after every field has
            // been handed over.
            writer.an();
            output.SetContent(writer.v());
            output.SetFileName(writer.Q());
            return output;
        }           
        public static TransformResult ReadSpreadsheet(byte[] data)
        {
            return ReadSpreadsheetWithSheet(data, null);
        }
        public static TransformResult ReadSpreadsheetWithSheet(byte[] data, string name)
        {
            return ReadSpreadsheetWithOptions(data, name, null);
        }
        public static TransformResult ReadSpreadsheetWithOptions(byte[] data, string name, string charSet)
        {
            return ParseSpreadsheetBytes(data, name, charSet, null);
        }
        /// <summary>
        /// Wraps the array in a ByteInputStream. That stream is not closed here.
        /// </summary>
        public static TransformResult ParseSpreadsheetBytes(byte[] data, string name, string charSet, string store)
        {
            return ReadSpreadsheetStream(new ByteInputStream(data), name, charSet, store);
        }
        public static TransformResult ReadSpreadsheetFile(string file, string name, string charSet)
        {
            return ParseSpreadsheetFile(file, name, charSet, null);
        }
        /// <summary>
        /// The file stream is closed in finally. Errors from Close are swallowed so they cannot
        /// replace the result or the original exception.
        /// </summary>
        public static TransformResult ParseSpreadsheetFile(string file, string name, string charSet, string store)
        {
            ByteStream2 ins = new FileContentStream(file);
            try
            {
                return ReadSpreadsheetStream(ins, name, charSet, store);
            }
            finally
            {
                try
                {
                    ins.Close();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The sheet name, character set and temporary file path are set only when they are
        /// non-empty, before the input is handed to the writer.
        /// </summary>
        private static TransformResult ReadSpreadsheetStream(ByteStream2 input, string name, string charSet, string store)
        {
            TransformResult decodeResult = new TransformResult();
            SpreadsheetWriter writer = new SpreadsheetWriter();
            writer.yU("GUIAvailable=false");
            if (!StringUtil.IsNullOrEmpty(name))
            {
                writer.x(name);
            }
            if (!StringUtil.IsNullOrEmpty(charSet))
            {
                writer.yU("CharSet=" + charSet);
            }
            if (!StringUtil.IsNullOrEmpty(store))
            {
                writer.yU("TempFilePath=" + store);
            }
            writer.yx(input);
            // One FieldDescriptor is built for each index and filled from the writer's per-index
            // values.
            FieldDescriptor[] parts = new FieldDescriptor[writer.E()];
            for (int j = 0; j < writer.E(); j++)
            {
                FieldDescriptor p = parts[j] = new FieldDescriptor();
                p.SetName(writer.yn(j));
                p.SetWidth(writer.yK(j));
                p.SetCaption(writer.yV(j));
                p.SetHint(writer.yA(j));
                p.SetOrder(writer.ys(j));
                p.SetLabel(writer.yM(j));
                p.SetStyle(writer.yP(j));
                p.SetFormat(writer.yy(j));
                p.SetComment(writer.yq(j));
                // When store is given, each column keeps a file path instead of bytes, and
                // FieldDescriptor.GetData loads them later on demand. Without store, the bytes are
                // held in memory.
                if (!StringUtil.IsNullOrEmpty(store))
                {
                    p.SetFilePath(writer.yj(j));
                }
                else
                {
                    p.SetData(writer.yw(j));
                }
            }
            decodeResult.SetColumns(parts);
            decodeResult.SetSheetName(writer.c());
            return decodeResult;
        }
        public DataTransformer() { }
    }

    /// <summary>
    /// Holds the columns read from a spreadsheet and the sheet name reported by the writer.
    /// </summary>
    class TransformResult
    {
        private FieldDescriptor[] columns;
        private string sheetName;
        public FieldDescriptor[] GetColumns()
        {
            return columns;
        }
        public void SetColumns(FieldDescriptor[] value)
        {
            columns = value;
        }
        public string GetSheetName()
        {
            return this.sheetName;
        }
        public void SetSheetName(string value)
        {
            this.sheetName = value;
        }
    }

    /// <summary>
    /// Holds the bytes and file name that BuildSpreadsheet produces.
    /// </summary>
    class EncodedOutput
    {
        private byte[] content;
        private string fileName;
        public byte[] GetContent()
        {
            return this.content;
        }
        public void SetContent(byte[] value)
        {
            this.content = value;
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(String value)
        {
            fileName = value;
        }
    }
    /// <summary>
    /// Describes one spreadsheet column, carrying its bytes directly or a path to a file that holds
    /// them.
    /// </summary>
    class FieldDescriptor
    {
        public const int TypeNone = 0;
        public const int TypeString = 1;
        public const int TypeNumber = 2;
        public const int TypeDate = 3;
        public const int TypeBoolean = 4;
        private string name;
        private string label;
        private string format;
        private string style;
        private string caption;
        private int order;
        private string filePath;
        private byte[] data;
        private int width;
        private string hint;
        private string comment;
        public string GetName()
        {
            return name;
        }
        public void SetName(string value)
        {
            name = value;
        }
        public string GetLabel()
        {
            return this.label;
        }
        public void SetLabel(string value)
        {
            this.label = value;
        }
        public string GetStyle()
        {
            return style;
        }
        public void SetStyle(string value)
        {
            style = value;
        }
        public string GetFormat()
        {
            return format;
        }
        public void SetFormat(string value)
        {
            format = value;
        }
        public string GetCaption()
        {
            return caption;
        }
        public void SetCaption(string value)
        {
            caption = value;
        }
        public int GetOrder()
        {
            return this.order;
        }
        public void SetOrder(int value)
        {
            this.order = value;
        }
        public string GetFilePath()
        {
            return filePath;
        }
        public void SetFilePath(string value)
        {
            filePath = value;
        }
        public byte[] GetData()
        {
            // Loads lazily: bytes are read from filePath only when no data is set and the file
            // exists. Successfully read bytes are cached in data, so later calls skip the file.
            if (this.data == null && !StringUtil.IsNullOrEmpty(filePath) && StringUtil.FileExists(filePath))
            {
                try
                {
                    ByteStream2 bis;
                    bis = new FileContentStream(filePath);
                    this.data = StringUtil.ReadAll(bis);
                }
                catch (Exception)
                {
                }
            }
            return this.data;
        }
        public void SetData(byte[] value)
        {
            this.data = value;
        }
        public int GetWidth()
        {
            return width;
        }
        public void SetWidth(int value)
        {
            width = value;
        }
        public string GetHint()
        {
            return this.hint;
        }
        public void SetHint(string value)
        {
            this.hint = value;
        }
        public string GetComment()
        {
            return this.comment;
        }
        public void SetComment(string value)
        {
            this.comment = value;
        }

    }
}
