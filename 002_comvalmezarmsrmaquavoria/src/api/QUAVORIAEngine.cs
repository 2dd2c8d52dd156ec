using System;
using System.Net;
using System.Collections;
using System.Threading;

using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.lib;

namespace com.valmeza.rms.rma.quavoria.api
{
	/// <summary>
	/// QUAVORIAEngine
	/// 
	/// Client side part of the QUAVORIA framework
	/// Requires
	///		- a QUAVORIAEngineListener implementation
	///		- QUAVORIAMessage - and all its parts - to be set up with the message to transmit
	///			- destination in QUAVORIAAddress
	///			- sourc contents
	///
	/// For using QUAVORIA server side see:
	///		- QUAVORIAServer
	///		- QUAVORIAServerListener
	///</summary>
	public class QUAVORIAEngine
	{
		/// <summary>
		/// Only the most recently constructed engine is reachable from Run; StartEngine runs the
		/// loop of its own engine instead.
		/// </summary>
		private static QUAVORIAEngine instance;

		// The engine thread
		private Thread thread;
		private bool threadAlive;

		private ArrayList taskList;

		// The currenly processed QUAVORIAClient
		private QUAVORIAClient quavoriaClient;

		// Security settings - per host
		private Hashtable securityContainer;

		// For listening on msessage send/receive events
		private QUAVORIAEngineListener listener;

		// Message encoder reused for each message
		private QUAVORIAEncoder encoder;

		// Message decoder reused for each message
		private QUAVORIADecoder decoder;


		public QUAVORIAEngine(QUAVORIAEngineListener listener)
		{
			this.listener = listener;

			threadAlive = false;
			thread = null;

			// Put the messages that should be transmitted into the task list
			// the messages are then sent by the physical thread created in start() later
			taskList = new ArrayList();

			// Keep for static reference from static method Run() only
			instance = this;

			// Client security on a per host address
			// When communicating with a specific host the secutiy for the host is serarced for
			// The security key *must* be the same  as the host with whom quavoria client/server is communicating with
			securityContainer = new Hashtable();

			// Message encoder - reused for each message to be sent
			encoder = new QUAVORIAEncoder();

			// Message decoder - reused for each message received
			decoder = new QUAVORIADecoder();
		}

		/// <summary>
		/// Main engine thread
		/// </summary>
		protected void EngineThread()
		{
			// Notify listeners that the engine has been started
			listener.OnEngineStart(this);

			// threadAlive is set from other threads without a lock; the loop checks it once every
			// iteration.
			while (threadAlive)
			{
				// Dont loop to fast
				Thread.Sleep(1);

				// Fetch a message from the outgoingQueue
				object[] task = null;
				// The queue is shared with SendMessage and UpdateHostSecurity, so taking a task
				// and removing it must happen under the same lock.
				lock (taskList)
				{
					if (taskList.Count > 0)
					{
						task = (object[]) taskList[0];
						taskList.RemoveAt(0);
					}
				}
				// End lock

				if (task != null)
				{
					QUAVORIAMessage quavoriaMessage = (QUAVORIAMessage) task[0];
					uint contentType = (uint) task[1];

					// Tasks run one at a time on this thread; a slow host delays every task queued
					// behind it.
					PostHttpRequest(quavoriaMessage, contentType);
				}
			} // while (threadAlive)

			// Clearing thread lets StartEngine create a new thread after a stop.
			thread = null;

			// Notify listeners that the engine has been stopped
			listener.OnEngineStop(this);
		}

		/// <summary>
		/// ThreadStart is requried as we need to implement an insatnce method (EngineThread())
		/// And .Net ThreadStart cannot carry any parameters
		/// </summary>
		public static void Run()
		{
			instance.EngineThread();
		}
		// End run

		///
		/// QUAVORIA
		/// The QUAVORIA framework
		///
		protected void PostHttpRequest(QUAVORIAMessage quavoriaMessage, uint contentType)
		{
			try
			{
				// No content
				byte[] quavoriaBytes = null;
				if (quavoriaMessage.GetContentCount() == 0)
					throw new ArgumentException("quavoriaMessage has no contents");

				// Encode
				// No circumstances can use an existing "to-address" becasue of security settings must apply!
				if (quavoriaMessage.GetToAddress() == null)
					throw new ArgumentException("quavoriaMessage.getToAddress() cannot be null");
				encoder.SetMessage(quavoriaMessage);

				// With no key stored for the address, null is passed to the encoder. The lookup
				// key is QUAVORIAAddress.ToString, which always includes the protocol and port.
				quavoriaBytes = encoder.Encode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));

				// Post and receive
				// quavoriaClient shapes the possible TCP stream for later retrieval in case of error
				quavoriaClient = new QUAVORIAClient(listener);
				quavoriaClient.Send(quavoriaMessage, quavoriaBytes, contentType);
				quavoriaClient.Receive(quavoriaMessage, QUAVORIAClient.REQUEST_TIME_OUT);

				// Check 200
				String respondCode = quavoriaClient.GetResponsCode();
				// Anything other than exactly "200", including a missing status, is treated as a
				// failure.
				if (!"200".Equals(respondCode))
					throw new Exception("Invalid response code: " + respondCode + " from " + quavoriaClient.GetURL());

				// Ok, decode return bytes and return result to listener
				switch (contentType)
				{
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:
					{
						listener.OnSent(quavoriaMessage);

						// Get remote peer ip as string
						QUAVORIAAddress fromAddress = new QUAVORIAAddress(quavoriaClient.GetURL());

						// Okay, decode response and return QUAVORIA message back to client
						decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
						decoder.DecodeHeaders();
						// The reply is decoded with the same host key as the request.
						QUAVORIAMessage returMessage = decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));
						returMessage.SetFromAddress(fromAddress);

						listener.OnReceived(quavoriaMessage, returMessage);
						break;
					}
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
					{
						// Get remote peer ip as string
						QUAVORIAAddress fromAddress = new QUAVORIAAddress(quavoriaClient.GetURL());

						// Okay, decode response and return QUAVORIA message back to client
						decoder.SetBytes(quavoriaClient.GetResponsContentBytes());
						decoder.DecodeHeaders();
						// The key-update reply is decrypted with the key held before the update.
						QUAVORIAMessage returMessage = decoder.Decode(GetQUAVORIAAesSecurity(quavoriaMessage.GetToAddress().ToString()));

						// Expect the content as AES key
						QUAVORIAContent aesKeyContent = returMessage.GetContent(QUAVORIAContent.ID_DEFAULT);
						// The new key is stored in base64 form, and SetHostSecurity then rebuilds
						// it from that text.
						QUAVORIAAesSecurity quavoriaAesSecurity = new QUAVORIAAesSecurity(new AesKey(aesKeyContent.GetDataBytes()));

						SetHostSecurity(quavoriaMessage.GetToAddress().ToString(), quavoriaAesSecurity.GetKey().ToString());

						// Notify listeners
						listener.OnHostSecurityUpdated(quavoriaMessage.GetToAddress().ToString(), quavoriaAesSecurity.GetKey().ToString());

						break;
					}
				}		
			}
			catch (Exception exception)
			{
				switch (contentType)
				{
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA:
					{
						// With no parsed status code, the failure counts as a send error; once a
						// status line has been seen it counts as a receive error.
						if (quavoriaClient == null || quavoriaClient.GetResponsCode() == null)
							listener.OnSendError(quavoriaMessage, new QUAVORIAException("Send message failed: " + exception.Message));
						else
							listener.OnReceiveError(quavoriaMessage, new QUAVORIAException(exception.Message));

						break;
					}
					case QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE:
						listener.OnHostSecurityUpdateError(quavoriaMessage.GetToAddress().ToString(), new QUAVORIAException("Security update failed: " + exception.Message));
						break;
				}
			}
			finally
			{
				// Cleanup
				if (quavoriaClient != null)
					quavoriaClient.Close();
				// Cleared so that StopEngine does not close a client that has already finished.
				quavoriaClient = null;
			}
		}

		/// <summary>
		/// Start the engine
		/// </summary>
		public void StartEngine()
		{
			// A thread that StopEngine signalled may still be finishing its request; wait for it to
			// clear the field, so that this start is not lost.
			Thread stopping = thread;
			if (stopping != null && !threadAlive && stopping != Thread.CurrentThread)
				stopping.Join();

			// Already alive ?
			if (thread == null)
			{
				threadAlive = true;
				thread = new Thread(new ThreadStart(EngineThread));
				thread.Start();
			}
		}
		// End start

		/// <summary>
		/// Stop the engine
		/// </summary>
		public void StopEngine()
		{
			// Queued tasks are dropped without any error callback.
			lock(taskList)
			{
				taskList.Clear();
			}

			// Kill the current transmission if any; a local copy, as the engine thread may clear the
			// field at the same moment
			QUAVORIAClient client = quavoriaClient;
			if (client != null)
				client.Close();

			// Wait for engine thread to terminate
			threadAlive = false;
		}
		// End stop

		/// <summary>
		/// Send an QUAVORIA message
		/// </summary>
		/// <param name="quavoriaMessage"></param>
		public void SendMessage(QUAVORIAMessage quavoriaMessage)
		{
			// Engin started?
			if (thread == null)
				throw new Exception("QuavoriaEngine not started");

			// Okay ?
			if (quavoriaMessage == null)
				throw new ArgumentNullException("QUAVORIAMessage cannot be null");

			// Add the message to be transmitted to the queue
			// ([0] send quavoria message content, [1] = type 0x00)
			Object[] task = { quavoriaMessage, QUAVORIAClient.CONTENT_TYPE_QUAVORIA };
			lock(taskList)
			{
				taskList.Add(task);
			}
		}

		/// <summary>
		/// Update the security key for a given host
		/// </summary>
		/// <param name="url">Host port and ip address</param>
		public void UpdateHostSecurity(String url)
		{
			// Engin started?
			if (thread == null)
				throw new Exception("QuavoriaEngine not started");

			// Okay ?
			if (url == null)
				throw new ArgumentNullException("url cannot be null");

			// Add the message to be transmitted to the queue
			QUAVORIAAddress quavoriaAddress = new QUAVORIAAddress(url);
			QUAVORIAMessage quavoriaMessage = new QUAVORIAMessage();
			QUAVORIAContent quavoriaContent = new QUAVORIAContent();
			// Content with only an encryption setting and no data; the server is expected to
			// answer with the new key.
			quavoriaContent.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256); // For realoading to complete
			quavoriaMessage.AddContent(quavoriaContent);
			quavoriaMessage.SetToAddress(quavoriaAddress);

			Object[] task = { quavoriaMessage, QUAVORIAClient.CONTENT_TYPE_QUAVORIA_AES_KEY_UPDATE };

			lock(taskList)
			{
				taskList.Add(task);
			}
		}

		/// <summary>
		/// Set AES secure communiaction attributes for the given host.
		/// The security attribtues apply for URL where the ip address is resolved into a string from Dns,Resolve
		/// </summary>
		/// <param name="url">Host port and ip address</param>
		/// <param name="base64EncodedKey">null for no security (and remove from security conteiner)</param>
		public void SetHostSecurity(String url, String base64EncodedKey)
		{
			// Okay ?
			if (url == null)
				throw new ArgumentNullException("url cannot be null");


			// Split into its host and port components
			QUAVORIAAddress quavoriaAddress;
			QUAVORIAAesSecurity quavoriaAesSecurity;
			// The address is parsed inside the lock; a bad url throws before the table is touched.
			lock (securityContainer)
			{
				quavoriaAddress = new QUAVORIAAddress(url);

				if (base64EncodedKey != null)
				{
					quavoriaAesSecurity = new QUAVORIAAesSecurity(base64EncodedKey);
					securityContainer[quavoriaAddress.ToString()] = quavoriaAesSecurity;
				}
				else
				{
					securityContainer.Remove(quavoriaAddress.ToString());
				}
			}

		}

		/// <summary>
		/// Get a list of host security that has been set
		/// </summary>
		/// <returns></returns>
		public IDictionaryEnumerator GetHostSecurityAddresses()
		{
			// Returns a snapshot of the addresses so callers can enumerate it without holding the
			// lock.
			Hashtable hashtable = new Hashtable();

			lock (securityContainer)
			{
				IDictionaryEnumerator iterator = securityContainer.GetEnumerator();

				while (iterator.MoveNext())
				{
					string url = (string) iterator.Key;
					hashtable.Add(url, url);
				}
			}

			return hashtable.GetEnumerator();
		}

		/// <summary>
		/// Internal use
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private QUAVORIAAesSecurity GetQUAVORIAAesSecurity(string url)
		{
			QUAVORIAAesSecurity quavoriaAesSecurity;

			lock (securityContainer)
			{
				// Exact string match; a url not in normalized form returns null.
				quavoriaAesSecurity = (QUAVORIAAesSecurity) securityContainer[url];
			}
			
			return quavoriaAesSecurity;
		}

		public string GetHostSecurity(string url)
		{
			// Okay ?
			if (url == null)
				throw new ArgumentNullException("url cannot be null");

			lock (securityContainer)
			{
				QUAVORIAAesSecurity quavoriaAesSecurity = (QUAVORIAAesSecurity) securityContainer[new QUAVORIAAddress(url).ToString()];

				if (quavoriaAesSecurity != null)
					return quavoriaAesSecurity.GetKey().ToString();
			}

			return null;
		}
	}
}
