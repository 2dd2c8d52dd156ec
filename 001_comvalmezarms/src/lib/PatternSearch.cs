using System;
using System.Text;

namespace com.valmeza.rms.lib
{
	/// <summary>
	/// Searches text patterns in a range [start, end) of a byte array. A start of -1, left by an
	/// earlier search that found nothing, counts as 0.
	/// </summary>
	public class PatternSearch
	{
		/// <summary>
		/// Returns the index of the first match of pattern in [start, end), or -1.
		/// </summary>
		public static int IndexOf(byte[] bytes, int start, int end, string pattern)
		{
			byte[] search = Convert.ToByteArray(pattern);
			end = Math.Min(end, bytes.Length);

			for(int i = Math.Max(start, 0); i + search.Length <= end; i++)
			{
				int matched = 0;
				while(matched < search.Length && bytes[i + matched] == search[matched])
					matched++;
				if(matched == search.Length)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns the text between the first begin pattern and the next end pattern in [start, end), or null.
		/// </summary>
		public static string Between(byte[] bytes, int start, int end, string beginPattern, string endPattern)
		{
			int begin = IndexOf(bytes, start, end, beginPattern);
			if(begin == -1)
				return null;

			begin += Convert.ToByteArray(beginPattern).Length;
			int stop = IndexOf(bytes, begin, end, endPattern);
			if(stop == -1)
				return null;

			return Encoding.UTF8.GetString(bytes, begin, stop - begin);
		}
	}
}
