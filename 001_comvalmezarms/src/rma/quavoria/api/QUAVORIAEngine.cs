using System;
using System.IO;
using System.Threading;
using System.Collections;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.rma.quavoria;

namespace com.valmeza.rms.rma.quavoria.api
{
	/// <summary>
	///  QUAVORIA API Engine class.
	/// </summary>
    public class QUAVORIAEngine
    {
		/// <summary>
		/// State value indicating the engine is stopped. 
		/// </summary>
        public static int STOPPED=0;
		/// <summary>
		/// State value indicating the engine is running. 
		/// </summary>
		public static int STARTED=1;

        /// <summary>
        /// This is the last constructed engine. Only the static Run entry point uses it; StartEngine
        /// runs the loop of its own engine.
        /// </summary>
        private static QUAVORIAEngine instance;
		
        private Thread thread; 
        private int state;
		
        /// <summary>
        /// This is a FIFO queue of two-element tasks: the message and its content type as a boxed
        /// uint. It is shared between callers and the engine thread and is always locked.
        /// </summary>
        private ArrayList taskList;
        private QUAVORIAClient quavoriaClient;

        private Hashtable securityContainer;
        private QUAVORIAEngineListener listener;

        private QUAVORIAEncoder encoder;
        private QUAVORIADecoder decoder;

		/// <summary>
		/// Public constructor accepting a Listener as argument
		/// </summary>
		/// <param name="listener">
		/// The listener to forward the client events
		/// </param>
        public QUAVORIAEngine(QUAVORIAEngineListener listener)
        {
            this.listener = listener;
			
            thread = null;
            taskList = new ArrayList();
            
            instance=this;
            state = STOPPED;
			
            securityContainer = new Hashtable();

            encoder = new QUAVORIAEncoder();
            decoder = new QUAVORIADecoder();
        }

        private void EngineThread()
        {
            try
            {
                listener.OnEngineStart(this);

                object[] task;
                QUAVORIAMessage quavoriaMessage;
                uint contentType;

                while (state == STARTED)
                {
                    // The queue is polled every millisecond instead of using a wait signal.
                    Thread.Sleep(1);

                    task = null;
                    
                    lock (taskList)
                    {
                        if(taskList.Count>0)
                        {
                            task = (object[])taskList[0];
                            taskList.RemoveAt(0);
                        }
                    }

                    if(task != null)
                    {
						quavoriaMessage = (QUAVORIAMessage) task[0];
						// The unbox needs the element to be a uint exactly, which the content
						// type constants are.
						contentType= (uint) task[1];
						
						// Failures of a single request are reported inside PostHttpRequest, so
						// only errors outside it end the loop and raise OnEngineError.
						PostHttpRequest(quavoriaMessage,contentType);					
                    }
                }
            }
            catch (Exception exc)
            {
                listener.OnEngineError(this, new QUAVORIAException(exc.Message));
            }
            finally
            {
                // This always runs, so OnEngineStop follows both a normal stop and an engine
                // error, and SendMessage refuses messages after either.
                state = STOPPED;
                thread=null;
                listener.OnEngineStop(this);
            }
        }
		
		/// <summary>
		/// Static helper func to start the engine. 
		/// <b>Should not be called externally.</b>
		/// </summary>
        public static void Run()
        {
            QUAVORIAEngine.instance.EngineThread();
        }

		/// <summary>
		/// Processes an POST message request to the URL configured in the QUAVORIAMessage.
		/// </summary>
		/// <param name="quavoriaMessage">
		/// The QUAVORIA message to be sent.
		/// </param>
		/// <param name="contentType">
		/// The content type of the QUAVORIA message.
		/// </param>
        protected void PostHttpRequest(QUAVORIAMessage quavoriaMessage,uint contentType)
        {
            try
            {
                // A new client is made for each request, so the response fields never carry over
                // between messages.
                quavoriaClient = new QUAVORIAClient(this.listener);
                                
                byte[] bytes=null;
                                
                if(quavoriaMessage.GetContentCount()==0)
                {
                    throw new ArgumentException("quavoriaMessage has no contents");
                }

                if(quavoriaMessage.GetToAddress() == null)
                {
                    throw new ArgumentException("quavoriaMessage.getToAddress() cannot be null");
                }

                encoder.SetMessage(quavoriaMessage);

                try
                {
                    bytes=encoder.Encode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));
                }
                catch (ArgumentNullException)
                {
                    throw new Exception("Host security not found");
                }
                
                quavoriaClient.Send(quavoriaMessage,bytes,contentType);
                
                // Receive the response
                MemoryStream stream=quavoriaClient.ReceiveHeaders(quavoriaMessage, QUAVORIAClient.REQUEST_TIME_OUT);

                // OnSent is raised only after the response headers arrive, not when the bytes have
                // been written.
                if(contentType == QUAVORIAClient.CONTENT_TYPE_QUAVORIA)
                    listener.OnSent(quavoriaMessage);

                string code=quavoriaClient.GetResponsCode();
                                
                // Anything but status 200 is an error, and the body is then not read.
                if(code != "200")
                {
                    throw new Exception("Invalid response code: "+code+" ("+quavoriaClient.GetResponsMessage()+") from "+quavoriaClient.GetURL());
                }
                
                quavoriaClient.Receive(stream,quavoriaMessage,QUAVORIAClient.REQUEST_TIME_OUT);
                
                //
                // Process the response based on content type of the request not on the response
                //

                switch(contentType)
                {
                    case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:

                        // The sender address of the reply is taken from the URL the request went
                        // to.
                        QUAVORIAAddress address=new QUAVORIAAddress(quavoriaClient.GetURL());
					
                        decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
                        decoder.DecodeHeaders();
					
                        QUAVORIAMessage received=null;

                        try
                        {
                            received=decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));					
                        }
                        catch (ArgumentNullException)
                        {
                            throw new Exception("Host security not found");
                        }
                            
                        received.SetFromAddress(address);	
                        listener.OnReceived(quavoriaMessage,received);
                    
                    break;

                    case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:

                            QUAVORIAAddress responseAddress=new QUAVORIAAddress(quavoriaClient.GetURL());
					
                            decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
                            decoder.DecodeHeaders();
					
                            QUAVORIAMessage response=null;
                        
                            try
                            {
                                response=decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));
                            }
                            catch (ArgumentNullException)
                            {
                                throw new Exception("Host security not found");
                            }

                            // The new key is expected in the content with the default id of the
                            // decoded reply; it replaces the stored key for that address.
                            QUAVORIAContent content=response.GetContent(QUAVORIAContent.ID_DEFAULT);

                            QUAVORIAAesSecurity aesSecurity=new QUAVORIAAesSecurity(new AesKey(content.GetDataBytes()));

                            SetHostSecurity(quavoriaMessage.GetToAddress().ToString(),aesSecurity.GetKey().ToString());
                            listener.OnHostSecurityUpdated(quavoriaMessage.GetToAddress().ToString(),aesSecurity.GetKey().ToString());
                    
                        break;
                }
            }
            catch (Exception exc)
            {
				switch(contentType)
				{
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:
						// A null response code means no response headers were parsed, so the
						// failure counts as a send error; otherwise it counts as a receive error.
						// quavoriaClient is assigned first in the try, so it is not null here.
						if(quavoriaClient.GetResponsCode() == null)
						{
							// Error sending message
							listener.OnSendError(quavoriaMessage,new QUAVORIAException("Send message failed: "+exc.Message));
						}
						else
						{
							// Error receiving response
							listener.OnReceiveError(quavoriaMessage,new QUAVORIAException(exc.Message));
						}
						break;
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
						listener.OnHostSecurityUpdateError(quavoriaMessage.GetToAddress().ToString(),new QUAVORIAException("Security update failed: "+exc.Message));
						break;
				}
            }
            finally
            {
                // This closes the socket on success and failure alike. Setting the field to null
                // ends StopEngine's access to the client.
                if(quavoriaClient != null)
                {
                    quavoriaClient.Close();
                }

                quavoriaClient=null;
            }
        }
		
		/// <summary>
		/// Start the engine. 
		/// </summary>
		public void StartEngine()
        {
            lock (this)
            {
                if(state != STARTED)
                {
                    // A thread that StopEngine signalled may still be finishing its request; it
                    // must be gone before a new one runs the loop.
                    Thread stopping=thread;

                    if(stopping != null && stopping != Thread.CurrentThread)
                    {
                        stopping.Join();
                    }

                    this.state=STARTED;
                    
                    thread = new Thread(new ThreadStart(EngineThread));
                    thread.Start();
                }
            }
        }

		/// <summary>
		/// Stops the engine. 
		/// </summary>
        public void StopEngine()
        {
            lock (this)
            {
				if(state != STOPPED)
				{
					// This only signals the loop; the thread leaves after its current request.
					// Closing the active client makes a blocked request fail sooner.
					this.state=STOPPED;
					
					lock (taskList)
					{
						taskList.Clear();
					}
					
					// A local copy is used because the engine thread may set the field to null at
					// the same moment.
					QUAVORIAClient client=quavoriaClient;

					if(client != null)
					{
						client.Close();
					}
				}
            }
        }
		
		/// <summary>
		/// Returns the state of the engine
		/// </summary>
		/// <returns>
		/// The state of the engine which is either STOPPED or STARTED
		/// </returns>
		public int GetState()
		{
			return state;
		}

		/// <summary>
		/// Adds the given QUAVORIA message to the queue awaiting processing.
		/// </summary>
		/// <param name="quavoriaMessage">
		/// The RBMessage instance to send
		/// </param>
        public void SendMessage(QUAVORIAMessage quavoriaMessage)
        {
            // Enqueuing is allowed only while an engine thread exists. The thread sets this field
            // to null when it ends, after a normal stop or an engine error.
            if(thread == null)
            {
                throw new InvalidOperationException("QuavoriaEngine not started");
            }

            if(quavoriaMessage == null)
            {
                throw new ArgumentNullException("QUAVORIAMessage cannot be null");
            }
			
            object[] task=new object[2];
            
            task[0]=quavoriaMessage;
            task[1]=QUAVORIAClient.CONTENT_TYPE_QUAVORIA;

            lock (taskList)
            {
                taskList.Add(task);
            }
        }
		
		/// <summary>
		/// Sends an AES key update request to the QUAVORIA for the URL.
		/// The operation is asynchronous - meaning, this method does not wait for 
		/// the QUAVORIA to send back a response but returns immediately on successful
		/// send - the result is reported by listerners bound to the QUAVORIAEngine.
		/// </summary>
		/// <param name="url">
		/// The URL to receive the AES key update request
		/// </param>
		public void UpdateHostSecurity(string url)
		{
			if(thread == null)
			{
				throw new InvalidOperationException("QuavoriaEngine not started");
			}
			
			if(url == null)
			{
				throw new ArgumentNullException("url cannot be null");
			}

			QUAVORIAAddress quavoriaAddress=new QUAVORIAAddress(url);
			QUAVORIAMessage quavoriaMessage=new QUAVORIAMessage();
			QUAVORIAContent quavoriaContent=new QUAVORIAContent();
				
			// The key request content is empty and only announces AES with a 256-bit key.
			quavoriaContent.SetEncryption(QUAVORIAContent.ENCRYPTION_AES,QUAVORIAContent.AES_KEY_256);
				
			quavoriaMessage.AddContent(quavoriaContent);
			quavoriaMessage.SetToAddress(quavoriaAddress);
				
				
			object[] task=new object[2];

			task[0]=quavoriaMessage;
			task[1]=QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE;

			lock (taskList)
			{
				taskList.Add(task);
			}
			
		}
		
		/// <summary>
		///  Set the AES key of the QUAVORIA for the given URL.
		/// </summary>
		/// <param name="url">
		/// The URL to set the security
		/// </param>
		/// <param name="base64EncodedKey">
		/// The base 64 encoded key (binary bytes) to use to encrypt the data
		/// before sending the QUAVORIA request - or null to remove the key for the URL.
		/// </param>
        public void SetHostSecurity(string url,string base64EncodedKey)
        {
            if(url == null)
            {
                throw new ArgumentNullException("url cannot be null");
            }

            lock(securityContainer)
            {
                QUAVORIAAddress address=new QUAVORIAAddress(url);
                
                if(base64EncodedKey != null)
                {
                    QUAVORIAAesSecurity security=new QUAVORIAAesSecurity(base64EncodedKey);
                    securityContainer[address.ToString()]=security;
                }
                else
                {
                    securityContainer.Remove(address.ToString());
                }
            }
        }

		/// <summary>
		/// Returns an enumeration of all the URLs that are configured with a security key.
		/// </summary>
		/// <returns>
		/// A <see cref="IDictionaryEnumerator"/>
		/// </returns>
		public IDictionaryEnumerator GetHostSecurityAddresses()
        {
            Hashtable addresses=new Hashtable();
            
            lock(securityContainer)
            {
                // A copy of the keys is returned so that callers can enumerate without holding the
                // lock or seeing later changes.
                IDictionaryEnumerator enumerator=securityContainer.GetEnumerator();
                    
                while(enumerator.MoveNext())
                {
                    string address=(string) enumerator.Key;
                    addresses.Add(address,address);
                }
            }

            return addresses.GetEnumerator();
        }

		/// <summary>
		/// Returns the Security context for the given URL. May be null if no context found
		/// for the given URL
		/// </summary>
		/// <param name="url">
		/// The URL to get the security context 
		/// </param>
		/// <returns>
		/// A <see cref="QUAVORIAAesSecurity"/>
		/// </returns>
		private QUAVORIAAesSecurity GetQUAVORIAAesSecurity(string url)
		{
			QUAVORIAAesSecurity security;

			lock(securityContainer)
			{
				security=(QUAVORIAAesSecurity) securityContainer[url];
			}
			
			return security;
		}
		
		/// <summary>
		/// Returns the Base 64 encoded key set for the URL, or null if no
		/// key is set for the URL.
		/// </summary>
		/// <param name="url">
		/// The URL to get the key string
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		public string GetHostSecurity(string url)
        {
            if(url == null)
            {
				throw new ArgumentNullException("url cannot be null");
            }

            QUAVORIAAesSecurity security;

            lock(securityContainer)
            {
                security=(QUAVORIAAesSecurity) securityContainer[new QUAVORIAAddress(url).ToString()];
                
                if(security != null)
                {
                    return security.GetKey().ToString();
                }
            }

            return null;
        }		
	}
}
