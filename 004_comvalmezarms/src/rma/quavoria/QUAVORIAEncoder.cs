using System;
using System.IO;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.compression;
using com.valmeza.rms.lib.security.aes;

/**
 * Encodes a QUAVORIAMessage into a byte array for transmission over physical network.
 */
namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// Holds one message at a time; SetMessage must be called before Encode, which reads the field
	/// without a null check.
	/// </summary>
	public class QUAVORIAEncoder
	{
		private QUAVORIAMessage quavoriaMessage;

		/**
		 * An empty constructor.
		 */
		public QUAVORIAEncoder()
		{
		}

		/**
		 * Helper method to convert a string into a byte array
		 * and then writing those bytes to the passed MemoryStream.
		 * @param stream MemoryStream.
		 * @param data String to be converted to bytes.
		 */
		private void WriteToStream(MemoryStream stream, string data)
		{
			byte[] bytes =  com.valmeza.rms.lib.Convert.ToByteArray(data);
			stream.Write(bytes, 0, bytes.Length);
		}

		/**
		 * Helper method to grap the bytes in the regular byte array and write those bytes to
		 * the passed MemoryStream.
		 * @param stream MemoryStream.
		 * @param bytes Byte array with bytes to be written.
		 */
		private void WriteToStream(MemoryStream stream, byte[] bytes)
		{
			stream.Write(bytes,0,bytes.Length);
		}

		/**
		 * Grabs the message that should be encoded.
		 * @param quavoriaMessage
		 */
		public void SetMessage(QUAVORIAMessage quavoriaMessage)
		{
			if(quavoriaMessage == null)
				throw new ArgumentNullException("quavoriaMessage cannot be null");
			this.quavoriaMessage = quavoriaMessage;
		}

		/**
		 * This method encodes the QUAVORIAMessage into a byte array.
		 * @return Returns the encoded QUAVORIAMessage in a byte array.
		 * @throws QUAVORIAException If there are any errors encoding the Message.
		 */
		public byte[] Encode(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			MemoryStream bos = new MemoryStream();

			try
			{
				//append the start tag
				string quavoriaTag = " version=\"" + QUAVORIAMessage.GetVersion() + "\"";
				// The key hash goes in the start tag only when a security object is passed, so a
				// decoder can tell which key encrypted the contents.
				if(quavoriaAesSecurity != null)
					quavoriaTag += " aesKeySha1=\"" + quavoriaAesSecurity.GetHash() + "\"";
				WriteToStream(bos, "<quavoria" + quavoriaTag + ">\n");

				//loop through all contents and add them
				System.Collections.IDictionaryEnumerator contents = quavoriaMessage.GetContents();
				while(contents.MoveNext())
				{
					// Contents are written in Hashtable enumeration order, which is not the order
					// they were added.
					QUAVORIAContent content = (QUAVORIAContent)contents.Value;
					byte[] data = content.GetDataBytes();

					string contentTag = " id=\"" + content.GetID() + "\"";
					// This is QUAVORIAContent's own GetType, not Object.GetType; with a method hiding
					// the inherited one, the tag would hold a runtime type name instead.
					contentTag += " type=\"" + content.GetType() + "\"";

					string encoding = null;

					//compress data if compression is wanted
					try
					{
						// Compression is always tried for every content, whatever the content asks
						// for.
						byte[] compressed = Huffman.Compress(data);
						// Compressed output that is not smaller is dropped, and then no
						// compression attribute is written, so the tag matches the bytes.
						if(compressed.Length < data.Length) //don't increase the size here
						{
							data = compressed;
							contentTag += " compression=\"" + QUAVORIAContent.COMPRESSION_HUF + "\"";
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to compress content " +
							"id=" + content.GetID() + ", type=" + content.GetType() + " " + ex.Message);
					}

					//encrypt data if encryption is wanted
					try
					{
						encoding = content.GetEncryption();
						if(encoding != null && encoding == QUAVORIAContent.ENCRYPTION_AES)
						{
							if(quavoriaAesSecurity == null)
								throw new System.ArgumentNullException("quavoriaAesSecurity cannot be null");
							// The stated length is the plain length after compression and before
							// encryption, which padding may change; both numbers are written in
							// hex.
							contentTag +=
								" encryption=\"" + QUAVORIAContent.ENCRYPTION_AES +
								":" + Hex.Encode(content.GetEncryptionKeySize(), true) +
								":" + Hex.Encode(data.Length, true) + "\"";
							// Order matters: compress, then encrypt, then base64. Compressing
							// ciphertext gains little, and base64 must be last so the bytes stay
							// text.
							data = Aes.Encrypt(quavoriaAesSecurity.GetContext(content.GetEncryptionKeySize()), data);
						
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to encrypt content " +
							"id=" + content.GetID() + ", type=" + content.GetType() + " " + ex.Message);
					}
					
					//encode data if encoding is wanted
					try
					{
						encoding = content.GetEncoding();
						if(encoding != null && encoding == QUAVORIAContent.ENCODING_BASE64)
						{
							contentTag += " encoding=\"" + QUAVORIAContent.ENCODING_BASE64 + "\"";
							data = Base64.Encode(data);
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to encode content " +
							"id=" + content.GetID() + ", type=" + content.GetType() + " " + ex.Message);
					}

					//append the content tag
					WriteToStream(bos, "<content" + contentTag + " length=\"" + data.Length + "\">");
					//append the data
					WriteToStream(bos, data);
					//append the content end tag
					WriteToStream(bos, "</content>\n");
				}

				//append the end tag
				WriteToStream(bos, "</quavoria>");
			}
			catch(Exception ex)
			{
				//oh no! something went wrong
				throw new QUAVORIAException("QUAVORIA encode error: " + ex.Message);
			}

			//return the bytes that represent the QUAVORIA message
			return bos.ToArray();
		}
	}
}
