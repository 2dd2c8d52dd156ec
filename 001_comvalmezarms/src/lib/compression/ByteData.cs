/*
 * Groups a bit pattern, its bit length and a frequency count.
 */
namespace com.valmeza.rms.lib.compression
{
	internal struct ByteData
	{
		public uint bits;
		public byte bitsLen;
		public uint frequency;
	}
}
