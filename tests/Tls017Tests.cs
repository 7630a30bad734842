using System.Threading;
using DataAccess;
using MelmeTro.core;
using Xunit;

namespace Tests
{
	// The gateway's TLS client resumes a session from its cache (ChannelSession4 stores the sessions it
	// made in the EntryCache2 that SecureSession hands it and offers one again by the id the server echoes).
	public class Tls017Tests
	{
		[Fact]
		public void ACachedSessionIsFoundByItsIdForItsHostAndTheOldestGoesPastCapacity()
		{
			EntryCache2 cache = new EntryCache2();
			cache.SetCapacity(2);
			CacheEntry2 first = new CacheEntry2(new byte[] { 1, 2, 3 }, new byte[48]);
			first.SetKey("db.example");
			cache.Store(first);
			CacheEntry2 found = (CacheEntry2)cache.Find(new byte[] { 1, 2, 3 });
			Assert.Same(first, found);
			Assert.True(found.Matches("db.example") && found.IsAvailable());
			Assert.False(found.Matches("other.example"));
			Assert.Null(cache.Find(new byte[] { 1, 2, 4 }));

			Thread.Sleep(20);
			cache.Store(new CacheEntry2(new byte[] { 4 }, new byte[48]));
			Thread.Sleep(20);
			cache.Store(new CacheEntry2(new byte[] { 5 }, new byte[48]));
			Assert.Null(cache.Find(new byte[] { 1, 2, 3 }));
			Assert.NotNull(cache.Find(new byte[] { 4 }));
			Assert.NotNull(cache.Find(new byte[] { 5 }));
		}

		// The TLS client dumps its keys and each AEAD record's nonce and data as it sends them; with
		// logging off (as a new session is) the dump writes nothing and the send goes on.
		[Fact]
		public void AHexDumpWithLoggingOffWritesNothingAndDoesNotThrow()
		{
			ChannelSession4 session = new ChannelSession4(false, 0);
			session.LogHexDump("nonce", new byte[] { 1, 2, 3 });
		}

		// The MySQL gateway's TLS read side (MySqlSession over SecureStreamWrapper): what the TLS
		// handler decrypts is cut into whole MySQL packets (3-byte little-endian length, sequence
		// id, body), handed on with their header; a packet still arriving waits, and the bytes
		// past a packet stay for the next read. The handler here decrypts nothing (plain in, plain out).
		[Fact]
		public void DecryptedBytesComeOutAsWholeMySqlPackets()
		{
			SecureStreamWrapper stream = new SecureStreamWrapper(new PlainTls());
			stream.SetPosition(0xFFFFFF);
			stream.WriteEncrypted(new byte[] { 0, 4, 0, 0, 1, 0x0E, 0x41, 0x42 }, 1, 7);
			Assert.Null(stream.ReadPacket());

			stream.WriteEncrypted(new byte[] { 0x43, 1, 0, 0, 2, 0x01, 5, 0 }, 0, 8);
			Packet packet = stream.ReadPacket();
			Assert.Equal(1, packet.SequenceId);
			Assert.Equal(new byte[] { 4, 0, 0, 1, 0x0E, 0x41, 0x42, 0x43 }, packet.Payload);
			packet = stream.ReadPacket();
			Assert.Equal(2, packet.SequenceId);
			Assert.Equal(new byte[] { 1, 0, 0, 2, 0x01 }, packet.Payload);
			Assert.Null(stream.ReadPacket());
		}

		// 015's UDP control: a receive that cannot start (Mono has no ReceiveMessageFromAsync, which
		// CaptureIPPacketInfo asks for) is reported, and the start returns.
		[Fact]
		public void ADatagramReceiveThatCannotStartLetsTheStartReturn()
		{
			App.Messaging.DatagramSocketControl control = new App.Messaging.DatagramSocketControl(null);
			control.Config("LocalHost=127.0.0.1");
			control.Config("CaptureIPPacketInfo=True");
			System.Exception error = null;
			Thread start = new Thread(() => { try { control.SetControlActive(true); } catch (System.Exception e) { error = e; } });
			start.IsBackground = true;
			start.Start();
			Assert.True(start.Join(10000));
			Assert.Null(error);
			control.SetControlActive(false);
		}

		// 015's event pump idles for 20 waits of 100 ms; an event queued during the last wait is
		// still taken by the pump (the pump pulses the queue once per pass, which counts them here).
		[Fact]
		public void AnEventQueuedDuringTheLastIdleWaitIsTaken()
		{
			App.Messaging.ObjectList3 queue = new App.Messaging.ObjectList3();
			App.Messaging.EventPump pump = new App.Messaging.EventPump(new App.Messaging.ServiceHost(null, "test"), queue);
			Thread worker = new Thread(pump.Run);
			worker.IsBackground = true;
			lock (queue)
			{
				worker.Start();
				for (int pass = 0; pass < 19; pass++)
				{
					Monitor.Wait(queue);
				}
				Monitor.Wait(queue, 30);
				queue.Add(new App.Messaging.QueuedEvent("test", null, null, null, null));
				Monitor.PulseAll(queue);
				for (int i = 0; i < 50 && queue.Size() > 0; i++)
				{
					Monitor.Wait(queue, 100);
				}
				Assert.Equal(0, queue.Size());
				pump.Stopped = true;
			}
			Assert.True(worker.Join(10000));
		}

		// 015's S3 file service signs the resource "/bucket/key": a path-style address already
		// holds the bucket in its path, a bucket host does not.
		[Fact]
		public void AnS3RequestSignsTheBucketOnce()
		{
			System.Type session = typeof(App.Messaging.HttpPooledTransport).GetNestedType("PooledSession", System.Reflection.BindingFlags.NonPublic);
			System.Reflection.MethodInfo resource = session.GetMethod("BuildCanonicalizedResource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			foreach (string url in new string[] { "http://127.0.0.1:9000/mybucket/f", "http://mybucket.s3.amazonaws.com/f" })
			{
				object request = System.Activator.CreateInstance(session, new App.Messaging.HttpPooledTransport.PooledRequestInfo(url + "?AccessKey=a&SecretKey=b"));
				Assert.Equal("/mybucket/f", resource.Invoke(request, null));
			}
		}

		// 015's HTTP client: a cookie string set through HttpCookies goes into the HTTP/2 header list.
		[Fact]
		public void AnHttp2RequestCarriesTheHttpCookiesString()
		{
			App.Messaging.HttpRequester2 http = new App.Messaging.HttpRequester2(null, null);
			http.SetUrl("http://127.0.0.1/x");
			http.Config("HttpCookies=a=1");
			App.Messaging.ObjectList headers = (App.Messaging.ObjectList)typeof(App.Messaging.HttpRequester2).GetMethod("BuildHttp2Headers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(http, new object[] { "GET" });
			int cookie = headers.IndexOf("Cookie");
			Assert.True(cookie > 0);
			Assert.Equal("a=1", headers.Get(cookie + 1));
		}

		// 015's result writer returns the SSL status messages when the caller sets showsslstatus to TRUE.
		[Fact]
		public void SslStatusMessagesAreReturnedWhenShowSslStatusIsTrue()
		{
			App.Messaging.MirorelItemView input = new App.Messaging.MirorelItemView(new App.Messaging.DataRecord());
			input.SetWritable(true);
			input.SetAttributeValue("showsslstatus", "TRUE");
			App.Messaging.MirorelItemView output = new App.Messaging.MirorelItemView(new App.Messaging.DataRecord());
			App.Messaging.ResultBase result = new App.Messaging.ResultBase();
			result.ResultWriter = new App.Messaging.CallFacade(null, input, output, new App.Messaging.MirorelItemView(new App.Messaging.DataRecord()), null);
			result.OnSslStatus("Handshake done.");
			result.WriteSslInfo();
			Assert.Equal("Handshake done.", output.GetValue("ssl:status"));
		}

		// 015's HTTP/2 client: a SETTINGS frame read back gives its payload bytes through its own type.
		[Fact]
		public void ASettingsFrameGivesItsPayloadBytes()
		{
			App.Messaging.SettingsFrame sent = new App.Messaging.SettingsFrame();
			sent.SetMaxConcurrentStreams(100);
			App.Messaging.SettingsFrame read = new App.Messaging.SettingsFrame();
			read.Deserialize(sent.Serialize());
			object payload = read.GetPayload();
			Assert.Equal(new byte[] { 0, 3, 0, 0, 0, 100 }, payload);
		}

		private sealed class PlainTls : ISrvTlsHandler
		{
			private ITlsDecryptReceiver receiver;

			public void StartSSL()
			{
			}

			public void SetPlainData(byte[] data, int offset, int length)
			{
			}

			public void SetEncryptData(byte[] data, int offset, int length)
			{
				this.receiver.Write(data, offset, length);
			}

			public void SetDecryptReceiver(ITlsDecryptReceiver receiver)
			{
				this.receiver = receiver;
			}
		}
	}
}
