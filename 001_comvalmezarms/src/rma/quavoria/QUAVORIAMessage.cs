/*
 * Holds a message's contents in a Hashtable keyed by content ID, along with optional from and to
 * addresses. Adding content makes this message its owner, and removing or clearing contents sets
 * the owner back to null. Most members lock the table.
 */
using System;
using System.Collections;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAMessage
	{
		//  Fields
		//
		public static string VERSION = "1.1";
		private QUAVORIAAddress fromAddress;
		private QUAVORIAAddress toAddress;
		/// <summary>
		/// Maps each content's ID to its content. Adding a second content with the same ID keeps
		/// only the later one.
		/// </summary>
		private Hashtable container;

		//  Constructors
		//
		public QUAVORIAMessage()
		{
			container = new Hashtable();
		}
		public QUAVORIAMessage(string text)
		{
			container = new Hashtable();
			AddContent(new QUAVORIAContent(text));
		}
		public QUAVORIAMessage(byte[] data)
		{
			container = new Hashtable();
			AddContent(new QUAVORIAContent(data));
		}
		public QUAVORIAMessage(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");
			container = new Hashtable();
			AddContent(quavoriaContent);
		}
		public QUAVORIAMessage(QUAVORIAMessage quavoriaMessage)
		{
			if(quavoriaMessage == null)
				throw new ArgumentNullException("quavoriaMessage cannot be null");
				
			// Each source address and content is rebuilt through its own constructor, so the new
			// message holds new objects rather than the source's. A null address stays null.
			if(quavoriaMessage.fromAddress != null)
				fromAddress = new QUAVORIAAddress(quavoriaMessage.fromAddress);
			if(quavoriaMessage.toAddress != null)
				toAddress = new QUAVORIAAddress(quavoriaMessage.toAddress);

			container = new Hashtable();
			IDictionaryEnumerator contents = quavoriaMessage.GetContents();
			while(contents.MoveNext())
			{
				QUAVORIAContent	content   = (QUAVORIAContent)contents.Value;
				// AddContent makes this message the copy's owner. The source content's owner is
				// left unchanged.
				QUAVORIAContent	contentCp = new QUAVORIAContent(content);
				AddContent(contentCp);
			}			
		}
		//  Methods
		//
		/// <summary>
		/// Returns the current version of this QUAVORIAMessage object
		/// </summary> 
		public static string GetVersion()
		{
			// VERSION is a writable static field, so this returns its current value.
			// QUAVORIADecoder rejects any message whose version attribute differs from it.
			return VERSION;
		}

		public void SetToAddress(QUAVORIAAddress quavoriaAddress)
		{
			// Stores a new object built from the argument, not the argument itself.
			toAddress = new QUAVORIAAddress(quavoriaAddress);
		}
		public QUAVORIAAddress GetToAddress()
		{
			return toAddress;
		}

		public void SetFromAddress(QUAVORIAAddress quavoriaAddress)
		{
			fromAddress = new QUAVORIAAddress(quavoriaAddress);
		}
		public QUAVORIAAddress GetFromAddress()
		{
			return fromAddress;
		}

		/// <summary>
		/// Get contents
		/// </summary> 
		public IDictionaryEnumerator GetContents()
		{
			// The enumerator is taken without the lock. Adding or removing content while a caller
			// walks it makes the next MoveNext throw, as Hashtable enumerators do.
			return container.GetEnumerator();
		}
		/// <summary>
		/// Get contents count
		/// </summary> 
		public int GetContentCount()
		{
			lock(container)
				return container.Count;
		}

		/// <summary>
		/// Add content
		/// </summary> 
		public void AddContent(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");
			lock(container)
			{
				// Indexer assignment replaces any entry with the same ID instead of throwing. The
				// replaced content's owner is not changed here.
				container[quavoriaContent.GetID()] = quavoriaContent;
				quavoriaContent.SetOwner(this);
			}
		}
		/// <summary>
		/// Remove content with given ID
		/// </summary> 
		public void RemoveContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
			lock(container)
			{
				// Hashtable returns null for a missing key, so an unknown ID is ignored.
				QUAVORIAContent content = (QUAVORIAContent)container[contentID];
				if(content != null)
				{
					container.Remove(contentID);
					content.SetOwner(null);
				}
			}
		}
		/// <summary>
		/// Remove content
		/// </summary> 
		public void RemoveContent(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");
			lock(container)
			{
				// The argument's owner is cleared first. The entry stored under its ID, which may
				// be a different object with that ID, is then removed and unowned as well.
				quavoriaContent.SetOwner(null);
				quavoriaContent = (QUAVORIAContent)container[quavoriaContent.GetID()];
				if(quavoriaContent != null)
				{
					container.Remove(quavoriaContent.GetID());
					quavoriaContent.SetOwner(null);
				}
			}
		}
		/// <summary>
		/// Get content with given ID
		/// </summary> 
		public QUAVORIAContent GetContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
			lock(container)
				return (QUAVORIAContent)container[contentID];
		}
		/// <summary>
		/// Check if this message has content with given ID
		/// </summary> 
		public bool HasContent(string contentID)
		{
			if(contentID == null)
				throw new ArgumentNullException("contentID cannot be null");
			lock(container)
				return container[contentID] != null;
		}
		/// <summary>
		/// Clear the QUAVORIAMessage object from any added messages
		/// </summary> 
		public void ClearContents()
		{
			lock(container)
			{
				// Owners are cleared before Clear so that no removed content still points at this
				// message.
				IDictionaryEnumerator enumerator = container.GetEnumerator();
				while(enumerator.MoveNext())
				{
					QUAVORIAContent quavoriaContent = (QUAVORIAContent)enumerator.Value;
					quavoriaContent.SetOwner(null);
				}
				container.Clear();
			}
		}
	}
}
