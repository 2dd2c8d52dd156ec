using System;

namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// Default exception from QUAVORIA package
	/// </summary> 
	public class QUAVORIAException : SystemException
	{
		//  Constructors
		//
		public QUAVORIAException() : base()
		{
		}
		/// <summary>
		/// The decoder and encoder put the failing stage and content id in message.
		/// </summary>
		public QUAVORIAException(string message) : base(message)
		{
		}
	}
}
