namespace com.valmeza.rms.lib.security.aes
{
	/// <summary>
	/// The raw bytes of an AES key. Its string form is the Base64 of those bytes.
	/// </summary>
	public class AesKey
	{
		private byte[] bytes;

		public AesKey(string base64encodedKey)
		{
			bytes = Base64.Decode(base64encodedKey);
		}

		public AesKey(byte[] bytes)
		{
			this.bytes = (byte[])bytes.Clone();
		}

		public AesKey(AesKey aesKey)
		{
			bytes = (byte[])aesKey.bytes.Clone();
		}

		public byte[] GetBytes()
		{
			return bytes;
		}

		public override string ToString()
		{
			return System.Convert.ToBase64String(bytes);
		}
	}
}
