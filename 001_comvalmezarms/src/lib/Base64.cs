namespace com.valmeza.rms.lib
{
	/// <summary>
	/// Base64 encoding of bytes into base64 text bytes, with no line breaks, and back.
	/// </summary>
	public class Base64
	{
		public static byte[] Encode(byte[] bytes)
		{
			return Convert.ToByteArray(System.Convert.ToBase64String(bytes));
		}

		public static byte[] Decode(byte[] bytes)
		{
			return Decode(Convert.ToString(bytes));
		}

		public static byte[] Decode(string s)
		{
			return System.Convert.FromBase64String(s);
		}
	}
}
