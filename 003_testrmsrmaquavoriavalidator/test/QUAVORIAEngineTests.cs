/*
 * Drives QUAVORIAEngine end to end over HTTP against a Gateway on a loopback port, and checks
 * which listener callbacks arrive and in what order. xunit builds a new instance for each test, so
 * every test gets its own port, its own gateway holding KEY and its own engine reporting to a
 * Recorder. A test sets host security, starts the engine and then blocks in Recorder.WaitFor until
 * the callback it expects has been recorded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.rma.quavoria.api;
using com.valmeza.rms.stubs.gateway;

namespace test.rms.rma.quavoria.validator
{
	/// <summary>
	/// Each engine test has its own engine and its own gateway stand-in on a free port.
	/// </summary>
	public class QUAVORIAEngineTests : IDisposable
	{
		/// <summary>
		/// The gateway is built with this key, and tests pass the same string to SetHostSecurity so
		/// that the key hash in each request matches the gateway's.
		/// </summary>
		private const string KEY = "DpSiNpVmrkcEBNmrJ6kGc1R/Q1Wq87dfVrJQ0Jf20fM=";

		private Gateway gateway;
		private string url;
		private Recorder recorder = new Recorder();
		private QUAVORIAEngine engine;

		public QUAVORIAEngineTests()
		{
			int port = FreePort();
			url = "http://127.0.0.1:" + port;
			gateway = new Gateway(port, KEY);
			gateway.Start();
			engine = new QUAVORIAEngine(recorder);
		}

		public void Dispose()
		{
			// WaitFor looks for a name anywhere in the list, so events recorded earlier in the
			// test also satisfy these waits.
			if(engine.GetState() == QUAVORIAEngine.STARTED)
			{
				recorder.WaitFor("OnEngineStart");
				engine.StopEngine();
				recorder.WaitFor("OnEngineStop");
			}
			gateway.Stop();
		}

		[Fact]
		public void SendAndReply()
		{
			engine.SetHostSecurity(url, KEY);
			engine.StartEngine();
			QUAVORIAMessage message = CreateMessage(url);
			engine.SendMessage(message);
			recorder.WaitFor("OnReceived");

			// The gateway echoes every content it decoded and re-encrypts it under its own key, so
			// the reply holds the same two contents with the same declared type and decrypted
			// data.
			Assert.Equal(2, recorder.reply.GetContentCount());
			foreach(string id in new string[] { "text", "binary" })
			{
				Assert.Equal(message.GetContent(id).GetType(), recorder.reply.GetContent(id).GetType());
				Assert.Equal(message.GetContent(id).GetDataBytes(), recorder.reply.GetContent(id).GetDataBytes());
			}
			Assert.Equal(new QUAVORIAAddress(url), recorder.reply.GetFromAddress());
			// Distinct folds repeated OnSending and OnReceiving progress calls into one entry
			// each, and keeps the order in which each callback first arrived.
			Assert.Equal(new string[] { "OnEngineStart", "OnSending", "OnSent", "OnReceiving", "OnReceived" }, recorder.Events().Distinct());
		}

		[Fact]
		public void NothingListeningIsSendError()
		{
			string closed = "http://127.0.0.1:" + FreePort();
			engine.SetHostSecurity(closed, KEY);
			engine.StartEngine();
			engine.SendMessage(CreateMessage(closed));

			// FreePort has released this port, so the connection itself fails and the engine
			// reports a send error.
			recorder.WaitFor("OnSendError");
		}

		[Fact]
		public void GatewayRefusalIsReceiveError()
		{
			// A key that the gateway does not hold, so its hash does not match.
			engine.SetHostSecurity(url, "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
			engine.StartEngine();
			engine.SendMessage(CreateMessage(url));

			// The gateway refuses a mismatched hash with status 400 and an empty body, and the
			// test expects the engine to report this as a receive error.
			recorder.WaitFor("OnReceiveError");
		}

		[Fact]
		public void GatewayUpdatesTheKey()
		{
			engine.SetHostSecurity(url, KEY);
			engine.StartEngine();
			// The gateway answers with a new random 32-byte key encrypted under the old key and
			// then holds only the new one, so the later send succeeds only if the engine stored
			// it.
			engine.UpdateHostSecurity(url);
			recorder.WaitFor("OnHostSecurityUpdated");

			Assert.NotEqual(KEY, recorder.updatedKey);
			Assert.Equal(recorder.updatedKey, engine.GetHostSecurity(url));
			Assert.Equal(new string[] { url }, Addresses());

			engine.SendMessage(CreateMessage(url));
			recorder.WaitFor("OnReceived");
		}

		[Fact]
		public void KeyUpdateWithoutKeyIsUpdateError()
		{
			engine.StartEngine();
			// No key was set for this url, so the engine has nothing to ask the gateway to
			// replace.
			engine.UpdateHostSecurity(url);

			recorder.WaitFor("OnHostSecurityUpdateError");
		}

		[Fact]
		public void NullKeyRemovesTheHostSecurity()
		{
			// Set and read back under the same url without a scheme, which is stored as http://.
			string hostAndPort = url.Substring("http://".Length);
			engine.SetHostSecurity(hostAndPort, KEY);
			Assert.Equal(KEY, engine.GetHostSecurity(hostAndPort));

			engine.SetHostSecurity(hostAndPort, null);

			Assert.Null(engine.GetHostSecurity(hostAndPort));
			// A null key removes the entry rather than storing null, so the enumeration is empty.
			Assert.Empty(Addresses());
		}

		[Fact]
		public void StartAndStop()
		{
			Assert.Throws<InvalidOperationException>(() => engine.SendMessage(CreateMessage(url)));

			engine.StartEngine();
			recorder.WaitFor("OnEngineStart");
			engine.StopEngine();
			recorder.WaitFor("OnEngineStop");

			Assert.Equal(QUAVORIAEngine.STOPPED, engine.GetState());
		}

		[Fact]
		public void StopAtOnceAfterStart()
		{
			engine.StartEngine();
			engine.StopEngine();
			recorder.WaitFor("OnEngineStop");

			Assert.Equal(QUAVORIAEngine.STOPPED, engine.GetState());
		}

		[Fact]
		public void EachEngineRunsItsOwnQueue()
		{
			Recorder otherRecorder = new Recorder();
			// This engine is never started, so its recorder staying empty shows that the started
			// engine's callbacks reach only its own listener.
			new QUAVORIAEngine(otherRecorder);
			engine.SetHostSecurity(url, KEY);
			engine.StartEngine();
			engine.SendMessage(CreateMessage(url));

			recorder.WaitFor("OnReceived");
			Assert.Empty(otherRecorder.Events());
		}

		[Fact]
		public void RestartWaitsForTheStoppedRequest()
		{
			// This listener accepts connections but never answers, so the request stays open.
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			string open = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
			engine.SetHostSecurity(open, KEY);
			engine.StartEngine();
			engine.SendMessage(CreateMessage(open));
			recorder.WaitFor("OnSending");

			engine.StopEngine();
			engine.StartEngine();
			silent.Stop();

			// The test asserts right after the restart, with no WaitFor, so it expects StartEngine
			// to return only after the open request ended with OnSendError and OnEngineStop.
			// Distinct folds the second OnEngineStart into the first.
			Assert.Equal(new string[] { "OnEngineStart", "OnSending", "OnSendError", "OnEngineStop" }, recorder.Events().Distinct());
		}

		private static QUAVORIAMessage CreateMessage(string to)
		{
			QUAVORIAContent text = new QUAVORIAContent("text", QUAVORIAContent.TYPE_TEXT, "Hello, gateway");
			text.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
			text.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
			QUAVORIAMessage message = new QUAVORIAMessage(text);
			message.AddContent(new QUAVORIAContent("binary", QUAVORIAContent.TYPE_BINARY, new byte[] { 0x00, 0x7F, 0x80, 0xFF }));
			message.SetToAddress(new QUAVORIAAddress(to));
			return message;
		}

		private List<object> Addresses()
		{
			List<object> addresses = new List<object>();
			IDictionaryEnumerator enumerator = engine.GetHostSecurityAddresses();
			while(enumerator.MoveNext())
				addresses.Add(enumerator.Key);
			return addresses;
		}

		private static int FreePort()
		{
			// Binding to port 0 lets the system pick a free port, and stopping the probe releases
			// that port for the caller.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Records the names of the callbacks in order, and waits for one with a timeout.
		/// </summary>
		private class Recorder : QUAVORIAEngineListener
		{
			private List<string> events = new List<string>();
			public QUAVORIAMessage reply;
			public string updatedKey;

			public List<string> Events()
			{
				lock(events)
					return new List<string>(events);
			}

			public void WaitFor(string name)
			{
				// Each pulse from Record restarts the 10-second Monitor.Wait, so the limit is 10
				// seconds without a new event, not 10 seconds in total. A timeout fails the test
				// and lists the events seen so far.
				lock(events)
					while(!events.Contains(name))
						Assert.True(Monitor.Wait(events, 10000), "no " + name + " after: " + string.Join(", ", events));
			}

			private void Record(string name)
			{
				lock(events)
				{
					events.Add(name);
					Monitor.PulseAll(events);
				}
			}

			public void OnEngineStart(QUAVORIAEngine quavoriaEngine) { Record("OnEngineStart"); }
			public void OnEngineStop(QUAVORIAEngine quavoriaEngine) { Record("OnEngineStop"); }
			public void OnEngineError(QUAVORIAEngine quavoriaEngine, QUAVORIAException ex) { Record("OnEngineError"); }
			public void OnSending(QUAVORIAMessage request, int size, int completed) { Record("OnSending"); }
			public void OnSent(QUAVORIAMessage request) { Record("OnSent"); }
			public void OnSendError(QUAVORIAMessage request, QUAVORIAException ex) { Record("OnSendError"); }
			public void OnReceiving(QUAVORIAMessage toRequest, int size, int completed) { Record("OnReceiving"); }
			/// <summary>
			/// reply is stored before Record, so a WaitFor that returns on OnReceived finds it
			/// already set.
			/// </summary>
			public void OnReceived(QUAVORIAMessage toRequest, QUAVORIAMessage respons) { reply = respons; Record("OnReceived"); }
			public void OnReceiveError(QUAVORIAMessage toRequest, QUAVORIAException ex) { Record("OnReceiveError"); }
			public void OnHostSecurityUpdated(string url, string base64EncodedKey) { updatedKey = base64EncodedKey; Record("OnHostSecurityUpdated"); }
			public void OnHostSecurityUpdateError(string url, QUAVORIAException ex) { Record("OnHostSecurityUpdateError"); }
		}
	}
}
