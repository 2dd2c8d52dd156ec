using System;
using System.Security.Cryptography;

namespace com.valmeza.rms.lib.security.aes
{
	/// <summary>
	/// AES in ECB mode. Data is zero-padded to whole 16-byte blocks, so a decrypt is told the plain length.
	/// </summary>
	public class Aes
	{
		/// <summary>
		/// The context uses the leading bits/8 bytes of the key.
		/// </summary>
		public static void SetKey(AesContext aesContext, byte[] key, int bits)
		{
			aesContext.key = new byte[bits / 8];
			Array.Copy(key, aesContext.key, aesContext.key.Length);
		}

		public static byte[] Encrypt(AesContext aesContext, byte[] bytes)
		{
			byte[] padded = new byte[(bytes.Length + 15) / 16 * 16];
			Array.Copy(bytes, padded, bytes.Length);

			using(SymmetricAlgorithm cipher = CreateCipher(aesContext))
			using(ICryptoTransform transform = cipher.CreateEncryptor())
				return transform.TransformFinalBlock(padded, 0, padded.Length);
		}

		public static byte[] Decrypt(AesContext aesContext, byte[] bytes, int length)
		{
			byte[] plain;
			using(SymmetricAlgorithm cipher = CreateCipher(aesContext))
			using(ICryptoTransform transform = cipher.CreateDecryptor())
				plain = transform.TransformFinalBlock(bytes, 0, bytes.Length);

			byte[] result = new byte[length];
			Array.Copy(plain, result, length);
			return result;
		}

		private static SymmetricAlgorithm CreateCipher(AesContext aesContext)
		{
			SymmetricAlgorithm cipher = System.Security.Cryptography.Aes.Create();
			cipher.Mode = CipherMode.ECB;
			cipher.Padding = PaddingMode.None;
			cipher.Key = aesContext.key;
			return cipher;
		}
	}
}
