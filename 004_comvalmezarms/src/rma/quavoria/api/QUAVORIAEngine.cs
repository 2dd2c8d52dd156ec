/*
 * Runs a background worker that sends queued QUAVORIA messages one at a time and routes the
 * results to a listener. Callers queue work with SendMessage or UpdateHostSecurity, each task
 * being a message plus a request kind. The worker takes tasks in order, encodes with the host's
 * AES security, posts through a fresh client, decodes the reply and reports success or error.
 * Per-host security is kept in a table keyed by canonical address strings, and a finished
 * key-update request replaces the stored key for that host. StartEngine must run before anything
 * is queued.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net.Sockets;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.compression;
using com.valmeza.rms.lib.security;
using com.valmeza.rms.lib.security.aes;

namespace com.valmeza.rms.rma.quavoria.api
{
	public class QUAVORIAEngine
	{
		/// <summary>
		/// Last engine constructed; Run drives that instance's loop on the calling thread instead
		/// of a new one.
		/// </summary>
		private static QUAVORIAEngine instance;
		private Thread thread;
		private bool threadAlive;
		/// <summary>
		/// FIFO of two-element arrays {message, request kind}; every reader and writer locks on the
		/// list itself.
		/// </summary>
		private ArrayList taskList;
		private QUAVORIAClient quavoriaClient;
		private Hashtable securityContainer;

		private QUAVORIAEngineListener listener;
		private QUAVORIAEncoder encoder;
		private QUAVORIADecoder decoder;

		public QUAVORIAEngine(QUAVORIAEngineListener listener)
		{
			this.listener=listener;

			threadAlive=false;

			thread=null;
			taskList=new ArrayList();
			instance=this;

			securityContainer=new Hashtable();
			
			encoder=new QUAVORIAEncoder();
			decoder=new QUAVORIADecoder();
		}

		protected void EngineThread()
		{
			listener.OnEngineStart(this);

			while(threadAlive)
			{
				Thread.Sleep(1);
				
				Object []taskArray=null;

				// Only the dequeue happens under the lock; the request runs outside it so callers
				// can keep queueing during slow network I/O.
				lock(taskList)
				{
					if(taskList.Count>0)
					{
						taskArray=(Object [])taskList[0];
						taskList.RemoveAt(0);
					}
				}

				if(taskArray!=null)
				{
					QUAVORIAMessage quavoriaMessage=(QUAVORIAMessage)taskArray[0];
					uint contentType=(uint)taskArray[1];

					PostHttpRequest(quavoriaMessage,contentType);
				}
			}

			// Clearing thread lets StartEngine create a new worker once this one has ended.
			thread=null;

			listener.OnEngineStop(this);
		}

		public static void Run()
		{
			instance.EngineThread();
		}

		protected void PostHttpRequest(QUAVORIAMessage quavoriaMessage,uint contentType)
		{
			try
			{
				byte []quavoriaBytes=null;
				
				if(quavoriaMessage.GetContentCount()==0)
				{
					throw new ArgumentException("quavoriaMessage has no contents");
				}

				if(quavoriaMessage.GetToAddress()==null)
				{
					throw new ArgumentException("quavoriaMessage.getToAddress() cannot be null");
				}

				encoder.SetMessage(quavoriaMessage);
				// Security is looked up by the address's canonical string, the same key
				// SetHostSecurity stores under; an unknown host yields null.
				quavoriaBytes=encoder.Encode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));

				quavoriaClient=new QUAVORIAClient(listener);
				quavoriaClient.Send(quavoriaMessage,quavoriaBytes,contentType);
				quavoriaClient.Receive(quavoriaMessage,QUAVORIAClient.REQUEST_TIME_OUT);

				String responsCode=quavoriaClient.GetResponsCode();
				if(responsCode!="200")
				{
					throw new Exception("Invalid response code: "+responsCode+" from "+quavoriaClient.GetURL());
				}

				switch(contentType)
				{
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:
						listener.OnSent(quavoriaMessage);

						// The reply's sender comes from the URL as written, not from the resolved
						// IP the client dialed.
						QUAVORIAAddress fromAddress=new QUAVORIAAddress(quavoriaClient.GetURL());

						decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
						decoder.DecodeHeaders();

						QUAVORIAMessage responsMessage=decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));
						responsMessage.SetFromAddress(fromAddress);

						listener.OnReceived(quavoriaMessage,responsMessage);
						break;
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
						
						QUAVORIAAddress fromAddress2=new QUAVORIAAddress(quavoriaClient.GetURL());

						decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
						decoder.DecodeHeaders();

						QUAVORIAMessage responsMessage2=decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));
						
						// The new key arrives as the default content of the reply, decoded with
						// the host's current security. It is stored in string form through
						// SetHostSecurity, which parses it back, so this round trip relies on
						// AesKey.ToString giving text the Base64 constructor accepts.
						QUAVORIAContent content=responsMessage2.GetContent(QUAVORIAContent.ID_DEFAULT);

						QUAVORIAAesSecurity quavoriaAesSecurity=new QUAVORIAAesSecurity(new AesKey(content.GetDataBytes()));

						SetHostSecurity(quavoriaMessage.GetToAddress().ToString(),quavoriaAesSecurity.GetKey().ToString());

						listener.OnHostSecurityUpdated(quavoriaMessage.GetToAddress().ToString(),quavoriaAesSecurity.GetKey().ToString());
						break;
				}
			}
			catch(Exception e)
			{
				switch(contentType)
				{
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:
						{
							// This catch runs before the finally closes the client, so the
							// response code is still readable here. No code means the failure came
							// before a reply was parsed and is reported as a send error; otherwise
							// it is a receive error.
							if(quavoriaClient==null || quavoriaClient.GetResponsCode()==null)
							{
								listener.OnSendError(quavoriaMessage,new QUAVORIAException("Send message failed: "+e.Message));
							}
							else
							{
								listener.OnReceiveError(quavoriaMessage,new QUAVORIAException(e.Message));
							}
						}
						break;
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
						{
							listener.OnHostSecurityUpdateError(quavoriaMessage.GetToAddress().ToString(),new QUAVORIAException("Security update failed: "+e.Message));
						}
						break;
				}
			}
			finally
			{
				// A new client is made for each request and closed here, leaving the field null
				// between requests for StopEngine to check.
				if(quavoriaClient!=null)quavoriaClient.Close();
				quavoriaClient=null;
			}
		}
		
		public void StartEngine()
		{
			// A thread that StopEngine signalled may still be finishing its request
			Thread stopping=thread;
			// The wait is skipped when called from the worker itself, because joining its own
			// thread would block forever; thread is then still set, so no new worker starts.
			if(stopping!=null && !threadAlive && stopping!=Thread.CurrentThread)stopping.Join();

			if(thread==null)
			{
				threadAlive=true;

				thread=new Thread(new System.Threading.ThreadStart(EngineThread));
				thread.Start();
			}
		}

		public void StopEngine()
		{
			lock(taskList)
			{
				taskList.Clear();
			}

			// Copied to a local because the worker's finally may null the field at any moment.
			// Closing the socket makes an in-progress send or receive fail through the error
			// callbacks, so the worker reaches the threadAlive check without waiting out the
			// timeout.
			QUAVORIAClient client=quavoriaClient;
			if(client!=null)client.Close();

			threadAlive=false;
		}

		public void SendMessage(QUAVORIAMessage quavoriaMessage)
		{
			if(thread==null)throw new Exception("QuavoriaEngine not started");

			if(quavoriaMessage==null)
				throw new ArgumentNullException("QUAVORIAMessage cannot be null");
			
			Object []taskArray=new Object[2];
			taskArray[0]=quavoriaMessage;
			taskArray[1]=QUAVORIAClient.CONTENT_TYPE_QUAVORIA;

			lock(taskList)
			{
				taskList.Add(taskArray);
			}
		}

		public void UpdateHostSecurity(String url)
		{
			if(thread==null)throw new Exception("QuavoriaEngine not started");

			if(url==null)
				throw new ArgumentNullException("url cannot be null");

			QUAVORIAAddress address=new QUAVORIAAddress(url);

			QUAVORIAMessage message=new QUAVORIAMessage();

			// The request carries a single empty text content under the default id, marked for
			// 256-bit AES.
			QUAVORIAContent content=new QUAVORIAContent();
			content.SetEncryption(QUAVORIAContent.ENCRYPTION_AES,QUAVORIAContent.AES_KEY_256);
			
			message.AddContent(content);
			message.SetToAddress(address);
			
			Object []taskArray=new Object[2];
			taskArray[0]=message;
			taskArray[1]=QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE;

			lock(taskList)
			{
				taskList.Add(taskArray);
			}
		}

		public void SetHostSecurity(String url,String base64EncodedKey)
		{
			if(url==null)
				throw new ArgumentNullException("url cannot be null");

			lock(securityContainer)
			{
				QUAVORIAAddress address=new QUAVORIAAddress(url);

				if(base64EncodedKey!=null)
				{
					QUAVORIAAesSecurity quavoriaAesSecurity=new QUAVORIAAesSecurity(base64EncodedKey);
					securityContainer[address.ToString()]=quavoriaAesSecurity;
				}
				else
				{
					securityContainer.Remove(address.ToString());
				}
			}
		}

		public IDictionaryEnumerator GetHostSecurityAddresses()
		{
			// Keys are copied under the lock so the caller can enumerate the snapshot while the
			// table keeps changing.
			Hashtable urls=new Hashtable();

			lock(securityContainer)
			{
				IDictionaryEnumerator enumerator=securityContainer.GetEnumerator();
				while(enumerator.MoveNext())
				{
					String key=(String)enumerator.Key;
					urls.Add(key,key);
				}
			}

			return urls.GetEnumerator();
		}

		private QUAVORIAAesSecurity GetQUAVORIAAesSecurity(String url)
		{
			lock(securityContainer)
			{
				// Expects an address string that is already canonical; the Hashtable indexer
				// returns null for a missing entry.
				return (QUAVORIAAesSecurity)securityContainer[url];
			}
		}

		public String GetHostSecurity(String url)
		{
			if(url==null)
				throw new ArgumentNullException("url cannot be null");

			lock(securityContainer)
			{
				QUAVORIAAesSecurity quavoriaAesSecurity=(QUAVORIAAesSecurity)securityContainer[new QUAVORIAAddress(url).ToString()];
				if(quavoriaAesSecurity!=null)return quavoriaAesSecurity.GetKey().ToString();
			}

			return null;
		}
	}
}
