using System;
using System.IO;
using System.Collections;
using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.lib.compression;

namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// Encoder class that turns a QUAVORIAMessage into a byteArray
	/// </summary> 
	public class QUAVORIAEncoder
	{
		//  Fields
		//
		private QUAVORIAMessage quavoriaMessage;

		//  Constructors
		//
		public QUAVORIAEncoder()
		{
		}
		//  Methods
		//
		private void WriteToStream(MemoryStream stream, string data)
		{
			byte[] encoded = com.valmeza.rms.lib.Convert.ToByteArray(data);
			stream.Write(encoded, 0, encoded.Length);
		}
		private void WriteToStream(MemoryStream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
		/// <summary>
		/// must be called prior to Encode()
		/// </summary> 
		public void SetMessage(QUAVORIAMessage quavoriaMessage)
		{
			if(quavoriaMessage == null)
				throw new ArgumentNullException("quavoriaMessage cannot be null");
			this.quavoriaMessage = quavoriaMessage;
		}
		/// <summary>
		/// Encodes the message into the QUAVORIA format. The gateway will response with an encrypted QUAVORIA message where 
		/// the AES key is encrypted with the public key. This is the only thing required to exchange secure messages.
		/// Set quavoriaAesSecurity to null if no security required.
		/// </summary> 
		public byte[] Encode(QUAVORIAAesSecurity quavoriaAesSecurity)
		{	
			// The whole message is built in memory and returned only after the closing tag is
			// written.
			MemoryStream memoryStream = new MemoryStream();
				
			try
			{				
				// Prepare <quavoria ...> tag
				string quavoriaTag = " version=\"" + QUAVORIAMessage.GetVersion() + "\"";
				
				// Add security header
				if(quavoriaAesSecurity != null)
				{
					// Check if any of the contents use encryption
					bool needsAes = false;
					// aesKeySha1 goes into the header only when security is given and at least one
					// content asks for AES. The loop stops at the first one.
					IDictionaryEnumerator contents = quavoriaMessage.GetContents();
					while(!needsAes && contents.MoveNext())
					{
						QUAVORIAContent quavoriaContent = (QUAVORIAContent)contents.Value;
						needsAes = QUAVORIAContent.ENCRYPTION_AES == quavoriaContent.GetEncryption();
					}

					// Start negotiation if needed
					if(needsAes)
					{
						quavoriaTag += " aesKeySha1=\"" + quavoriaAesSecurity.GetHash() + "\"";
					}
				}
	
				// Start QUAVORIA message with <quavoria ...>
				WriteToStream(memoryStream, "<quavoria" + quavoriaTag + ">\n");

				// Add content bytes								
				IDictionaryEnumerator contents2 = quavoriaMessage.GetContents();
				// Hashtable enumeration order is not insertion order, so contents may be written
				// in any order.
				while(contents2.MoveNext())
				{
					QUAVORIAContent quavoriaContent = (QUAVORIAContent)contents2.Value;
					
					// Prepare bytes
					byte[] bytes = quavoriaContent.GetDataBytes();

					// Prepare <content ...> tag
					string contentTag = " id=\"" + quavoriaContent.GetID() + "\"";
					contentTag += " type=\"" + quavoriaContent.GetType() + "\"";
		
					// Compress
					string encoding = null;
					try
					{
						encoding = quavoriaContent.GetCompression();
						if(encoding != null && encoding == QUAVORIAContent.COMPRESSION_HUF)
						{
							byte[] encoded = Huffman.Compress(bytes);
							// The compressed form is kept only when it is strictly smaller. The
							// attribute is written only then, so the decoder decompresses only
							// what was compressed.
							if(encoded.Length < bytes.Length) 
							{
								bytes = encoded;
								contentTag += " compression=\"" + QUAVORIAContent.COMPRESSION_HUF + "\"";
							}
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to compress content id=" + quavoriaContent.GetID() + ", type=" + quavoriaContent.GetType() + " " + ex.Message);
					}
				
					// Encrypt
					try
					{
						encoding = quavoriaContent.GetEncryption();
						if(encoding != null && encoding == QUAVORIAContent.ENCRYPTION_AES)
						{
							if(quavoriaAesSecurity == null)
								throw new ArgumentNullException("quavoriaAesSecurity cannot be null");
							// The length is taken before encryption, so the decoder gets the plain
							// size back. Key size and length are written in hex.
							contentTag += " encryption=\"" + QUAVORIAContent.ENCRYPTION_AES + ":" + Hex.Encode(quavoriaContent.GetEncryptionKeySize(), true) + ":" + Hex.Encode(bytes.Length, true) + "\"";
							bytes = Aes.Encrypt(quavoriaAesSecurity.GetContext(quavoriaContent.GetEncryptionKeySize()), bytes);
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to encrypt content id=" + quavoriaContent.GetID() + ", type=" + quavoriaContent.GetType() + " " + ex.Message);
					}

					// Encode
					try
					{
						encoding = quavoriaContent.GetEncoding();
						// Base64 runs last, so it wraps the encrypted or compressed bytes, and the
						// decoder undoes it first.
						if(encoding != null && encoding == QUAVORIAContent.ENCODING_BASE64)
						{
							contentTag += " encoding=\"" + QUAVORIAContent.ENCODING_BASE64 + "\"";
							bytes = Base64.Encode(bytes);
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to encode content id=" + quavoriaContent.GetID() + ", type=" + quavoriaContent.GetType() + " " + ex.Message);
					}

					// Write <tag ...> contents </content>
					WriteToStream(memoryStream, "<content" + contentTag + " length=\""+ bytes.Length + "\">");
					WriteToStream(memoryStream, bytes);
					WriteToStream(memoryStream, "</content>\n");
				}
				WriteToStream(memoryStream, "</quavoria>");
			}
			catch(Exception ex)
			{
				// Any stage failure becomes a QUAVORIAException. The stage and content id are in
				// the message.
				throw new QUAVORIAException("QUAVORIA encode error: " + ex.Message);
			}	
			
			// Return the final result
			return memoryStream.ToArray();
		}
	}
}
