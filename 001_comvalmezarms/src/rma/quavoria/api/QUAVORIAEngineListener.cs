namespace com.valmeza.rms.rma.quavoria.api
{
	/// <summary>
	/// Receive callbacks pass the original request as toRequest, so a listener can pair each
	/// response or error with what it sent. OnSending and OnReceiving give a size and a completed
	/// count for progress. Once OnEngineError or OnEngineStop has been called, no messages can be
	/// sent.
	/// </summary>
	public interface QUAVORIAEngineListener
	{
		/// <summary>
		/// The QUAVORIA engine has started
		/// </summary>
		void OnEngineStart(QUAVORIAEngine quavoriaEngine);
		
		/// <summary>
		/// The QUAVORIA engine has stopped. No more messages can be sent until the engine is started again.
		/// It is recommended to wait until the engine has stopped before exit the application.
		/// </summary>
		void OnEngineStop(QUAVORIAEngine quavoriaEngine);
		
		/// <summary>
		/// An fatal error has occured. The QUAVORIA engine has therefor stopped. Create a new engine to recover.
		/// </summary>
		void OnEngineError(QUAVORIAEngine quavoriaEngine, QUAVORIAException ex);
		
		/// <summary>
		/// A request is on its way, download it sizeCompleted out of sizeTotal bytes.
		/// Bytes has an upper limit of 32 bytes. 
		/// </summary>
		void OnSending(QUAVORIAMessage request, int size, int completed);
		
		/// <summary>
		/// A request has been successfully sent from the client.
		/// </summary>
		void OnSent(QUAVORIAMessage request);
		
		/// <summary>
		/// A request failed to be sent. This could be due to the network is down.
		/// </summary>
		void OnSendError(QUAVORIAMessage request, QUAVORIAException ex);
		
		/// <summary>
		/// A response is coming, download it sizeCompleted out of sizeTotal bytes. 
		/// Bytes has an upper limit of 32 bytes. 
		/// </summary>
		void OnReceiving(QUAVORIAMessage toRequest, int size, int completed);
		
		/// <summary>
		/// A response was successfully received. 
		/// </summary>
		void OnReceived(QUAVORIAMessage toRequest, QUAVORIAMessage respons);
		
		/// <summary>
		/// A request failed. This could be due to the fact that the sender is not reachable.
		/// </summary>
		void OnReceiveError(QUAVORIAMessage toRequest, QUAVORIAException ex);
		
		/// <summary>
		/// The security key for 'url' was updated due to out-of-sync situation. This could be due to the gateway key has been
		/// updated or the client device was unable to follow the required update pattern within a specific time.
		/// </summary>
		void OnHostSecurityUpdated(string url, string base64EncodedKey);
		
		/// <summary>
		/// The security key for 'url' could not be updated.
		/// </summary>
		void OnHostSecurityUpdateError(string url, QUAVORIAException ex);
	}
}
