/*
 * Collects written bytes in an in-memory buffer. The first constructor makes an in-memory stream
 * that holds cache id, mode, name and location, and its Commit writes nothing out. The second
 * constructor targets a file path, and its Commit writes the whole buffer to that file through the
 * context's file service. A null path also leaves Commit with nothing to write.
 */
using System.Linq;
using System.IO;

namespace App.Messaging
{
	internal sealed class FeedCacheStream : ByteStream2
	{
		private ByteBuffer5 buffer = new ByteBuffer5();

		private int mode;

		private string location;

		private string cacheId;

		private RequestContext context;

		private string filePath;

		private string name = "";

		private bool inMemory = true;

		public FeedCacheStream(string id, int cacheMode, string cacheName, string cacheLocation)
		{
			mode = cacheMode;
			location = cacheLocation;
			cacheId = id;
			this.name = cacheName;
		}

		public FeedCacheStream(string path, RequestContext requestContext)
		{
			inMemory = false;
			context = requestContext;
			this.filePath = path;
		}

		public string GetFilePath()
		{
			return this.filePath;
		}

		public string GetCacheId()
		{
			return cacheId;
		}

		public bool IsInMemory()
		{
			return inMemory;
		}

		public void SetFilePath(string path)
		{
			this.filePath = path;
		}

		public void SetCacheId(string id)
		{
			cacheId = id;
		}

		public override void Commit()
		{
			byte[] data = buffer.ToArray();
			if (inMemory)
			{
				return;
			}
			if (this.filePath != null)
			{
				// File service failures surface as IOException carrying the original message.
				FileService fileService = (FileService)context.GetService("file.service");
				try
				{
					// The whole buffer goes out in one Write call, followed by Commit and Close.
					ByteStream2 stream = new ByteStream2(fileService.OpenWrite(this.filePath, "wf", true));
					stream.Write(data, 0, data.Length);
					stream.Commit();
					stream.Close();
				}
				catch (MirorelException error)
				{
					throw new IOException(error.GetMessage());
				}
			}
		}

		public override void WriteBytes(byte[] data)
		{
			buffer.Append(data);
		}

		public override void WriteByte(int value)
		{
			buffer.WriteByte(value);
		}
	}
}
