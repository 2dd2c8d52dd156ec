/*
 * Describes one piece of a message: an id, a type label, the raw data bytes, and optional
 * encoding, compression and AES encryption settings. Each setter validates its input. The
 * encoding, compression and encryption setters each accept one named value, matched
 * case-insensitively, or null to clear it. When the content belongs to a QUAVORIAMessage, SetID
 * removes it from the owner under its old id and adds it back under the new one, so the owner
 * keeps finding it by its current id. Compression defaults to huf, while encoding and encryption
 * start out null.
 */
using System;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAContent
	{
        public static string ID_DEFAULT="default";
        
        public static string TYPE_TEXT="text";
        public static string TYPE_BINARY="binary";
        
        public static string ENCODING_BASE64="base64";

		public static string ENCRYPTION_AES="aes";
		
		public static int AES_KEY_128=128;
		public static int AES_KEY_192=192;
		public static int AES_KEY_256=256;
		
        public static string COMPRESSION_HUF="huf";

		/// <summary>
		/// The message this content is registered in, or null; every constructor starts it at null,
		/// the copy constructor included.
		/// </summary>
		protected QUAVORIAMessage owner;
		
        private string id;
        private string type;
        private byte[] data;
        
        private string encoding;
        /// <summary>
        /// Compression is on by default; SetCompression(null) turns it off.
        /// </summary>
        private string compression=QUAVORIAContent.COMPRESSION_HUF;
        private string encryption;
		/// <summary>
		/// Zero whenever encryption is null, otherwise 128, 192 or 256.
		/// </summary>
		private int encKeySize;

		public QUAVORIAContent()
		{
			owner=null;
            id=QUAVORIAContent.ID_DEFAULT;
            type=QUAVORIAContent.TYPE_TEXT;
            data=new byte[0];
		}

        /// <summary>
        /// The fields are still null here, so SetID takes its plain first-assignment branch.
        /// </summary>
        public QUAVORIAContent(string id,string type,byte[] bytes)
        {
			owner=null;
            
            SetID(id);
            SetType(type);
            SetData(bytes);
        }

        public QUAVORIAContent(string id,string type,string data)
        {
			owner=null;

            SetID(id);
            SetType(type);
            SetData(data);
        }

        /// <summary>
        /// Content built from raw bytes is labelled binary rather than text.
        /// </summary>
        public QUAVORIAContent(byte[] bytes)
        {
			owner=null;

            this.id=QUAVORIAContent.ID_DEFAULT;
            this.type=QUAVORIAContent.TYPE_BINARY;
            
            SetData(bytes);
        }

        public QUAVORIAContent(string s)
        {
			owner=null;

            this.id=QUAVORIAContent.ID_DEFAULT;
            this.type=QUAVORIAContent.TYPE_TEXT;
            
            if(s == null)
            {
                throw new ArgumentNullException("s cannot be null");
            }

            this.data=com.valmeza.rms.lib.Convert.ToByteArray(s);
        }
        
        public QUAVORIAContent(QUAVORIAContent quavoriaContent)
        {
            if(quavoriaContent == null)
            {
                throw new ArgumentNullException("quavoriaContent cannot be null");
            }
			
			owner=null;

            this.id=quavoriaContent.id;
            this.type=quavoriaContent.type;
            // Copies the data into a new array so the two contents do not share bytes.
            this.data=new byte[quavoriaContent.data.Length];
            
            Array.Copy(quavoriaContent.data,0,this.data,0,this.data.Length);

            this.encoding=quavoriaContent.encoding;
            this.compression=quavoriaContent.compression;
            this.encryption=quavoriaContent.encryption;
            this.encKeySize=quavoriaContent.encKeySize;
        }
        
        public void SetID(string id)
        {
            if(id == null)
            {
                throw new ArgumentNullException("id cannot be null");
            }

			// The id is null only during construction, before any owner can be set.
			if(this.id != null)
			{
	             // Setting the same id again changes nothing and does not touch the owner.
	             if(this.id != id)
	            {
					if(owner == null)
					{
	                    this.id=id;
					}
					else
					{
						QUAVORIAMessage message=owner;
							
						// The order is critical, this will
						// reset the owner of this content,
						// so we need to preserve the owner first
						owner.RemoveContent(this.id);
							
	                    this.id=id;
						// Re-adding after the rename files the content under its new id in the
						// same message.
						message.AddContent(this);
					}
	            }
			}
			else
			{
				this.id=id;
			}
        }
        
        public string GetID()
        {
            return id;
        }

        public void SetType(string type)
        {
            if(type == null)
            {
                throw new ArgumentNullException("type cannot be null");
            }

            this.type=type;
        }

        public string GetType()
        {
            return type;
        }

        public void SetData(byte[] bytes)
        {
            if(bytes == null)
            {
                throw new ArgumentNullException("bytes cannot be null");
            }
            
            // Stores the array reference rather than a copy, so later changes to the caller's
            // array show through.
            this.data=bytes;
        }

        public void SetData(string s)
        {
            if(s == null)
            {
                throw new ArgumentNullException("s cannot be null");
            }

            this.data=com.valmeza.rms.lib.Convert.ToByteArray(s);
        }

        public byte[] GetDataBytes()
        {
            return data;
        }
        
        /// <summary>
        /// Converts with the library's Convert helper, the same one the string constructors and
        /// SetData(string) use to produce the bytes.
        /// </summary>
        public string GetDataString()
        {
            return com.valmeza.rms.lib.Convert.ToString(data);
        }

        public int GetDataSize()
        {
            return data.Length;
        }

        public void SetEncoding(string encoding)
        {
            if(encoding == null)
            {
                this.encoding=null;
            }
            else if(encoding.ToLower() == ENCODING_BASE64)
            {
                this.encoding=QUAVORIAContent.ENCODING_BASE64;
            }
            else
            {
                // Anything else throws, as an ArgumentNullException that carries the unsupported
                // name.
                throw new ArgumentNullException("Encoding type "+encoding+" not supported");
            }
        }

        public string GetEncoding()
        {
            return encoding;
        }

        public void SetCompression(string compression)
        {
            if(compression == null)
            {
                this.compression=null;
            }
            else if(compression.ToLower() == QUAVORIAContent.COMPRESSION_HUF)
            {
                this.compression=QUAVORIAContent.COMPRESSION_HUF;
            }
            else
            {
                throw new ArgumentNullException("Compression type "+compression+" not supported");
            }
        }

        public string GetCompression()
        {
            return compression;
        }

		public void SetEncryption(string encryption,int keySize)
        {
            // Null clears both fields and returns the key size to zero.
            if(encryption == null)
            {
                this.encryption=null;
                this.encKeySize=0;
            }
            else if(encryption.ToLower() == ENCRYPTION_AES)
            {
            	// Only 128, 192 and 256 are accepted, matching the contexts that QUAVORIAAesSecurity
            	// prepares.
            	switch(keySize)
            	{
            		case 128:
						this.encKeySize=keySize;
						break;
					case 192:
						this.encKeySize=keySize;
						break;
					case 256:
						this.encKeySize=keySize;
						break;
					default:
		                // An unsupported size throws before any field changes, so the previous
		                // encryption setting survives.
		                throw new ArgumentNullException("Encryption type "+encryption+" with key size "+keySize+" not supported");
            	}

                this.encryption=QUAVORIAContent.ENCRYPTION_AES;
            }
            else
            {
                throw new ArgumentNullException("Encryption type "+encryption+" not supported");
            }
        }

        public string GetEncryption()
        {
            return encryption;
        }
        
		public int GetEncryptionKeySize()
		{
			return encKeySize;
		}
		
		/// <summary>
		/// Only stores the reference; the message itself is not updated here.
		/// </summary>
		public void SetOwner(QUAVORIAMessage quavoriaMessage)
		{
			owner=quavoriaMessage;
		}
	}
}
