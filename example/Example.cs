/*
 * Shows the engine's whole cycle from the command line: set a key for the gateway url, start,
 * send, ask the gateway for a new key, send again under it, list the urls that hold keys, and
 * stop. Main runs these steps in order and blocks on done between them. Each callback prints what
 * happened, and every callback that ends a step sets done, whether the step succeeded or failed.
 */
using System;
using System.Collections;
using System.Threading;

using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.rma.quavoria.api;

namespace com.valmeza.rms.example
{
	/// <summary>
	/// The library's example: sends a message to a gateway, has the gateway update the key and sends
	/// again under the new key. Its listener prints each callback.
	/// </summary>
	public class Example : QUAVORIAEngineListener
	{
		// Set by the callbacks that end a request or the engine.
		private AutoResetEvent done = new AutoResetEvent(false);

		public static void Main(string[] args)
		{
			// Exactly a url and a base64 key are required, and anything else prints the usage and
			// exits with code 2.
			if(args.Length != 2)
			{
				Console.Error.WriteLine("usage: example <gateway url> <base64 key>");
				Environment.Exit(2);
			}

			string url = args[0];
			Example example = new Example();
			QUAVORIAEngine engine = new QUAVORIAEngine(example);

			engine.SetHostSecurity(url, args[1]);
			engine.StartEngine();

			engine.SendMessage(CreateMessage(url));
			// AutoResetEvent resets itself when WaitOne returns, so each wait needs a fresh Set
			// from OnReceived, OnSendError or OnReceiveError.
			example.done.WaitOne();

			engine.UpdateHostSecurity(url);
			// This wait is set by OnHostSecurityUpdated or OnHostSecurityUpdateError, and the
			// second send then goes out under whichever key the engine now holds.
			example.done.WaitOne();

			engine.SendMessage(CreateMessage(url));
			example.done.WaitOne();

			IDictionaryEnumerator addresses = engine.GetHostSecurityAddresses();
			while(addresses.MoveNext())
				Console.WriteLine("host security: " + addresses.Key);

			engine.StopEngine();
			// Waiting for OnEngineStop keeps Main from returning before the engine has stopped.
			example.done.WaitOne();
		}

		private static QUAVORIAMessage CreateMessage(string url)
		{
			QUAVORIAContent text = new QUAVORIAContent("greeting", QUAVORIAContent.TYPE_TEXT, "Hello, gateway");
			text.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
			text.SetEncoding(QUAVORIAContent.ENCODING_BASE64);

			QUAVORIAMessage message = new QUAVORIAMessage(text);
			message.AddContent(new QUAVORIAContent("data", QUAVORIAContent.TYPE_BINARY, new byte[] { 0x00, 0x7F, 0x80, 0xFF }));
			message.SetToAddress(new QUAVORIAAddress(url));
			return message;
		}

		public void OnEngineStart(QUAVORIAEngine quavoriaEngine)
		{
			// OnEngineStart does not set done, because Main never waits for the start.
			Console.WriteLine("OnEngineStart");
		}

		public void OnEngineStop(QUAVORIAEngine quavoriaEngine)
		{
			Console.WriteLine("OnEngineStop");
			done.Set();
		}

		public void OnEngineError(QUAVORIAEngine quavoriaEngine, QUAVORIAException ex)
		{
			Console.WriteLine("OnEngineError: " + ex.Message);
		}

		public void OnSending(QUAVORIAMessage request, int size, int completed)
		{
			Console.WriteLine("OnSending: " + completed + " of " + size + " bytes");
		}

		public void OnSent(QUAVORIAMessage request)
		{
			Console.WriteLine("OnSent");
		}

		public void OnSendError(QUAVORIAMessage request, QUAVORIAException ex)
		{
			Console.WriteLine("OnSendError: " + ex.Message);
			done.Set();
		}

		public void OnReceiving(QUAVORIAMessage toRequest, int size, int completed)
		{
			Console.WriteLine("OnReceiving: " + completed + " of " + size + " bytes");
		}

		public void OnReceived(QUAVORIAMessage toRequest, QUAVORIAMessage respons)
		{
			Console.WriteLine("OnReceived from " + respons.GetFromAddress());
			IDictionaryEnumerator contents = respons.GetContents();
			while(contents.MoveNext())
			{
				QUAVORIAContent content = (QUAVORIAContent)contents.Value;
				// Text contents print as strings and others as hyphenated hex, so the binary
				// content shows as 00-7F-80-FF.
				string data = content.GetType() == QUAVORIAContent.TYPE_TEXT ? content.GetDataString() : BitConverter.ToString(content.GetDataBytes());
				Console.WriteLine("  content " + content.GetID() + " (" + content.GetType() + "): " + data);
			}
			done.Set();
		}

		public void OnReceiveError(QUAVORIAMessage toRequest, QUAVORIAException ex)
		{
			Console.WriteLine("OnReceiveError: " + ex.Message);
			done.Set();
		}

		public void OnHostSecurityUpdated(string url, string base64EncodedKey)
		{
			Console.WriteLine("OnHostSecurityUpdated: " + url + " now uses key " + base64EncodedKey);
			done.Set();
		}

		public void OnHostSecurityUpdateError(string url, QUAVORIAException ex)
		{
			Console.WriteLine("OnHostSecurityUpdateError: " + url + ": " + ex.Message);
			done.Set();
		}
	}
}
