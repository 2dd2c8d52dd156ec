using System;
using System.Security.Cryptography;

namespace com.valmeza.rms.lib.security
{
	public class Sha1
	{
		public Sha1()
		{
		}

		/// <summary>
		/// Returns the 20-byte SHA-1 digest of the bytes.
		/// </summary>
		public static byte[] ComputeHash(byte[] bytes)
		{
			if(bytes == null)
				throw new ArgumentNullException("bytes cannot be null");

			using(SHA1 sha1 = SHA1.Create())
				return sha1.ComputeHash(bytes);
		}
	}
}
