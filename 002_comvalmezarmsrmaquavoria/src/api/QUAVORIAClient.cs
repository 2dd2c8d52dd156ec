/*
 * Carries one request and response over a TCP socket by writing an HTTP/1.1 POST by hand and
 * parsing the reply by searching the received bytes for header text. Send resolves the target,
 * connects, and writes the headers and body in chunks. Receive must follow on the same instance:
 * it reads until the blank line that ends the headers, then until Content-Length body bytes have
 * arrived. Results stay in fields for the getters, and the listener gets progress only for the
 * normal message content type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;

using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.lib;

namespace com.valmeza.rms.rma.quavoria.api
{
	public class QUAVORIAClient
	{
		public static string CONTENT_QUAVORIA = "application/x-quavoria";
		public static string CONTENT_QUAVORIA_AES_KEY_UPDATE = "application/x-quavoria-aes-key-update";
		public const uint CONTENT_TYPE_QUAVORIA = 0;
		public const uint CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE = 1;

		/// <summary>
		/// Passed by the engine as the Receive time-out; Receive counts only time spent waiting
		/// with no data, and any arrival resets the count to zero.
		/// </summary>
		public const uint REQUEST_TIME_OUT = 20000; // millis

		private Socket socket;
		private string url;
		private string resolvedUrl;

		private string requestContentType;

		/// <summary>
		/// Filled by Receive from the response headers as text; they stay null until a response has
		/// been read, and Close sets them back to null.
		/// </summary>
		private string responsCode;
		private string responsMessage;
		private string responsContentType;
		private string responsContentLength;

		private byte[] responsContentBytes;

		private QUAVORIAEngineListener listener;

		public QUAVORIAClient(QUAVORIAEngineListener listener)
		{
			this.listener = listener;
		}

		public bool Connected()
		{
			return (socket != null && socket.Connected);
		}

		public void Send(QUAVORIAMessage quavoriaMessage, byte[] quavoriaBytes, uint quavoriaContentType)
		{
			IPAddress ipAddress = null;
			try
			{
				// A host given as a literal IP address parses directly; a name makes Parse throw
				// FormatException, and the name is then looked up and the first address returned
				// is used.
				ipAddress = IPAddress.Parse(quavoriaMessage.GetToAddress().GetHost());
			}
			catch (FormatException exception)
			{
				IPHostEntry ipHostEntry = Dns.Resolve(quavoriaMessage.GetToAddress().GetHost());
				ipAddress = ipHostEntry.AddressList[0];
			}

			url = quavoriaMessage.GetToAddress().ToString();
			resolvedUrl = "http://" + ipAddress.ToString() + ":" + quavoriaMessage.GetToAddress().GetPort(); // http://192.168.1.101:1987

			IPEndPoint remoteEP = new IPEndPoint(ipAddress, Int32.Parse(quavoriaMessage.GetToAddress().GetPort()));
						
			// Create a TCP/IP socket.
			// AddressFamily.InterNetwork = IP version 4
			// AddressFamily.InterNetworkV6 = IP version 6
			// SocketType.Stream = Reliable, two-way connection
			// ProtocolType.Tcp = Transmission Control Protocol
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			requestContentType = "";
			switch (quavoriaContentType)
			{
				case CONTENT_TYPE_QUAVORIA:
					requestContentType = CONTENT_QUAVORIA;
					break;
				case CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
					requestContentType = CONTENT_QUAVORIA_AES_KEY_UPDATE;
					break;
			}

			MemoryStream bos = new MemoryStream();

			// Construct the HTTP stuff
			String s = "POST / HTTP/1.1\r\n";
			s +=  "Host: " + quavoriaMessage.GetToAddress().GetHost() + ":" + quavoriaMessage.GetToAddress().GetPort() + "\r\n";
			s += "User-Agent: RBMAPI/.Net CF/1.0\r\n";
			s += "If-Modified-Since: " + Time.ToGMTString() + "\r\n";
			s += "Content-Type: " + requestContentType + "\r\n";
			s +=  "Content-Length: " + quavoriaBytes.Length + "\r\n";
			s += "\r\n";

			byte[] bytes = com.valmeza.rms.lib.Convert.ToByteArray(s);
			bos.Write(bytes, 0, bytes.Length);
			bos.Write(quavoriaBytes, 0, quavoriaBytes.Length);
			bytes = bos.ToArray();

			// Connect to Remote EndPoint  - BLOCKS
			socket.Connect(remoteEP);

			// Progress events, the zero one and the per-chunk ones below, are raised only for normal
			// messages.
			if (quavoriaContentType == CONTENT_TYPE_QUAVORIA)
				listener.OnSending(quavoriaMessage, bytes.Length, 0);

			// Send from new socket
			int sent = 0;
			int len = 0;
			while (sent != bytes.Length)
			{
				// At most 2048 bytes are offered per call, and sent advances by what Send reports,
				// so a partial write resumes at the right offset; for example, 5000 bytes go out
				// as 2048, 2048 and 904.
				len = bytes.Length - sent;
				if (len > 2048)
					len = 2048;

				sent += socket.Send(bytes, sent, len, SocketFlags.None);
				if (quavoriaContentType == CONTENT_TYPE_QUAVORIA)
					listener.OnSending(quavoriaMessage, bytes.Length, sent);
			}
			// Send completed
		}

		public void Receive(QUAVORIAMessage quavoriaMessage, uint timeOutMillis)
		{
			MemoryStream bos = new MemoryStream(2048);
			byte[] buf = new byte[2048];

			// Repeat read until header-end
			int indexOf = -1;
			long sleepTimeMillis = 0;
			while (indexOf == -1)
			{
				long t0 = DateTime.Now.Ticks;

				if (socket.Available > 0)
				{
					sleepTimeMillis = 0;

					int len = socket.Receive(buf);
	
					bos.Write(buf, 0, len);
 
					// GetBuffer returns the stream's whole backing array, which can be longer than
					// the bytes written, so every search is bounded by dataLen.
					byte[] data = bos.GetBuffer();
					int dataLen = (int) bos.Length;
					// All headers are read again from the start of the buffer after each read, so
					// values taken from an earlier, partial read are replaced once more data is
					// in.
					responsCode = PatternSearch.Between(data, 0, dataLen, "HTTP/1.1 ", " ");
					responsMessage = PatternSearch.Between(data, 0, dataLen, responsCode + " ", "\r\n");
					responsContentType = PatternSearch.Between(data, 0, dataLen, "Content-Type: ", "\r\n");
					responsContentLength = PatternSearch.Between(data, 0, dataLen, "Content-Length: ", "\r\n");
					indexOf = PatternSearch.IndexOf(data, 0, dataLen, "\r\n\r\n");
					// Once the blank line is found, the stream restarts holding only the bytes
					// after it, so bos.Length from then on counts body bytes only.
					if (indexOf > 0)
					{
						bos = new MemoryStream(2048);
						indexOf += 4;
						if (indexOf < dataLen)
							bos.Write(data, indexOf, dataLen - indexOf);
					}
				}
				else
				{
					Thread.Sleep(1);
					sleepTimeMillis += (DateTime.Now.Ticks - t0) / TimeSpan.TicksPerMillisecond;

					if (sleepTimeMillis > timeOutMillis)
						throw new Exception("Receive timeout from " + quavoriaMessage.GetToAddress().ToString());
				}
			}

			int contentLen = Int32.Parse(responsContentLength);
			if (contentLen < 0)
				throw new Exception("Invalid content length: " + responsContentLength + " from " + quavoriaMessage.GetToAddress().ToString());

			if (CONTENT_QUAVORIA.Equals(responsContentType))
				listener.OnReceiving(quavoriaMessage, contentLen, 0);

			// Reads until at least contentLen body bytes are held; any bytes read past that are
			// kept in the result as well.
			while (bos.Length < contentLen)
			{
				long t0 = DateTime.Now.Ticks;

				// Wait for more then return
				Thread.Sleep(1);
				if (socket.Available > 0)
				{
					sleepTimeMillis = 0;

					int len = socket.Receive(buf);
					bos.Write(buf, 0, len);

					if (CONTENT_QUAVORIA.Equals(responsContentType))
						listener.OnReceiving(quavoriaMessage, contentLen, (int) bos.Length);
				}
				else
				{
					sleepTimeMillis += (DateTime.Now.Ticks - t0) / TimeSpan.TicksPerMillisecond;

					if (sleepTimeMillis > timeOutMillis)
						throw new Exception("Receive timeout from " + quavoriaMessage.GetToAddress().ToString());
				}
			}

			// Reports the final count once more, so a listener sees completion even when the whole
			// body came with the headers and the loop did not run.
			if (CONTENT_QUAVORIA.Equals(responsContentType))
				listener.OnReceiving(quavoriaMessage, contentLen, (int) bos.Length);

			responsContentBytes = bos.ToArray();
		}

		public string GetURL()
		{
			return url;
		}

		public string GetResolvedURL()
		{
			return resolvedUrl;
		}

		public string GetRequestContentType()
		{
			return requestContentType;
		}

		public string GetResponsCode()
		{
			return responsCode;
		}

		public string GetResponsMessage()
		{
			return responsMessage;
		}

		public string GetResponsContentType()
		{
			return responsContentType;
		}

		public string GetResponsContentLength()
		{
			return responsContentLength;
		}

		public byte[] GetResponsContentBytes()
		{
			return responsContentBytes;
		}

		public void Close()
		{
			if (socket != null)
			{
				try
				{
					// Tell the other side that you will not send no more and dont want to receive no more
					socket.Shutdown(SocketShutdown.Both);
					// Shutdown and Close come before the fields are cleared; if either throws, the
					// catch only closes the socket and the fields keep their values.
					socket.Close();

					url = null;
					resolvedUrl = null;
	
					requestContentType = null;
	
					responsCode = null;
					responsMessage = null;
					responsContentType = null;
					responsContentLength = null;
				}
				catch (Exception exception)
				{
					// The socket is released all the same
					socket.Close();
				}
			}
		}
	}
}
