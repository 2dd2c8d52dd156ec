/*
 * Wraps one AES key together with three AES contexts keyed from its bytes at 128, 192 and 256
 * bits, plus a Base64 SHA-1 digest of those bytes. Both key constructors build everything up
 * front, so GetContext is only a lookup afterwards. The copy constructor builds new key and
 * context objects from another instance's.
 */
using System;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security;
using com.valmeza.rms.lib.security.aes;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAAesSecurity
	{
		/// <summary>
		/// The key that the contexts and the hash were built from; GetKey returns this same object.
		/// </summary>
		private AesKey aesKey;
		/// <summary>
		/// Base64 text of the SHA-1 digest of the key bytes, fixed at construction.
		/// </summary>
		private string hash;
		
		private AesContext aesContext128;
		private AesContext aesContext192;
		private AesContext aesContext256;

		public QUAVORIAAesSecurity(AesKey aesKey)
		{
			if(aesKey == null)
			{
				throw new ArgumentNullException("aesKey cannot be null");
			}

			this.aesKey=aesKey;
            
            byte[] bytes=this.aesKey.GetBytes();
            
			// Create a separate Aes context for each key size
			aesContext128=new AesContext();
			aesContext192=new AesContext();
			aesContext256=new AesContext();
            
            Aes.SetKey(aesContext128,bytes,128);
            Aes.SetKey(aesContext192,bytes,192);
            Aes.SetKey(aesContext256,bytes,256);

            hash=sha1(bytes);
		}
		
		public QUAVORIAAesSecurity(string base64encodedKey)
		{
			if(base64encodedKey == null)
			{
				throw new ArgumentNullException("base64encodedKey cannot be null");
			}
			
			aesKey=new AesKey(base64encodedKey);

            byte[] bytes=this.aesKey.GetBytes();
            
			// Create a separate Aes context for each key size
			aesContext128=new AesContext();
			aesContext192=new AesContext();
			aesContext256=new AesContext();
            
            Aes.SetKey(aesContext128,bytes,128);
            Aes.SetKey(aesContext192,bytes,192);
            Aes.SetKey(aesContext256,bytes,256);
            
            hash=sha1(bytes);
		}
		
		public QUAVORIAAesSecurity(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			if(quavoriaAesSecurity == null)
			{
				throw new ArgumentNullException("quavoriaAesSecurity cannot be null");
			}

			aesKey=new AesKey(quavoriaAesSecurity.aesKey);
			
			aesContext128=new AesContext(quavoriaAesSecurity.aesContext128);
			aesContext192=new AesContext(quavoriaAesSecurity.aesContext192);
			aesContext256=new AesContext(quavoriaAesSecurity.aesContext256);

			hash=quavoriaAesSecurity.hash;
		}
		
		public AesKey GetKey()
		{
			return aesKey;
		}
		
		public string GetHash()
		{
			return hash;
		}
		
		/// <summary>
		/// Maps the bit count to its prebuilt context, so 192 returns the context set with 192
		/// bits; any other value, 0 included, throws.
		/// </summary>
		public AesContext GetContext(int keyBits)
		{
			switch(keyBits)
			{
				case 128:
					return aesContext128;
				case 192:
					return aesContext192;
				case 256:
					return aesContext256;
				default:
					throw new ArgumentException("keyBits must be 128, 192 or 256");
			}
		}
		
		/// <summary>
		/// Hashes the raw key bytes and returns the digest as Base64 text.
		/// </summary>
		private static string sha1(byte[] bytes)
		{
			return com.valmeza.rms.lib.Convert.ToString(Base64.Encode(Sha1.ComputeHash(bytes)));
		}
	}
}
