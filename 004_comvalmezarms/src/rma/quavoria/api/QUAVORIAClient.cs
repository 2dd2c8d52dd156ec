/*
 * Performs one HTTP POST of an encoded QUAVORIA message over a raw TCP socket and reads back the
 * reply. Send resolves the target host, writes the request header and body in chunks, and reports
 * progress to the listener. Receive must follow on the same instance: it polls the socket until
 * the header is complete, then until Content-Length body bytes have arrived. The parsed status,
 * content type, length and body stay in fields for the getters, and Close clears the text ones.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;

using com.valmeza.rms.lib;
using com.valmeza.rms.rma.quavoria;

namespace com.valmeza.rms.rma.quavoria.api
{
	public class QUAVORIAClient
	{
		public static String CONTENT_QUAVORIA="application/x-quavoria";
		public static String CONTENT_QUAVORIA_AES_KEY_UPDATE="application/x-quavoria-aes-key-update";

		/// <summary>
		/// Numeric request kinds passed to Send; they choose the Content-Type header and whether
		/// sending progress is reported.
		/// </summary>
		public const uint CONTENT_TYPE_QUAVORIA=0;
		public const uint CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE=1;

		/// <summary>
		/// Idle receive limit in milliseconds, passed to Receive by the engine.
		/// </summary>
		public const uint REQUEST_TIME_OUT=20000;

		private Socket socket;
		private String url;
		private String resolvedUrl;
		private String requestContentType;
		private String responsCode;
		private String responsMessage;
		private String responsContentType;
		private String responsContentLength;
		private byte[] responsContentBytes;

		private QUAVORIAEngineListener listener;

		public QUAVORIAClient(QUAVORIAEngineListener listener)
		{
			this.listener=listener;
		}

		public bool Connected()
		{
			if(socket!=null)return socket.Connected;
			return false;
		}

		public void Send(QUAVORIAMessage quavoriaMessage,byte[] quavoriaBytes,uint quavoriaContentType)
		{
			IPAddress ipAddress=null;

			try
			{
				// try ip address
				ipAddress=IPAddress.Parse(quavoriaMessage.GetToAddress().GetHost());
			}
			catch(System.FormatException)
			{
				// get ip address
				System.Net.IPHostEntry hostEntry=Dns.Resolve(quavoriaMessage.GetToAddress().GetHost());
				// A literal IP address is used as given; otherwise the first address DNS returns
				// is taken.
				ipAddress=hostEntry.AddressList[0];
			}

			url=quavoriaMessage.GetToAddress().ToString();
			// url keeps the host as written and resolvedUrl the address actually dialed; the
			// engine later parses url back into the reply's sender address.
			resolvedUrl="http://"+ipAddress.ToString()+":"+quavoriaMessage.GetToAddress().GetPort();

			IPEndPoint endPoint=new IPEndPoint(ipAddress,int.Parse(quavoriaMessage.GetToAddress().GetPort()));

			socket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);

			requestContentType="";
			// An unrecognized kind leaves the Content-Type header empty rather than failing.
			switch(quavoriaContentType)
			{
				case CONTENT_TYPE_QUAVORIA:
					requestContentType=CONTENT_QUAVORIA;
					break;
				case CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
					requestContentType=CONTENT_QUAVORIA_AES_KEY_UPDATE;
					break;
			}

			MemoryStream memoryStream=new MemoryStream();

			// The whole request, header then body, is built in memory first so Content-Length
			// matches the body exactly and progress counts cover the full request.
			String httpHeader="POST / HTTP/1.1\r\n";
			httpHeader+="Host: "+quavoriaMessage.GetToAddress().GetHost()+":"+quavoriaMessage.GetToAddress().GetPort()+"\r\n";
			httpHeader+="User-Agent: RBMAPI/.Net CF/1.0\r\n";
			httpHeader+="If-Modified-Since: "+Time.ToGMTString()+"\r\n";
			httpHeader+="Content-Type: "+requestContentType+"\r\n";
			httpHeader+="Content-Length: "+quavoriaBytes.Length+"\r\n";
			httpHeader+="\r\n";

			byte[] bytes=com.valmeza.rms.lib.Convert.ToByteArray(httpHeader);
			memoryStream.Write(bytes,0,bytes.Length);
			memoryStream.Write(quavoriaBytes,0,quavoriaBytes.Length);
			bytes=memoryStream.ToArray();

			socket.Connect(endPoint);

			switch(quavoriaContentType)
			{
				case CONTENT_TYPE_QUAVORIA:
					listener.OnSending(quavoriaMessage,bytes.Length,0);
					break;
				default:
					break;
			}


			// Socket.Send may accept fewer bytes than offered, so pos advances by what it returns.
			// For 5000 bytes the loop typically sends 2048, 2048 and 904, reporting progress after
			// each.
			int pos=0,len=0;
			while(pos!=bytes.Length)
			{
				len=bytes.Length-pos;
				if(len>2048)len=2048;
				pos+=socket.Send(bytes,pos,len,0);

				if(quavoriaContentType==CONTENT_TYPE_QUAVORIA)listener.OnSending(quavoriaMessage,bytes.Length,pos);
			}
		}

		public void Receive(QUAVORIAMessage quavoriaMessage,uint timeOutMillis)
		{
			MemoryStream memoryStream=new MemoryStream(2048);
			byte[] bytes=new byte[2048];

			int headerEnd=-1;

			long ts=0;
			long timeOutTs=0;

			// Phase one reads until the blank line that ends the header. The whole buffer is
			// rescanned on each read, so header fields split across reads are picked up once they
			// are complete.
			while(headerEnd==-1)
			{
				ts=System.DateTime.Now.Ticks;

				if(socket.Available>0)
				{
					timeOutTs=0;

					int len=socket.Receive(bytes);
					memoryStream.Write(bytes,0,len);

					// GetBuffer can be longer than the data written, so memBytesLen bounds every
					// search.
					byte[] memBytes=memoryStream.GetBuffer();
					int memBytesLen=(int)memoryStream.Length;

					responsCode=PatternSearch.Between(memBytes,0,memBytesLen,"HTTP/1.1 "," ");
					responsMessage=PatternSearch.Between(memBytes,0,memBytesLen,responsCode+" ","\r\n");
					responsContentType=PatternSearch.Between(memBytes,0,memBytesLen,"Content-Type: ","\r\n");
					responsContentLength=PatternSearch.Between(memBytes,0,memBytesLen,"Content-Length: ","\r\n");

					headerEnd=PatternSearch.IndexOf(memBytes,0,memBytesLen,"\r\n\r\n");
					if(headerEnd>0)
					{
						// Body bytes that arrived with the header are carried into a fresh stream,
						// which from then on holds only body data.
						memoryStream=new MemoryStream(2048);
						headerEnd+=4;
						if(headerEnd<memBytesLen)
							memoryStream.Write(memBytes,headerEnd,memBytesLen-headerEnd);
					}
				}
				else
				{
					System.Threading.Thread.Sleep(1);

					// Ticks are 100 ns units, so dividing by 10000 gives milliseconds. The count
					// resets whenever data arrives, so the timeout measures continuous silence
					// rather than total time.
					timeOutTs+=(System.DateTime.Now.Ticks-ts)/10000;
					if(timeOutTs>timeOutMillis)throw new Exception("Receive timeout from "+quavoriaMessage.GetToAddress().ToString());
				}
			}

			int contentLength=int.Parse(responsContentLength);
			if(contentLength<0)throw new Exception("Invalid Content-Length from "+quavoriaMessage.GetToAddress().ToString());

			// Bytes beyond the declared length are dropped, and the reads below ask for at most
			// the remaining count, so the body ends exactly at Content-Length. For example, length
			// 5000 with 1000 bytes already buffered leaves 4000 to read in pieces of up to 2048.
			if(memoryStream.Length>contentLength)memoryStream.SetLength(contentLength);

			if(CONTENT_QUAVORIA==responsContentType)listener.OnReceiving(quavoriaMessage,contentLength,0);

			while(memoryStream.Length<contentLength)
			{
				ts=System.DateTime.Now.Ticks;

				System.Threading.Thread.Sleep(1);

				if(socket.Available>0)
				{
					timeOutTs=0;

					int remaining=contentLength-(int)memoryStream.Length;
					if(remaining>bytes.Length)remaining=bytes.Length;

					int len=socket.Receive(bytes,0,remaining,SocketFlags.None);
					memoryStream.Write(bytes,0,len);

					if(CONTENT_QUAVORIA==responsContentType)listener.OnReceiving(quavoriaMessage,contentLength,(int)memoryStream.Length);
				}
				else
				{
					timeOutTs+=(System.DateTime.Now.Ticks-ts)/10000;
					if(timeOutTs>timeOutMillis)throw new Exception("Receive timeout from "+quavoriaMessage.GetToAddress().ToString());
				}
			}
			if(CONTENT_QUAVORIA==responsContentType)listener.OnReceiving(quavoriaMessage,contentLength,(int)memoryStream.Length);

			responsContentBytes=memoryStream.ToArray();
		}

		public String GetURL()
		{
			return url;
		}
		public String GetResolvedURL()
		{
			return resolvedUrl;
		}

		public String GetRequestContentType()
		{
			return requestContentType;
		}

		public String GetResponsCode()
		{
			return responsCode;
		}
		public String GetResponsMessage()
		{
			return responsMessage;
		}
		public String GetResponsContentType()
		{
			return responsContentType;
		}
		public String GetResponsContentLength()
		{
			return responsContentLength;
		}
		public byte[] GetResponsContentBytes()
		{
			return responsContentBytes;
		}

		/// <summary>
		/// Shutdown throws on a socket that never connected. The socket is still closed in that
		/// case, but the fields are cleared only when Shutdown succeeds.
		/// </summary>
		public void Close()
		{
			if(socket!=null)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
					socket.Close();

					url=null;
					resolvedUrl=null;
					requestContentType=null;
					responsCode=null;
					responsMessage=null;
					responsContentType=null;
					responsContentLength=null;
				}
				catch(Exception)
				{
					socket.Close();
				}
			}
		}
	}
}
