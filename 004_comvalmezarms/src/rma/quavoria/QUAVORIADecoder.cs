/*
 * Parses a received QUAVORIA byte stream by scanning for literal tag and attribute text rather
 * than using an XML parser. DecodeHeaders reads the version and the optional key digest from the
 * opening <quavoria> tag and rejects unsupported versions. Decode separately walks every <content>
 * element, undoing Base64 encoding, then AES encryption, then Huffman compression as its
 * attributes ask, and collects the results into a new message. SetBytes must come first; it clears
 * the header values so stale ones from an earlier stream are not reported.
 */
using System;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.lib.compression;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIADecoder
	{
		private byte []bytes;
		private String version;
		private String aesKeySha1;

		public QUAVORIADecoder()
		{

		}

		public void SetBytes(byte[] bytes)
		{
			if(bytes==null)
				throw new ArgumentException("bytes cannot be null");

			this.bytes=bytes;

			version=null;
			aesKeySha1=null;
		}
	
		public void DecodeHeaders()
		{
			version=null;
			aesKeySha1=null;

			int quavoriaStart;
			int quavoriaEnd;

			quavoriaStart=PatternSearch.IndexOf(bytes,0,bytes.Length,"<quavoria");
			// quavoriaEnd is moved past the '>' below so the bounds used for attribute lookups
			// cover the whole opening tag and nothing after it.
			quavoriaEnd=PatternSearch.IndexOf(bytes,quavoriaStart,bytes.Length,">");

			if(quavoriaStart!=-1 && quavoriaEnd!=-1)
			{
				quavoriaEnd++;
				version=PatternSearch.Between(bytes,quavoriaStart,quavoriaEnd,"version=\"","\"");
			}

			if(version==null)
				throw new QUAVORIAException("QUAVORIA version cannot be null");

			if(version!=QUAVORIAMessage.VERSION)
				throw new QUAVORIAException("QUAVORIA version not supported: "+version);

			// The key digest gets no null check, so a stream without it still passes header
			// decoding.
			aesKeySha1=PatternSearch.Between(bytes,quavoriaStart,quavoriaEnd,"aesKeySha1=\"","\"");
		}

		public String GetQuavoriaVersion()
		{
			return version;
		}

		public String GetQuavoriaAesKeySha1()
		{
			return aesKeySha1;
		}

		/// <summary>
		/// Works from the byte stream alone and does not consult version or aesKeySha1; the
		/// security argument is needed only when some content carries an encryption attribute.
		/// </summary>
		public QUAVORIAMessage Decode(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			QUAVORIAMessage quavoriaMessage=new QUAVORIAMessage();

			try
			{
				int contentStart;
				int contentEnd=-1;

				// Retrive <quavoria> tags
				contentStart=PatternSearch.IndexOf(bytes,0,bytes.Length,">");
				if(contentStart==-1)
				{
					throw new Exception("Unexpected end of data");
				}
				
				// Retrive <content> tags
				contentStart=PatternSearch.IndexOf(bytes,contentStart,bytes.Length,"<content");
				// Each pass handles one <content ...>payload</content> element, and the next
				// search starts at the previous closing tag, so elements are taken in stream
				// order.
				while(contentStart!=-1)
				{
					byte []content=null;

					String id=null;
					String type=null;
					String length=null;
					String encodeAtt=null;
					String encryptionAtt=null;
					String compressionAtt=null;

					if(contentStart!=-1)
					{
						try
						{
							// Find end tag
							contentEnd=PatternSearch.IndexOf(bytes,contentStart,bytes.Length,">");
							if(contentEnd==-1)throw new QUAVORIAException("Unexpected end of <content> tag");
							contentEnd++;
							
							// Retrive "id" attribute
							id=PatternSearch.Between(bytes,contentStart,contentEnd,"id=\"","\"");
							if(id==null)throw new QUAVORIAException("<content> tag is missing 'id' argument/value");

							// Retrive "type" attribute
							type=PatternSearch.Between(bytes,contentStart,contentEnd,"type=\"","\"");
							if(type==null)throw new QUAVORIAException("<content> tag is missing 'type' argument/value");

							// Retrive "length" attribute
							length=PatternSearch.Between(bytes,contentStart,contentEnd,"length=\"","\"");
							if(length==null)throw new QUAVORIAException("<content> tag is missing 'length' argument/value");

							// Retrive "encoding" attribute
							encodeAtt=PatternSearch.Between(bytes,contentStart,contentEnd,"encoding=\"","\"");
							
							// Retrive "encryption" attribute
							encryptionAtt=PatternSearch.Between(bytes,contentStart,contentEnd,"encryption=\"","\"");

							// Retrive "compression" attribute
							compressionAtt=PatternSearch.Between(bytes,contentStart,contentEnd,"compression=\"","\"");
							
							// The declared length lets the closing-tag search skip the payload.
							// With the tag ending at offset 50 and length="10", "</content>" is
							// searched from offset 60, so those ten bytes may themselves contain
							// that text. The payload copied runs from the tag end to the closing
							// tag found.
							int l=int.Parse(length);

							// Retrieve value
							contentStart=contentEnd;
							contentEnd=PatternSearch.IndexOf(bytes,contentStart+l,bytes.Length,"</content>");

							content=new byte[contentEnd-contentStart];
							Array.Copy(bytes,contentStart,content,0,contentEnd-contentStart);
						}
						catch(Exception e)
						{
							throw new Exception("Failed to analyze content: "+e.Message);
						}

						// --------------------------------------------------

						try
						{
							// Transforms are undone in a fixed order, Base64 first, then
							// decryption, then decompression; each stage wraps its failure with
							// the content's id and type.
							if(encodeAtt!=null)
							{
								if(encodeAtt==QUAVORIAContent.ENCODING_BASE64)
								{
									content=Base64.Decode(content);
								}
								else
								{
									throw new Exception("Unsupported encoding type: "+encodeAtt);
								}
							}
						}
						catch(Exception e)
						{
							throw new Exception("Failed to decode content id="+id+", type="+type+": "+e.Message);
						}

						// --------------------------------------------------

						try
						{
							if(encryptionAtt!=null)
							{
								// The attribute holds three colon-separated fields: the algorithm
								// name, then a key size and a length, both turned into integers by
								// Hex.Decode. The size selects the matching AES context, and the
								// length is passed to Aes.Decrypt.
								String []param=encryptionAtt.Split(new char[]{':'});

								String encryptionString=param[0];
								String encryptionKeySizeString=param[1];
								String encryptionLengthString=param[2];

								if(encryptionString!=QUAVORIAContent.ENCRYPTION_AES)
								{
									throw new Exception("Unsupported encryption type: "+encryptionAtt);
								}

								int encryptionKeySize=Hex.Decode(encryptionKeySizeString);
								int encryptionLength=Hex.Decode(encryptionLengthString);

								if(quavoriaAesSecurity==null)
								{
									throw new ArgumentNullException("quavoriaAesSecurity cannot be null");
								}

								content=Aes.Decrypt(quavoriaAesSecurity.GetContext(encryptionKeySize),content,encryptionLength);
							}
						}
						catch(Exception e)
						{
							throw new Exception("Failed to decrypt content id="+id+", type="+type+": "+e.Message);
						}

						// --------------------------------------------------

						try
						{
							if(compressionAtt!=null)
							{
								if(compressionAtt==QUAVORIAContent.COMPRESSION_HUF)
								{
									content=Huffman.Decompress(content);
								}
								else
								{
									throw new Exception("Unsupported compression type type: "+compressionAtt);
								}
							}
						}
						catch(Exception e)
						{
							throw new Exception("Failed to decompress content id="+id+", type="+type+", "+e.Message);
						}
					}
					
					// --------------------------------------------------

					QUAVORIAContent quavoriaContent=new QUAVORIAContent(content);

					quavoriaContent.SetID(id);
					quavoriaContent.SetType(type);

					quavoriaMessage.AddContent(quavoriaContent);

					contentStart=contentEnd;
					contentStart=PatternSearch.IndexOf(bytes,contentStart,bytes.Length,"<content");
				}

				// A closing </quavoria> must still follow the last content. Every failure above,
				// including QUAVORIAExceptions, surfaces as one QUAVORIAException prefixed
				// "QUAVORIA decode error, ".
				contentEnd=PatternSearch.IndexOf(bytes,contentEnd,bytes.Length,"</quavoria>");
				if(contentEnd==-1)throw new QUAVORIAException("Unexpected end of <quavoria> tag");
			}
			catch(Exception e)
			{
				throw new QUAVORIAException("QUAVORIA decode error, "+e.Message);
			}

			return quavoriaMessage;
		}
	}
}
