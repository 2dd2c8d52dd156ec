using System;

/**
 * Exception class for the Valmeza Messaging framework.
 */
namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// Every encode failure, including the inner compress, encrypt and encode wrappers, reaches
	/// callers as this type with the messages joined.
	/// </summary>
	public class QUAVORIAException : SystemException
	{
		/**
		 * Empty constructor.
		 */
		public QUAVORIAException() : base()
		{
		}

		/**
		 * Constructor with message.
		 * @param message The description of the exception.
		 */
		public QUAVORIAException(string message) : base(message)
		{
		}
	}
}
