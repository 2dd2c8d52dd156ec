namespace com.valmeza.rms.lib
{
	/// <summary>
	/// Upper-case hexadecimal text of numbers. Trimmed text has no leading zeros.
	/// </summary>
	public class Hex
	{
		public static string Encode(int value, bool trim)
		{
			return value.ToString(trim ? "X" : "X8");
		}

		public static string Encode(byte value, bool trim)
		{
			return value.ToString(trim ? "X" : "X2");
		}

		public static int Decode(string s)
		{
			return System.Convert.ToInt32(s, 16);
		}
	}
}
