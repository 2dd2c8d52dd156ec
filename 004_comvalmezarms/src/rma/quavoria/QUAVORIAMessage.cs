using System;
using System.Collections;

using com.valmeza.rms.lib;

/**
 * This class represents a message that can be sent between QUAVORIAAgents.
 */
namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// Contents are keyed by ID, so adding a second content with the same ID replaces the first.
	/// </summary>
	public class QUAVORIAMessage
	{
		// the version constant
		public static string VERSION = "1.1";

		private QUAVORIAAddress fromAddress = null;
		private QUAVORIAAddress toAddress = null;

		// the collection of content
		private Hashtable container = null;

		/**
		 * Empty constructor.
		 */
		public QUAVORIAMessage()
		{
			// Every constructor creates the container first, because the lock calls and AddContent
			// need it to be non-null.
			container = new Hashtable();
		}

		/**
		 * Creates a QUAVORIAMessage with one QUAVORIAContent that has text.
		 * @param text The data as a string that should be added to the message.
		 */
		public QUAVORIAMessage(string text)
		{
			container = new Hashtable();
			AddContent(new QUAVORIAContent(text));
		}

		/**
		 * Creates a QUAVORIAMessage with one QUAVORIAContent that has data as a byte array.
		 * @param data The data as a byte array that should be added to the message.
		 */
		public QUAVORIAMessage(byte[] data)
		{
			container = new Hashtable();
			AddContent(new QUAVORIAContent(data));
		}

		/**
		 * Creates a QUAVORIAMessage with one QUAVORIAContent that has data as a QUAVORIAContent.
		 * @param quavoriaContent The QUAVORIAContent that should be added to the message.
		 */
		public QUAVORIAMessage(QUAVORIAContent quavoriaContent)
		{
			// This check throws a plain Exception, while AddContent throws ArgumentNullException
			// for the same case.
			if(quavoriaContent == null)
				throw new Exception("quavoriaContent cannot be null");
			container = new Hashtable();
			AddContent(quavoriaContent);
		}

		/**
		 * Copies a QUAVORIAMessage and all it's contents.
		 * @param quavoriaMessage The QUAVORIAMessage with the content that should be copied.
		 */
		public QUAVORIAMessage(QUAVORIAMessage quavoriaMessage)
		{
			// Addresses and contents are copied through their copy constructors, so changes to the
			// copy do not alter the source message.
			if(quavoriaMessage == null)
				throw new Exception("quavoriaMessage cannot be null");

			//copy related address
			if(quavoriaMessage.fromAddress != null)
				this.fromAddress = new QUAVORIAAddress(quavoriaMessage.fromAddress);
			if(quavoriaMessage.toAddress != null)
				this.toAddress = new QUAVORIAAddress(quavoriaMessage.toAddress);

			container = new Hashtable();

			//copy content
			System.Collections.IDictionaryEnumerator contents = quavoriaMessage.container.GetEnumerator();
			while(contents.MoveNext())
			{
				QUAVORIAContent content = (QUAVORIAContent)contents.Value;
				QUAVORIAContent newContent = new QUAVORIAContent(content);
				this.AddContent(newContent);
			}
		}

		//
		// Common methods
		//

		/**
		 * Get the version of the protocol.
		 * @return The version of the QUAVORIA protocol as a string.
		 */
		public static string GetVersion()
		{
			return VERSION;
		}

		//
		// QUAVORIAAddress specific methods
		//

		/**
		 * Set the to QUAVORIAAddress.
		 * @param quavoriaAddress The QUAVORIAAddress that defines the address where the message is going to.
		 */
		public void SetToAddress(QUAVORIAAddress quavoriaAddress)
		{
			// The address is copied on set, so later changes to the caller's object do not reach
			// the message.
			this.toAddress = new QUAVORIAAddress(quavoriaAddress);
		}

		/**
		 * Get the to QUAVORIAAddress.
		 * @return The QUAVORIAAddress that the message should be delivered to.
		 */
		public QUAVORIAAddress GetToAddress()
		{
			return toAddress;
		}

		/**
		 * Set the from QUAVORIAAddress.
		 * @param quavoriaAddress The QUAVORIAAddress that defines the address of the sender.
		 */
		public void SetFromAddress(QUAVORIAAddress quavoriaAddress)
		{
			this.fromAddress = new QUAVORIAAddress(quavoriaAddress);
		}

		/**
		 * Get the from QUAVORIAAddress.
		 * @return The QUAVORIAAddress that the message is from.
		 */
		public QUAVORIAAddress GetFromAddress()
		{
			return fromAddress;
		}

		//
		// Content specific methods
		//

		/**
		 * Gets an enumeration of the contents.
		 * @return An enumeration of the contents.
		 */
		public IDictionaryEnumerator GetContents()
		{
			// The enumerator is returned outside any lock; adding or removing contents while it is
			// in use makes the next MoveNext throw.
			return container.GetEnumerator();
		}

		/**
		 * Checks how many contents there are.
		 * @return The numbers of contents there are.
		 */
		public int GetContentCount()
		{
			lock(container)
			{
				return container.Count;
			}
		}

		/**
		 * Adds a new content.
		 * @param quavoriaContent The QUAVORIAContent that should be added.
		 */
		public void AddContent(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");

			lock(container)
			{
				// The indexer replaces an existing entry with the same ID; the replaced content
				// keeps its owner reference.
				container[quavoriaContent.GetID()] = quavoriaContent;
				quavoriaContent.SetOwner(this);
			}
		}

		/**
		 * Removes a content with the the passed id.
		 * @param contentID The id of the QUAVORIAContent that should be removed.
		 */
		public void RemoveContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
		
			lock(container)
			{
				// remove and destroy reference
				QUAVORIAContent content = (QUAVORIAContent)container[contentID];
				if(content != null)
				{
					container.Remove(contentID);
					content.SetOwner(null);
				}
			}
		}

		/**
		 * Removes the passed QUAVORIAContent.
		 * @param quavoriaContent The QUAVORIAContent that should be removed.
		 */
		public void RemoveContent(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");

			lock(container)
			{
				quavoriaContent.SetOwner(null);
				// Looks up by ID, so the entry removed may be a different object with the same ID;
				// the passed object is unowned in either case.
				quavoriaContent = (QUAVORIAContent)container[quavoriaContent.GetID()];
				if(quavoriaContent != null)
				{
					container.Remove(quavoriaContent.GetID());
					quavoriaContent.SetOwner(null);
				}
			}
		}

		/**
		 * Get the content with the passed id.
		 */
		public QUAVORIAContent GetContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
					
			lock(container)
			{
				QUAVORIAContent content = (QUAVORIAContent)container[contentID];
				return content;
			}
		}

		/**
		 * Checks if a specific content is available through the passed content id.
		 * @param contentID The id of the content to check.
		 * @return True if there is content with the passed contentID, otherwise false.
		 */
		public bool HasContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
				
			lock(container)
			{
				QUAVORIAContent content = (QUAVORIAContent)container[contentID];
				if(content == null)
					return false;
				else
					return true;
			}
		}

		/**
		 * Clears all contents in the message.
		 */
		public void ClearContents()
		{
			lock(container)
			{
				System.Collections.IDictionaryEnumerator contents = container.GetEnumerator();
				while(contents.MoveNext())
				{
					QUAVORIAContent content = (QUAVORIAContent)contents.Value;
					// Owners are cleared before Clear because the references are lost once the
					// table is emptied.
					content.SetOwner(null);
				}
				container.Clear();
			}
		}
	}
}
