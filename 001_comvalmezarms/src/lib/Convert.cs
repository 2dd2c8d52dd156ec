using System.Text;

namespace com.valmeza.rms.lib
{
	/// <summary>
	/// Converts between strings and their UTF-8 bytes.
	/// </summary>
	public class Convert
	{
		public static byte[] ToByteArray(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		public static string ToString(byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
