/*
 * Holds one named piece of a message: an id, a type label, the payload as bytes, and optional
 * encoding and AES encryption settings. Text payloads are turned into bytes with the library's
 * Convert and read back the same way. A content can belong to a QUAVORIAMessage through SetOwner.
 * While it does, SetID removes it from the owner under its old id and adds it back under the new
 * one, so the owner's lookup by id keeps matching. The encoding and encryption setters only record
 * a choice after checking it against the supported values.
 */
using System;

using com.valmeza.rms.lib;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAContent
	{
		public static string ID_DEFAULT		= "default";

		public static string TYPE_TEXT		= "text";
		public static string TYPE_BINARY	= "binary";

		public static string ENCODING_BASE64 = "base64";
		public static string ENCRYPTION_AES = "aes";
		public static int AES_KEY_128 = 128;
		public static int AES_KEY_192 = 192;
		public static int AES_KEY_256 = 256;
		public static string COMPRESSION_HUF = "huf";

		/// <summary>
		/// Set only by SetOwner; null means the content is in no message, and SetID then just
		/// renames it.
		/// </summary>
		protected QUAVORIAMessage owner;

		private String id;
		private String type;
		private byte[] data;

		private String encoding;
		private String encryption;
		/// <summary>
		/// Meaningful only when encryption is "aes"; it stays 0 until SetEncryption accepts a size,
		/// and setting a null encryption does not reset it.
		/// </summary>
		private int encKeySize;

		public QUAVORIAContent()
		{
			// Can be added to message with setOwner(quavoriaMessage)
			owner = null;
			id = ID_DEFAULT;
			type = TYPE_TEXT;
			data = new byte[0];

		}

		public QUAVORIAContent(String id, String type, byte[] bytes)
		{
			owner = null;
			SetID(id);
			SetType(type);
			SetData(bytes);
		}

		public QUAVORIAContent(String id, String type, String data)
		{
			owner = null;
			SetID(id);
			SetType(type);
			SetData(data);
		}

		public QUAVORIAContent(byte[] bytes)
		{
			owner = null;
			id = ID_DEFAULT;
			type = TYPE_BINARY;
			SetData(bytes);
		}

		public QUAVORIAContent(String s)
		{
			owner = null;
			id = ID_DEFAULT;
			type = TYPE_TEXT;

			// Okay ?
			if (s == null)
				throw new ArgumentNullException("s cannot be null");

			data = com.valmeza.rms.lib.Convert.ToByteArray(s);
		}

		public QUAVORIAContent(QUAVORIAContent quavoriaContent)
		{
			// Okay ?
			if (quavoriaContent == null)
				throw new ArgumentNullException("quavoriaContent cannot be null");

			// The copy starts without an owner, and carries over encoding and encryption settings.
			owner = null;
			id = quavoriaContent.id;
			type = quavoriaContent.type;
			// The payload array is duplicated, so the two contents do not share bytes.
			data = new byte[quavoriaContent.data.Length];
			System.Array.Copy(quavoriaContent.data, 0, data, 0, data.Length);
			encoding = quavoriaContent.encoding;
			encryption = quavoriaContent.encryption;
			encKeySize = quavoriaContent.encKeySize;
		}

		public void SetID(String id)
		{
			// Okay ?
			if (id == null)
				throw new ArgumentNullException("id cannot be null");
			
			// Need to update the HashTable key here!
			if (this.id != null && this.id != id)
			{
				// Update in message, remove old key, and readd in message - the new key is taken from
				// id variable changed by QUAVORIAContent again
				if (owner == null)
				{
					// Cannot remove or readd - imply
					this.id = id;
				}
				else
				{
					// The owner is kept in a local so that the re-add goes to the same message
					// even if RemoveContent changes the owner field; removal must use the old id,
					// so it comes before the id is changed.
					QUAVORIAMessage quavoriaMessage = owner;
					owner.RemoveContent(this.id);
					this.id = id;
					quavoriaMessage.AddContent(this);
				}
			} 
			else
			{
				this.id = id;
			}
		}

		public String GetID()
		{
			return id;
		}

		public void SetType(String type)
		{
			// Okay ?
			if (type == null)
				throw new ArgumentNullException("type cannot be null");

			this.type = type;
		}

		public String GetType()
		{
			return type;
		}

		public void SetData(byte[] bytes)
		{
			// Okay ?
			if (bytes == null)
				throw new ArgumentNullException("bytes cannot be null");

			// The array is stored by reference, unlike in the copy constructor, so later changes
			// the caller makes to it show in this content.
			data = bytes;
		}

		public void SetData(String s)
		{
			// Okay ?
			if (s == null)
				throw new ArgumentNullException("s cannot be null");

			data = com.valmeza.rms.lib.Convert.ToByteArray(s);
		}

		public byte[] GetDataBytes()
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
			// Empty
			if (encoding == null)
			{
				this.encoding = null;
				return;
			}

			// Compared by value and case-sensitively, so only "base64" in lower case is accepted.
			if (encoding == ENCODING_BASE64)
			{
				this.encoding = ENCODING_BASE64;
				return;
			}
			else
			{
				throw new Exception("Encoding type " + encoding + " not supported");
			}
		}

		public String GetEncoding()
		{
			return encoding;
		}

		public void SetEncryption(String encryption, int keySize)
		{
			// Empty
			if (encryption == null)
			{
				this.encryption = null;
				return;
			}

			// Compared by value and case-sensitively, as in SetEncoding.
			if (encryption == ENCRYPTION_AES)
			{
				// Any size other than 128, 192 or 256 throws before either field is set, so the
				// previous settings stay in place.
				switch (keySize)
				{
					case 128 :
						encKeySize = keySize;
						break;
					case 192 :
						encKeySize = keySize;
						break;
					case 256 :
						encKeySize = keySize;
						break;
					default :
					{
						throw new Exception("Encryption type " + encryption + " with key size " + keySize + " not supported");
					}
				}

				this.encryption = ENCRYPTION_AES;
				return;
			}
			else
			{
				throw new Exception("Encryption type " + encryption + " not supported");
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
			owner = quavoriaMessage;
		}
	}
}
