namespace com.valmeza.rms.lib.security.aes
{
	/// <summary>
	/// The key that Aes.SetKey gives one key size.
	/// </summary>
	public class AesContext
	{
		internal byte[] key;

		public AesContext()
		{
			key = new byte[0];
		}

		public AesContext(AesContext aesContext)
		{
			key = (byte[])aesContext.key.Clone();
		}
	}
}
