/*
 * Wraps one AES key with three ready-made cipher contexts, one for each supported key size, all
 * set up from the same key bytes, plus a Base64 SHA-1 digest of those bytes. The two key-taking
 * constructors do identical setup. The copy constructor duplicates the key and contexts instead of
 * recomputing them. The decoder asks GetContext for the context that matches an incoming content's
 * key size.
 */
using System;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security;
using com.valmeza.rms.lib.security.aes;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAAesSecurity
	{
		private AesKey aesKey;
		private String hash;

		private AesContext aesContext128;
		private AesContext aesContext192;
		private AesContext aesContext256;

		public QUAVORIAAesSecurity(AesKey aesKey)
		{
			if(aesKey==null)
				throw new ArgumentNullException("aesKey cannot be null");

			this.aesKey=aesKey;

			byte []aesKeyBytes=this.aesKey.GetBytes();
			
			aesContext128=new AesContext();
			aesContext192=new AesContext();
			aesContext256=new AesContext();

			Aes.SetKey(aesContext128,aesKeyBytes,128);
			Aes.SetKey(aesContext192,aesKeyBytes,192);
			Aes.SetKey(aesContext256,aesKeyBytes,256);

			// Digest of the raw key bytes, Base64-encoded and handed out by GetHash.
			this.hash=com.valmeza.rms.lib.Convert.ToString(Base64.Encode(Sha1.ComputeHash(aesKeyBytes)));
		}

		public QUAVORIAAesSecurity(String base64encodedKey)
		{
			if(base64encodedKey==null)
				throw new ArgumentNullException("base64encodedKey cannot be null");

			aesKey=new AesKey(base64encodedKey);

			byte []aesKeyBytes=aesKey.GetBytes();

			aesContext128=new AesContext();
			aesContext192=new AesContext();
			aesContext256=new AesContext();

			Aes.SetKey(aesContext128,aesKeyBytes,128);
			Aes.SetKey(aesContext192,aesKeyBytes,192);
			Aes.SetKey(aesContext256,aesKeyBytes,256);

			this.hash=com.valmeza.rms.lib.Convert.ToString(Base64.Encode(Sha1.ComputeHash(aesKeyBytes)));
		}

		public QUAVORIAAesSecurity(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			if(quavoriaAesSecurity==null)
				throw new ArgumentNullException("quavoriaAesSecurity cannot be null");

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

		public String GetHash()
		{
			return hash;
		}

		/// <summary>
		/// Any size other than 128, 192 or 256 throws; the decoder reports this as a decrypt
		/// failure for that content.
		/// </summary>
		public AesContext GetContext(int keyBits)
		{
			switch(keyBits)
			{
				case 128:return aesContext128;
				case 192:return aesContext192;
				case 256:return aesContext256;
				default:
					throw new ArgumentException("keyBits must be 128, 192 or 256");
			}
		}
	}
}
