/*
 * Keeps one AES key ready for use at three key sizes: each constructor that takes a key sets up a
 * 128-, 192- and 256-bit context from the same key bytes, and records the Base64 text of the SHA-1
 * hash of those bytes. Callers pick a context with GetContext by the size that a content asks for.
 */
using System;
using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security.aes;
using com.valmeza.rms.lib.security;

namespace com.valmeza.rms.rma.quavoria
{
	public class QUAVORIAAesSecurity
	{
		private AesKey aesKey;
		private string hash;
		private AesContext aesContext128, aesContext192, aesContext256;

		public QUAVORIAAesSecurity(AesKey aesKey)
		{
			if (aesKey == null)
				throw new ArgumentNullException("aesKey cannot be null");

			this.aesKey = aesKey;
			byte[] key = this.aesKey.GetBytes();

			aesContext128 = new AesContext();
			aesContext192 = new AesContext();
			aesContext256 = new AesContext();
			Aes.SetKey(aesContext128, key, 128);
			Aes.SetKey(aesContext192, key, 192);
			Aes.SetKey(aesContext256, key, 256);

			// The hash is taken over the raw key bytes, so two instances built from equal keys
			// report equal hashes.
			hash = com.valmeza.rms.lib.Convert.ToString(Base64.Encode(Sha1.ComputeHash(key)));
		}

		public QUAVORIAAesSecurity(string base64encodedKey)
		{
			if (base64encodedKey == null)
				throw new ArgumentNullException("base64encodedKey cannot be null");

			aesKey = new AesKey(base64encodedKey);

			byte[] key = this.aesKey.GetBytes();

			aesContext128 = new AesContext();
			aesContext192 = new AesContext();
			aesContext256 = new AesContext();
			Aes.SetKey(aesContext128, key, 128);
			Aes.SetKey(aesContext192, key, 192);
			Aes.SetKey(aesContext256, key, 256);

			hash = com.valmeza.rms.lib.Convert.ToString(Base64.Encode(Sha1.ComputeHash(key)));
		}

		public QUAVORIAAesSecurity(QUAVORIAAesSecurity quavoriaAesSecurity)
		{
			if (quavoriaAesSecurity == null)
				throw new ArgumentNullException("quavoriaAesSecurity cannot be null");

			// Uses the AesKey and AesContext copy constructors instead of taking the other
			// instance's references, and reuses the hash without computing it again.
			aesKey = new AesKey(quavoriaAesSecurity.aesKey);

			aesContext128 = new AesContext(quavoriaAesSecurity.aesContext128);
			aesContext192 = new AesContext(quavoriaAesSecurity.aesContext192);
			aesContext256 = new AesContext(quavoriaAesSecurity.aesContext256);

			hash = quavoriaAesSecurity.hash;
		}

		public AesKey GetKey()
		{
			return aesKey;
		}

		public string GetHash()
		{
			return hash;
		}

		public AesContext GetContext(int keyBits)
		{
			// Only the three sizes set up in the constructors are valid; for example, 192 returns
			// the 192-bit context and 512 throws ArgumentException.
			switch (keyBits)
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
	}
}
