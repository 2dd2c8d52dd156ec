namespace com.valmeza.rms.lib.compression
{
	/**
	 * This is a data structure used by the Huffman class.
	 */
	struct ByteData
	{
		/// <summary>
		/// Per-byte-value entry: how often the byte occurs, its code bits and how many of those
		/// bits are used.
		/// </summary>
		public uint frequency;
		public uint bits;
		public byte bitsLen;
	}
}
