using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.rma.quavoria;

namespace com.valmeza.rms.rma.quavoria.api
{
	/// <summary>
	/// Client for POST messages to QUAVORIA service.
	/// </summary>
    public class QUAVORIAClient
    {
		/// <summary>
		/// The message content type is application/x-quavoria
		/// </summary>
        public const uint CONTENT_TYPE_QUAVORIA = 0;
        /// <summary>
        /// The message content type is application/x-quavoria-aes-key-update
        /// </summary>
        public const uint CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE = 1;
		/// <summary>
		/// Response timeout value is 20000 mili seconds
		/// </summary>
        public const uint REQUEST_TIME_OUT = 20000;
		/// <summary>
		/// application/x-quavoria
		/// </summary>
        public static string CONTENT_QUAVORIA = "application/x-quavoria";
		/// <summary>
		/// application/x-quavoria-aes-key-update
		/// </summary>
        public static string CONTENT_QUAVORIA_AES_KEY_UPDATE = "application/x-quavoria-aes-key-update";
        
		private Socket socket;

        private string url;
        private string resolvedUrl;

        private string requestContentType;

        private string responsCode;
        private string responsMessage;
        private string responsContentType;
        private string responsContentLength;
        private byte[] responsContentBytes;

		private QUAVORIAEngineListener listener;
		
		/// <summary>
		/// Public constructor accepting a Listener as argument
		/// </summary>
		/// <param name="listener">
		/// The listener to forward the client events
		/// </param>
        public QUAVORIAClient(QUAVORIAEngineListener listener)
        {
			this.listener=listener;
            
			url=null;

			resolvedUrl=null;
			requestContentType=null;
			responsCode=null;
			responsMessage=null;
			responsContentType=null;
			responsContentLength=null;
        }
		
		/// <summary>
		/// Get the connection state of the client
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
        public bool Connected()
        {
            return (socket != null && socket.Connected);
        }

		/// <summary>
		/// Send an encoded QUAVORIA message bytes to an URL configured in the QUAVORIAMessage.
		/// </summary>
		/// <param name="quavoriaMessage">
		/// The QUAVORIAMessage to send
		/// </param>
		/// <param name="quavoriaBytes">
		/// The encode QUAVORIAMessage byte array
		/// </param>
		/// <param name="quavoriaContentType">
		/// The content type of the QUAVORIAMessage 
		/// </param>
        public void Send(QUAVORIAMessage quavoriaMessage, byte[] quavoriaBytes,uint quavoriaContentType)
        {
            IPAddress address = null;

            try
            {
                // IPAddress.Parse throws FormatException for a host name, so a name falls back to
                // DNS resolution; only the first address of the lookup is used.
                address = IPAddress.Parse(quavoriaMessage.GetToAddress().GetHost());
            }
            catch (FormatException)
            {
            	IPHostEntry entry=Dns.Resolve(quavoriaMessage.GetToAddress().GetHost());
                address=entry.AddressList[0]; 
            }

            url=quavoriaMessage.GetToAddress().ToString();
            resolvedUrl="http://"+address.ToString()+":"+quavoriaMessage.GetToAddress().GetPort();
            
            IPEndPoint endpoint = new IPEndPoint(address,int.Parse(quavoriaMessage.GetToAddress().GetPort()));
            // The socket is always IPv4, so an endpoint resolved to an IPv6 address will fail on
            // Connect.
            socket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);

            // A content type other than 0 or 1 leaves an empty Content-Type header in the request.
            requestContentType="";

            switch(quavoriaContentType)
            {
            	case CONTENT_TYPE_QUAVORIA:requestContentType=QUAVORIAClient.CONTENT_QUAVORIA;break;
            	case CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:requestContentType=QUAVORIAClient.CONTENT_QUAVORIA_AES_KEY_UPDATE;break;
            }
            
            MemoryStream stream=new MemoryStream();
            // The whole request, headers plus body, is built in memory first so it can be sent as
            // one buffer with a single total length for progress reports.
            string s="POST / HTTP/1.1\r\n";
            s+="Host: "+quavoriaMessage.GetToAddress().GetHost()+":"+quavoriaMessage.GetToAddress().GetPort()+"\r\n";
            s+="User-Agent: RBMAPI/.Net CF/1.0\r\n";
            s+="If-Modified-Since: "+com.valmeza.rms.lib.Time.ToGMTString()+"\r\n";
            s+="Content-Type: "+requestContentType+"\r\n";
            // Content-Length is the byte count of the encoded body only; the header bytes are not
            // counted.
            s+="Content-Length: "+quavoriaBytes.Length+"\r\n";
            s+="\r\n";

            byte[] buffer=com.valmeza.rms.lib.Convert.ToByteArray(s);
            stream.Write(buffer,0,buffer.Length);
            stream.Write(quavoriaBytes,0,quavoriaBytes.Length);
            buffer=stream.ToArray();

            // The connection is opened only after the request is fully built, so an encoding or
            // header failure never leaves a connected socket.
            socket.Connect(endpoint);   

            // Progress events are raised only for ordinary messages, never for key update
            // requests. The first report carries zero bytes sent out of the full request length.
            if(quavoriaContentType == CONTENT_TYPE_QUAVORIA) listener.OnSending(quavoriaMessage,buffer.Length,0);
            
            int transferOffset=0;
            int transferChunk=0;
            
            // Socket.Send may accept fewer bytes than asked, so the offset advances by the
            // returned count until the whole buffer is out.
            while(transferOffset != buffer.Length)
            {
                transferChunk=buffer.Length-transferOffset;
                
                // At most 2048 bytes go per call, so a 5000 byte request reports progress at 2048,
                // 4096 and 5000.
                if(transferChunk>2048)
                {
                    transferChunk=2048;
                }
                
                transferOffset+=socket.Send(buffer,transferOffset,transferChunk,SocketFlags.None);

                if(quavoriaContentType == CONTENT_TYPE_QUAVORIA) listener.OnSending(quavoriaMessage,buffer.Length,transferOffset);
            }
        }

		/// <summary>
		/// Receive the headers of a responses to a QUAVORIA URL
		/// </summary>
		/// <param name="quavoriaMessage">
		/// The QUAVORIAMessage that would be sent in the response
		/// </param>
		/// <param name="timeOutMillis">
		/// The timeout value in mili second for the response
		/// </param>
		/// <returns>
		/// Returns a MemoryStream containing more partial data of the HTTP response
		/// body truncated by the header. The calling client should continue reading
		/// the rest of the bytes from the socket to complete the HTTP response body.
		/// </returns>
        public MemoryStream ReceiveHeaders(QUAVORIAMessage quavoriaMessage,uint timeOutMillis)
        {
            // This stream collects bytes until the blank line that ends the headers, then is
            // replaced by one holding only the body bytes already read.
            MemoryStream stream=new MemoryStream(2048);
            byte[] buffer=new byte[2048];
            int index=-1;
            long timeOutCounter=0;
            
            while(index==-1)
            {
                long time=DateTime.Now.Ticks;
                
                // Polling Available avoids a blocking Receive so that the timeout below can be
                // enforced.
                if(socket.Available>0)
                {
                    // The timeout counts idle time only; any received data resets it, so a slow
                    // but steady reply never times out here.
                    timeOutCounter=0;

                    int bytesCount=socket.Receive(buffer);
                    stream.Write(buffer,0,bytesCount);
                
                    // GetBuffer returns the backing array, which may be longer than the data, so
                    // every search is bounded by stream.Length.
                    byte[] streamBytes=stream.GetBuffer();
                    int streamSize=(int)stream.Length;

                    // The status line and headers are parsed again on every chunk because they may
                    // arrive split across several reads. The status code is the text between
                    // "HTTP/1.1 " and the next space, so a reply with another HTTP version yields
                    // no code.
                    responsCode=PatternSearch.Between(streamBytes,0,streamSize,"HTTP/1.1 "," ");
                    responsMessage=PatternSearch.Between(streamBytes,0,streamSize,responsCode+" ","\r\n");
                    responsContentType=PatternSearch.Between(streamBytes,0,streamSize,"Content-Type: ","\r\n");
                    responsContentLength=PatternSearch.Between(streamBytes,0,streamSize,"Content-Length: ","\r\n");
                    
                    index=PatternSearch.IndexOf(streamBytes,0,streamSize,"\r\n\r\n");
                    
                    // A match at position 0 is not treated as the end of the headers, so the loop
                    // goes on reading.
                    if(index>0)
                    {
                        stream=new MemoryStream(2048);
                        // The four bytes of CRLF CRLF are skipped. For example, if the headers end
                        // at index 120 in 150 buffered bytes, the body starts at 124 and 26 bytes
                        // are carried over.
                        index+=4;
                        
                        if(index<streamSize)
                        {
                        	stream.Write(streamBytes,index,streamSize-index);
                        }
                    }
                }
                else
				{
					Thread.Sleep(1);
					// Ticks are 100 ns units, so dividing by 10000 gives elapsed milliseconds.
					timeOutCounter+=(DateTime.Now.Ticks-time)/10000;

					if((uint)timeOutCounter>timeOutMillis)
					{
						throw new Exception("Receive timeout from "+quavoriaMessage.GetToAddress().ToString());
					}
				}
            }
            
            return stream;
        }

		/// <summary>
		/// Fetch the rest of the http reponse bytes and create the full body stream of bytes
		/// of the response.
		/// </summary>
		/// <param name="httpStream">
		/// The result of ReceiveHeaders() method containing the already fetched partial body data
		/// </param>
		/// <param name="quavoriaMessage">
		/// The QUAVORIAMessage that would be sent in the response
		/// </param>
		/// <param name="timeOutMillis">
		/// The timeout value in mili second for the response
		/// </param>
        public void Receive(MemoryStream httpStream,QUAVORIAMessage quavoriaMessage,uint timeOutMillis)
        {
            long timeOutCounter=0;
            // This needs the Content-Length header from ReceiveHeaders. A reply without that
            // header leaves the string null and the parse throws.
            int totalContentLength=int.Parse(responsContentLength);
            byte[] buffer=new byte[2048];

            if(QUAVORIAClient.CONTENT_QUAVORIA == responsContentType) listener.OnReceiving(quavoriaMessage,totalContentLength,0);

            // Reading stops only at an exact length match. More body bytes than announced would
            // keep the loop waiting until the timeout.
            while(httpStream.Length != totalContentLength)
            {
                long time=DateTime.Now.Ticks;

                // The sleep runs before the poll and inside the measured interval, so every idle
                // pass adds at least about a millisecond to the timeout counter.
                Thread.Sleep(1);
                
                if(socket.Available>0)
                {
                    timeOutCounter=0;

                    int bytesCount=socket.Receive(buffer);
                    httpStream.Write(buffer,0,bytesCount);
                    
                    if(QUAVORIAClient.CONTENT_QUAVORIA == responsContentType) listener.OnReceiving(quavoriaMessage,totalContentLength,(int)httpStream.Length);
                }
                else
				{
					timeOutCounter+=(DateTime.Now.Ticks-time)/10000;

					if((uint)timeOutCounter>timeOutMillis)
					{
						throw new Exception("Receive timeout from "+quavoriaMessage.GetToAddress().ToString());
					}
				}
            }

            // A final progress report is sent after the loop, so a body that arrived entirely with
            // the headers still reports as complete.
            if(QUAVORIAClient.CONTENT_QUAVORIA == responsContentType) listener.OnReceiving(quavoriaMessage,totalContentLength,(int)httpStream.Length);

            // ToArray copies only the written bytes, which is the complete body.
            responsContentBytes=httpStream.ToArray();
        }

		/// <summary>
		/// Returns the URL of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetURL()
        {
            return url;
        }

		/// <summary>
		/// Returns the resolved IP address of the URL in the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetResolvedURL()
        {
            return resolvedUrl;
        }
        
		/// <summary>
		/// Returns the request content type of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetRequestContentType()
        {
            return requestContentType;
        }
        
		/// <summary>
		/// Returns the response code of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetResponsCode()
        {
            return responsCode;
        }
        
		/// <summary>
		/// Returns the response message returned by the HTTP server of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetResponsMessage()
        {
            return responsMessage;
        }
        
		/// <summary>
		/// Returns the response content type of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetResponsContentType()
        {
            return responsContentType;
        }
        
		/// <summary>
		/// Returns the response content length of the response of the last sent request
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
        public string GetResponsContentLength()
        {
            return responsContentLength;
        }
        
		/// <summary>
		/// Returns the response content (body portion of the HTTP response) in byte array format 
		/// </summary>
		/// <returns>
		/// A <see cref="byte"/>
		/// </returns>
        public byte[] GetResponsContentBytes()
        {
            return responsContentBytes;
        }
        
		/// <summary>
		/// Reset the client listanter
		/// </summary>
        public void ResetListener()
        {
            listener=null;
        }
        
		/// <summary>
		/// Close the socket of the client
		/// </summary>
        public void Close()
        {
			if(socket != null)
			{
                try
                {
					// Shutdown throws on a socket that never connected; the catch below then still
					// closes it but skips clearing the fields, so the last response values stay readable.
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
                catch (Exception)
                {
					socket.Close();
                }
            }
        }
    }
}
