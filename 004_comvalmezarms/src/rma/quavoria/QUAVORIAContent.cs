/*
 * Models one named part of a message: an id, a type label and a raw byte payload, plus optional
 * encoding, encryption and key-size settings. A content can be filed under one message through
 * owner, and SetID keeps that message's id lookup in step by removing and re-adding the content
 * under its new id. The text constructors convert strings through the library's string-to-bytes
 * routine. The copy constructor duplicates the payload and detaches the copy from any message.
 */
using System;

using com.valmeza.rms.lib;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAContent
	{
		public static String ID_DEFAULT="default";

		public static String TYPE_TEXT="text";
		public static String TYPE_BINARY="binary";
		
		public static String ENCODING_BASE64="base64";

		public static String ENCRYPTION_AES="aes";
		public static int AES_KEY_128=128;
		public static int AES_KEY_192=192;
		public static int AES_KEY_256=256;

		public static String COMPRESSION_HUF="huf";

		/// <summary>
		/// Message this content is filed under, set through SetOwner; every constructor here leaves
		/// it null.
		/// </summary>
		protected QUAVORIAMessage owner;
		private String id;
		private String type;
		private byte []data;

		private String encoding;
		private String encryption;
		private int encKeySize;

		public QUAVORIAContent()
		{
			owner=null;
			id=ID_DEFAULT;
			type=TYPE_TEXT;
			data=new byte[0];
		}

		public QUAVORIAContent(String id,String type,byte []bytes)
		{
			owner=null;

			SetID(id);
			SetType(type);
			SetData(bytes);
		}

		public QUAVORIAContent(String id,String type,String data)
		{
			owner=null;

			SetID(id);
			SetType(type);
			SetData(data);
		}
		
		public QUAVORIAContent(byte []bytes)
		{
			owner=null;

			id=ID_DEFAULT;
			type=TYPE_BINARY;
			SetData(bytes);
		}

		public QUAVORIAContent(String s)
		{
			owner=null;

			id=ID_DEFAULT;
			type=TYPE_TEXT;
			if(s==null)throw new ArgumentNullException("s cannot be null");
			
			data=com.valmeza.rms.lib.Convert.ToByteArray(s);
		}

		public QUAVORIAContent(QUAVORIAContent quavoriaContent)
		{
			if(quavoriaContent==null)
				throw new ArgumentNullException("quavoriaContent cannot be null");

			owner=null;
			id=quavoriaContent.id;
			type=quavoriaContent.type;
			data=new byte[quavoriaContent.data.Length];
			System.Array.Copy(quavoriaContent.data,0,data,0,data.Length);
			encoding=quavoriaContent.encoding;
			encryption=quavoriaContent.encryption;
			encKeySize=quavoriaContent.encKeySize;
		}

		public void SetID(String id)
		{
			if(id==null)
				throw new ArgumentNullException("id cannot be null");

			// With an owner, an id change runs as remove under the old id, rename, then re-add, so
			// the message does not keep this content under a stale id. The owner is held in a
			// local first so the re-add goes to the same message whatever RemoveContent does to
			// the owner field.
			if(this.id!=null)
			{
				if(this.id!=id)
				{
					if(owner==null)
					{
						this.id=id;
					}
					else
					{
						QUAVORIAMessage message=owner;

						owner.RemoveContent(this.id);
						this.id=id;

						message.AddContent(this);
					}
				}
			}
			else
			{
				this.id=id;
			}
		}

		public String GetID()
		{
			return id;
		}

		public void SetType(String type)
		{
			if(type==null)
				throw new ArgumentNullException("type cannot be null");

			this.type=type;
		}

		public String GetType()
		{
			return type;
		}

		public void SetData(byte []bytes)
		{
			if(bytes==null)
				throw new ArgumentNullException("bytes cannot be null");
			
			// Stores the caller's array itself, so later changes to that array show up in this
			// content; only the copy constructor takes a private copy.
			data=bytes;
		}

		public void SetData(String s)
		{
			if(s==null)
				throw new ArgumentNullException("s cannot be null");
			
			data=com.valmeza.rms.lib.Convert.ToByteArray(s);
		}

		public byte []GetDataBytes()
		{
			return data;
		}

		public String GetDataString()
		{
			return com.valmeza.rms.lib.Convert.ToString(data);
		}

		public int GetDataSize()
		{
			return data.Length;
		}

		public void SetEncoding(String encoding)
		{
			if(encoding==null)
			{
				this.encoding=null;
				return;
			}
			
			if(encoding==ENCODING_BASE64)
			{
				this.encoding=ENCODING_BASE64;
			}
			else
			{
				throw new Exception("Encoding type "+encoding+" not supported");
			}
		}

		public String GetEncoding()
		{
			return encoding;
		}

		/// <summary>
		/// A null type clears encryption but keeps the last key size; AES accepts only 128, 192 or
		/// 256, and any other type or size throws.
		/// </summary>
		public void SetEncryption(String encryption,int keySize)
		{
			if(encryption==null)
			{
				this.encryption=null;
				return;
			}
			
			if(encryption==ENCRYPTION_AES)
			{
				switch(keySize)
				{
					case 128:encKeySize=keySize;break;
					case 192:encKeySize=keySize;break;
					case 256:encKeySize=keySize;break;
					default:
						throw new Exception("Encryption type "+encryption+" with key size "+keySize+" not supported");
				}

				this.encryption=ENCRYPTION_AES;
			}
			else
			{
				throw new Exception("Encryption type "+encryption+" not supported");
			}
		}
		
		public String GetEncryption()
		{
			return encryption;
		}

		public int GetEncryptionKeySize()
		{
			return encKeySize;
		}

		public void SetOwner(QUAVORIAMessage quavoriaMessage)
		{
			this.owner=quavoriaMessage;
		}
	}
}
