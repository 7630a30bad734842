/*
 * Keeps string-keyed records in one shared file, each record written as a connection-string style
 * line, with lines separated by NUL characters. Reset must run before Resolve or Bind, because it
 * opens the stream they read and write; Commit closes it again. Every lookup rereads and parses
 * the whole file, and every Bind rewrites it in full. Both do this under a lock held in a static
 * field, so all instances in the process take turns, and the file is opened with shared read and
 * write access.
 */
namespace App.Messaging {

    using System.Text;

    internal sealed class FileStorage : IQueryBuilder {
		private static object syncRoot = new object();
		private System.IO.FileStream stream;
		private string path;
		public FileStorage(string filePath) {
			stream = null;

            path = filePath;
		}

        public void Reset() {
			try {
				if (this.stream != null) {
					stream.Close();
				}

                // OpenOrCreate keeps the existing contents, so records bound earlier are still
                // found after a reopen; a stream left open by an earlier Reset is closed first.
                stream = System.IO.File.Open(path, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
			} catch (System.IO.IOException ex) {
				throw new MirorelException("SharedStorage", StringUtil.GetMessage(ex));
			}
		}

        public void Commit() {
			try {
				if (this.stream != null) {
					stream.Close();

                    stream = null;
				}
			} catch (System.IO.IOException ex) {
				throw new MirorelException("SharedStorage", StringUtil.GetMessage(ex));
			}
		}

        public DataRow2 Resolve(string key) {
			lock(syncRoot) {
				string content = ReadContent();
				KeyValueMap<string, DataRow2> entries = ParseEntries(content);

                if (entries.ContainsKey(key)) {
					return entries.Get(key);
				}
			}

            // An unknown key yields null.
            return null;
		}

        public void Bind(string key, DataRow2 value) {
			lock(syncRoot) {
				string content = this.ReadContent();
				KeyValueMap<string, DataRow2> entries = this.ParseEntries(content);

                // Put replaces any record already stored under the same key.
                entries.Put(key, value);

                content = SerializeEntries(entries);

                WriteContent(content);
			}
		}

        private KeyValueMap<string, DataRow2> ParseEntries(string content) {
			KeyValueMap<string, DataRow2> entries = new KeyValueMap<string, DataRow2>();

            try {
				foreach (string line in StringHelper.Split(content, "\0")) {
					ConnectionStringParser parser = new ConnectionStringParser(line);
					ConnectionStringPair pair = parser.ReadNextPair();

                    if (pair != null) {
						// The first pair of a line carries the record's key in its value; that
						// pair's name is not used.
						string key = pair.Value;
						DataRow2 record = RecordFactory.CreateEmptyRecord();

                        while ((pair = parser.ReadNextPair()) != null) {
							// Attributes with a null value are not stored.
							if (pair.Value != null) {
								record.SetAttributeValue(pair.Key, pair.Value);
							}
						}

                        if (key != null) {
							entries.Put(key, record);
						}
					}
				}
			} catch (System.Exception ex) {
				throw new MirorelException("ShareStorage", MailException.GetMessage(ex));
			}

            return entries;
		}

        private string SerializeEntries(KeyValueMap<string, DataRow2> entries) {
			TextBuilder builder = new TextBuilder();
			IReadable keys = entries.GetKeys();

            while (keys.HasValue()) {
				ConnectionStringWriter writer = new ConnectionStringWriter();
				string key = (string)keys.GetValueObject();

                // The key is written first so that ParseEntries can take it from the first pair of
                // the line.
                writer.AppendKeyValue("key", key);

                DataRow2 record = entries.Get(key);

                if (record == null) {
					continue;
				}

                foreach (string name in record.GetNames()) {
					string value = record.GetValue(name);

                    if (value != null) {
						writer.AppendKeyValue(name, value);
					}
				}

                builder.Append(writer.ToConnectionString()).Append("\0");
			}

            return builder.ToString();
		}

        private string ReadContent() {
			try {
				// Each read starts at offset 0, because earlier reads and writes leave the
				// position at the end.
				stream.Seek(0L, System.IO.SeekOrigin.Begin);

                byte[] chunk = new byte[255];
				MemoryStreamBuffer buffer = new MemoryStreamBuffer();

                while (true) {
					int read = stream.Read(chunk, 0, 255);

                    if (read == 0) {
						break;
					}

                    buffer.Write(chunk, 0, read);
				}

                return Encoding.UTF8.GetString(buffer.GetBytes());
			} catch (System.IO.IOException ex) {
				throw new MirorelException("ShareStorage", MailException.GetMessage(ex));
			}
		}

        private void WriteContent(string content) {
			try {
				stream.Seek(0L, System.IO.SeekOrigin.Begin);

                // Truncating before writing stops shorter new content from leaving old bytes at
                // the end of the file.
                stream.SetLength(0L);

                byte[] bytes = Encoding.UTF8.GetBytes(content);

                stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
			} catch (System.IO.IOException ex) {
				throw new MirorelException("ShareStorage", MailException.GetMessage(ex));
			}
		}
	}
}
