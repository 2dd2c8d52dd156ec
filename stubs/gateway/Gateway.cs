// Stand-in for the QUAVORIA gateway server, which cannot be had here. It listens on 127.0.0.1 only,
// decodes each request with the library's own decoder and key, echoes the received contents back and
// answers AES key update requests with a new random key.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.rma.quavoria.api;

namespace com.valmeza.rms.stubs.gateway
{
	public class Gateway
	{
		private HttpListener httpListener;
		private QUAVORIAAesSecurity quavoriaAesSecurity;

		/// <summary>
		/// A gateway on 127.0.0.1:port. With a null key it holds no key and encrypts nothing.
		/// </summary>
		public Gateway(int port, string base64EncodedKey)
		{
			if(base64EncodedKey != null)
				quavoriaAesSecurity = new QUAVORIAAesSecurity(base64EncodedKey);

			httpListener = new HttpListener();
			httpListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public static void Main(string[] args)
		{
			if(args.Length < 1 || args.Length > 2)
			{
				Console.Error.WriteLine("usage: gateway <port> [<base64 key>]");
				Environment.Exit(2);
			}

			Gateway gateway = new Gateway(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
			gateway.Start();
			Console.WriteLine("gateway listening on http://127.0.0.1:" + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts listening and answers the requests on a background thread.
		/// </summary>
		public void Start()
		{
			httpListener.Start();

			Thread thread = new Thread(new ThreadStart(Serve));
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			httpListener.Close();
		}

		private void Serve()
		{
			while(true)
			{
				HttpListenerContext context;
				try
				{
					context = httpListener.GetContext();
				}
				catch(Exception)
				{
					return;
				}
				Answer(context.Request, context.Response);
			}
		}

		private void Answer(HttpListenerRequest request, HttpListenerResponse response)
		{
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);

			byte[] reply = null;
			string refusal = "";
			try
			{
				if(request.HttpMethod == "POST" && request.ContentType == QUAVORIAClient.CONTENT_QUAVORIA)
					reply = Echo(Decode(body.ToArray()));
				else if(request.HttpMethod == "POST" && request.ContentType == QUAVORIAClient.CONTENT_QUAVORIA_AES_KEY_UPDATE)
					reply = UpdateKey(Decode(body.ToArray()));
			}
			catch(QUAVORIAException ex)
			{
				refusal = ", refused: " + ex.Message.Replace(Environment.NewLine, " ");
			}

			if(reply == null)
			{
				response.StatusCode = 400;
				reply = new byte[0];
			}
			else
			{
				response.ContentType = request.ContentType;
			}

			Console.WriteLine(request.HttpMethod + " " + request.ContentType + " " + body.Length + " bytes -> " + response.StatusCode + " " + reply.Length + " bytes" + refusal);
			response.ContentLength64 = reply.Length;
			response.OutputStream.Write(reply, 0, reply.Length);
			response.Close();
		}

		private QUAVORIAMessage Decode(byte[] bytes)
		{
			QUAVORIADecoder decoder = new QUAVORIADecoder();
			decoder.SetBytes(bytes);
			decoder.DecodeHeaders();

			string aesKeySha1 = decoder.GetQuavoriaAesKeySha1();
			if(aesKeySha1 != null && (quavoriaAesSecurity == null || aesKeySha1 != quavoriaAesSecurity.GetHash()))
				throw new QUAVORIAException("aesKeySha1 is not the hash of the gateway's key");

			return decoder.Decode(quavoriaAesSecurity);
		}

		/// <summary>
		/// A reply that holds each received content again, encrypted with AES-256 when the gateway holds a key.
		/// </summary>
		private byte[] Echo(QUAVORIAMessage request)
		{
			QUAVORIAMessage reply = new QUAVORIAMessage();
			IDictionaryEnumerator contents = request.GetContents();
			while(contents.MoveNext())
			{
				QUAVORIAContent content = (QUAVORIAContent)contents.Value;
				QUAVORIAContent copy = new QUAVORIAContent(content.GetID(), content.GetType(), content.GetDataBytes());
				if(quavoriaAesSecurity != null)
					copy.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
				reply.AddContent(copy);
			}
			return Encode(reply);
		}

		/// <summary>
		/// A reply whose default content holds a new random 32-byte key under the current key, which the new key then replaces.
		/// </summary>
		private byte[] UpdateKey(QUAVORIAMessage request)
		{
			byte[] key = new byte[32];
			using(RandomNumberGenerator random = RandomNumberGenerator.Create())
				random.GetBytes(key);

			QUAVORIAContent content = new QUAVORIAContent(QUAVORIAContent.ID_DEFAULT, QUAVORIAContent.TYPE_BINARY, key);
			content.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
			byte[] reply = Encode(new QUAVORIAMessage(content));

			quavoriaAesSecurity = new QUAVORIAAesSecurity(new AesKey(key));
			return reply;
		}

		private byte[] Encode(QUAVORIAMessage message)
		{
			QUAVORIAEncoder encoder = new QUAVORIAEncoder();
			encoder.SetMessage(message);
			return encoder.Encode(quavoriaAesSecurity);
		}
	}
}
