using System;

namespace com.valmeza.rms.lib
{
	public class Time
	{
		/// <summary>
		/// Returns the current time as an HTTP date (RFC 1123, GMT).
		/// </summary>
		public static string ToGMTString()
		{
			return DateTime.UtcNow.ToString("r");
		}
	}
}
