using com.valmeza.rms.rma.quavoria;

/**
 * QUAVORIA Engine Listener callback.
 */
namespace com.valmeza.rms.rma.quavoria.api
{
	/// <summary>
	/// Callback interface for engine events. The Error callbacks carry the failure as an
	/// QUAVORIAException.
	/// </summary>
	public interface QUAVORIAEngineListener
	{
		//
		//	Engine events
		//

		/** Called when the engine is started.
		 * @param quavoriaEngine The engine instance.
		 */
		void OnEngineStart(QUAVORIAEngine quavoriaEngine);
		
		/** Called when the engine has failed to start.
		 * @param quavoriaEngine The engine instance.
		 * @param ex The error.
		 */
		void OnEngineStartError(QUAVORIAEngine quavoriaEngine, QUAVORIAException ex);

		/** Called when the engine is stopped.
		 * @param quavoriaEngine The engine instance.
		 */
		void OnEngineStop(QUAVORIAEngine quavoriaEngine);
		
		/** Called when the engine has failed to stop.
		 * Note that this does not mean that it has stopped anyway.
		 * @param quavoriaEngine The engine instance.
		 * @param ex The error.
		 */
		void OnEngineStopError(QUAVORIAEngine quavoriaEngine, QUAVORIAException ex);

		//
		//	Engine send events
		//
		
		/** Called when a request has started sending.
		 * @param request The request.
		 * @param size The size of the request in bytes.
		 * @param completed The number of bytes that has been completed.
		 */
		void OnSending(QUAVORIAMessage request, int size, int completed);
		
		/** Called when a request has been sent without errors.
		 * @param request The request.
		 */
		void OnSent(QUAVORIAMessage request);
		
		/** Called when sending failed due to some error.
		 * @param request The request.
		 * @param ex The error.
		 */
		void OnSendError(QUAVORIAMessage request, QUAVORIAException ex);

		//
		//	Engine receive events
		//

		/** Called when a response to a request is being received.
		 * @param toRequest The request message.
		 * @param size The size of the response in bytes.
		 * @param completed The number of bytes that has been completed.
		 */
		void OnReceiving(QUAVORIAMessage toRequest, int size, int completed);
		
		/** Called when a response to a request has been received.
		 * @param toRequest The request message.
		 * @param respons The response.
		 */
		void OnReceived(QUAVORIAMessage toRequest, QUAVORIAMessage respons);
		
		/** Called when receiving failed due to some error or a timeout.
		 * @param toRequest The request message.
		 * @param ex The error.
		 */
		void OnReceiveError(QUAVORIAMessage toRequest, QUAVORIAException ex);

		//
		//	Engine host security events
		//

		/** Called when an Aes key has been updated from a HostSecurity provider.
		 * @param url The url of the provider.
		 * @param base64EncodedKey The base64 encoded key.
		 */
		void OnHostSecurityUpdated(string url, string base64EncodedKey);
		
		/** Called if there where any errors updating the Aes key from the HostSecurity provider.
		 * @param url The url of the provider.
		 * @param ex The error.
		 */
		void OnHostSecurityUpdateError(string url, QUAVORIAException ex);
	}
}
