using System;
using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.lib.compression;
using com.valmeza.rms.rma.quavoria;

namespace com.valmeza.rms.rma.quavoria
{
	/// <summary>
	/// A class that decode a QUAVORIA message into a QUAVORIAMessage
	/// </summary> 
	public class QUAVORIADecoder
	{
		//  Fields
		//
		private byte[] bytes;
		private string version;
		private string aesKeySha1;

		//  Constructors
		//
		/// <summary>
		/// Class constructor
		/// </summary> 
		public QUAVORIADecoder()
		{
		}
		//  Methods
		//
		/// <summary>
		/// Sets the bytes representing a complete QUAVORIA message in XML format. This must be set before calling Decode()
		/// </summary> 
		public void SetBytes(byte[] bytes)
		{
			if(bytes == null)
				throw new ArgumentNullException("bytes cannot be null");
			
			// The array is kept, not copied, so the caller must not change it before decoding
			// ends. The header fields are reset so values from an earlier message are never
			// returned.
			this.bytes = bytes;
			version = null;
			aesKeySha1 = null;		
		}
		/// <summary>
		/// Analyze (not decode) headers. Then use GetQuavoriaVersion() and GetQuavoriaAesKeySha1() to access the result
		/// </summary> 
		public void DecodeHeaders()
		{
			version = null;
			aesKeySha1 = null;
			
			int tagBegin = PatternSearch.IndexOf(bytes, 0, bytes.Length, "<quavoria");
			// The '>' search starts at tagBegin, so the first '>' after "<quavoria" closes the
			// tag.
			int tagEnd = PatternSearch.IndexOf(bytes, tagBegin, bytes.Length, ">");
			
			if(tagBegin != -1 && tagEnd != -1)
			{
				tagEnd++;												// tagEnd actually points to '>' so we include it
				version = PatternSearch.Between(bytes, tagBegin, tagEnd, "version=\"", "\"");
			}
			
			if(version == null)
				throw new QUAVORIAException("QUAVORIA version cannot be null");
				
			// Only the exact string in QUAVORIAMessage.VERSION is accepted; any other version
			// throws, newer ones included.
			if(version != QUAVORIAMessage.VERSION)
				throw new QUAVORIAException("QUAVORIA version not supported: " + version);
				
			// OPTIONAL
			aesKeySha1 = PatternSearch.Between(bytes, tagBegin, tagEnd, "aesKeySha1=\"", "\"");
		}
		/// <summary>
		/// Returns version of QUAVORIA message
		/// </summary> 
		public string GetQuavoriaVersion()
		{
			return version;
		}
		/// <summary>
		/// Returns SHA1 hash from the AES key used to encrypt QUAVORIA message
		/// </summary> 
		public string GetQuavoriaAesKeySha1()
		{
			return aesKeySha1;
		}
		/// <summary>
		/// Decode a QUAVORIA message into a QUAVORIAMessage object
		/// </summary> 
		public QUAVORIAMessage Decode(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			// Every failure below becomes a QUAVORIAException with a "QUAVORIA decode error"
			// prefix. The inner catches add the failing stage and the content id, but keep only
			// the message text.
			QUAVORIAMessage quavoriaMessage = new QUAVORIAMessage();
				
			try
			{
				// Start at end of <quavoria ...> tag
				int pos = PatternSearch.IndexOf(bytes, 0, bytes.Length, ">");
				// The first '>' in the whole message is taken as the end of the <quavoria ...>
				// tag.
				if(pos == -1)
					throw new Exception("Unexpected end of data");

				// Find first <content ...> tag
				int contentStart = -1;
				pos = PatternSearch.IndexOf(bytes, pos, bytes.Length, "<content");
				// One pass per <content> tag. pos is at the tag start on entry and at its
				// "</content>" when the body ends.
				while(pos != -1)
				{
					// Content tag attributes
					string	id=null,
							type=null,
							encoding=null,
							encryption=null,
							compression=null,
							sLength; // must be a string because it can be null

					// Parse <content ...> tag
					byte[] data = null;
					try
					{
						contentStart = PatternSearch.IndexOf(bytes, pos, bytes.Length, ">");
						if(contentStart == -1)
							throw new QUAVORIAException("Unexpected end of <content> tag");
						contentStart++;											// tagEnd actually points to '>' so we include it

						id = PatternSearch.Between(bytes, pos, contentStart, "id=\"", "\"");
						if(id == null)
							throw new QUAVORIAException("<content> tag is missing 'id' argument/value");
						
						type = PatternSearch.Between(bytes, pos, contentStart, "type=\"", "\"");
						if(type == null)
							throw new QUAVORIAException("<content> tag is missing 'type' argument/value");
						
						sLength = PatternSearch.Between(bytes, pos, contentStart, "length=\"", "\"");
						if(sLength == null)
							throw new QUAVORIAException("<content> tag is missing 'length' argument/value");
						
						// Optional attributes
						encoding = PatternSearch.Between(bytes, pos, contentStart, "encoding=\"", "\"");
						encryption = PatternSearch.Between(bytes, pos, contentStart, "encryption=\"", "\"");
						compression = PatternSearch.Between(bytes, pos, contentStart, "compression=\"", "\"");
						// A non-numeric length makes Int32.Parse throw, which is reported as
						// "Failed to analyze content".
						int length = Int32.Parse(sLength);
						
						// Copy data
						pos = contentStart;
						// length lets the search for "</content>" skip the payload, so a payload
						// holding that text is not cut short. Example: tag ends at 40 and
						// length="10", so the search starts at 50 and the data is bytes 40..49.
						contentStart = PatternSearch.IndexOf(bytes, pos+length, bytes.Length, "</content>");
						data = new byte[contentStart - pos];
						Array.Copy(bytes, pos, data, 0, contentStart - pos);	
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to analyze content: " + ex.Message);
					}
					
					// Decode data
					try
					{
						// The stages run as decode, decrypt, decompress, the reverse of the
						// encoder's order. Both orders must change together or round trips break.
						if(encoding != null)
						{
							if(encoding == QUAVORIAContent.ENCODING_BASE64)
							{
								// Base64 decode
								data = Base64.Decode(data);
							}
							else
								throw new Exception("Unsupported encoding type: " + encoding);								
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to decode content id=" + id + ", type=" + type + ": " + ex.Message);
					}
					
					// Decrypt
					try
					{
						if(encryption != null)
						{
							// The format is "type:keySize:plainLength", with both numbers in hex.
							// Fewer than three parts throws an index error, which is reported as a
							// decrypt failure.
							string[] attribs = encryption.Split(':');
							string encryptionType = attribs[0];
							string encryptionKeySize = attribs[1];
							string encryptionLength = attribs[2];
								
							if(encryptionType != QUAVORIAContent.ENCRYPTION_AES)
								throw new Exception("Unsupported encryption type: " + encryption);				  				 		
							
							int keySize = Hex.Decode(encryptionKeySize);
							// plainLength is the byte count before encryption, as written by the
							// encoder.
							int plainLength = Hex.Decode(encryptionLength);
							// A null quavoriaAesSecurity only fails once an encrypted content is
							// reached.
							if(quavoriaAesSecurity == null)
								throw new ArgumentNullException("quavoriaAesSecurity cannot be null");
							data = Aes.Decrypt(quavoriaAesSecurity.GetContext(keySize), data, plainLength);
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to decrypt content id=" + id + ", type=" + type + ": " + ex.Message);
					}
					
					// Decompress
					try
					{
						if(compression != null)
						{
							if(compression == QUAVORIAContent.COMPRESSION_HUF)
							{
								data = Huffman.Decompress(data);
							}
							else
								throw new Exception("Unsupported compression type type: " + compression);								
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to decompress content id=" + id + ", type=" + type + ", " + ex.Message);
					}

					// Create a QUAVORIAContent object and add it to the QUAVORIAMessage
					QUAVORIAContent quavoriaContent = new QUAVORIAContent(data);
					quavoriaContent.SetID(id);
					quavoriaContent.SetType(type);
					// AddContent stores by id, so a later content with the same id replaces the
					// earlier one.
					quavoriaMessage.AddContent(quavoriaContent);
					
					// Search next content
					pos = contentStart;
					pos = PatternSearch.IndexOf(bytes, pos, bytes.Length, "<content");
				}
				// Skip end of </quavoria> tag
				contentStart = PatternSearch.IndexOf(bytes, contentStart, bytes.Length, "</quavoria>");
				// Fails when no "</quavoria>" follows the last content.
				if(contentStart == -1)
					throw new QUAVORIAException("Unexpected end of <quavoria> tag");					
			}
			catch(Exception ex)
			{
				throw new QUAVORIAException("QUAVORIA decode error, " + ex.Message);
			}
			return quavoriaMessage;
		}
	}
}
