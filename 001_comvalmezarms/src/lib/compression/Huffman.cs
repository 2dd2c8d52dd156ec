using System;
using System.IO;
using System.Collections;

namespace com.valmeza.rms.lib.compression {
	
	// this is just a simple struct to make passing a couple of values and buffers
	// around consistently throughout the Huffman coding code
	//
	internal struct MemBuff {
		/// <summary>
		/// MemBuff is a struct, so methods take it by ref. Changes to offs and len would otherwise
		/// be lost to the caller.
		/// </summary>
		public byte[] bytes;
		public int offs;
		public int len;

		public MemBuff(int capacity) {
			bytes = new byte[capacity];
			offs = 0;
			len = 0;
		}
		
		public void Reset() {
			offs = 0;
			len = 0;
		}
	}
    
	// this class is used internally to build a huffman tree
	// most users will not need to refer to this class when using
	//  the huffman class
	//
	internal class HuffmanNode : IComparable {
        
		public uint  weight;
		public byte  data;
		public HuffmanNode left;
		public HuffmanNode right;

		public HuffmanNode(byte data, uint frequency) {
			weight = frequency;
			this.data = data;
			left = null;
			right = null;
		}

		public HuffmanNode (HuffmanNode left, HuffmanNode right) 
		{
			// An internal node's weight is the sum of its children's weights. Its data is unused,
			// because only leaves carry byte values.
			weight = left.weight + right.weight;
			data = 0x00;
			this.left = left;
			this.right = right;
		}

		/// <summary>
		/// This is a shallow copy: the children are shared with the original node.
		/// </summary>
		public HuffmanNode(HuffmanNode node) {
			weight = node.weight;
			data = node.data;
			left = node.left;
			right = node.right;
		}

		public int CompareTo(object obj) {
			if (obj is HuffmanNode) {
				return (int)(weight - ((HuffmanNode)obj).weight);
			}
			return -1;
		}
	}
    
	// this class is used by most user code to Compress and uncompress streams
	//  using the Huffman algorithm
	//
	/// <summary>
	/// The Huffman class encodes and decodes data with Huffman coding. The compressed stream holds a
	/// header, the original length, the count of unique byte values and a frequency table, from which
	/// the decoder rebuilds the same binary tree that was used for encoding.
	/// </summary>
	public class Huffman {

		public Huffman() {}
        
		// internal use only.  This method walks the binary tree recursively,
		// tracing the huffman bit sequence, and storing the bits and the
		// length of bits for each leaf byte value.
		//
		private static void ComputeBits(HuffmanNode node, ref ByteData[] byteData, uint bits, int bitsLen) {
			if (node.left != null) {
				// Codes are left-aligned in a uint: the first bit of the path sits in bit 31. A
				// left branch is 1 and a right branch is 0, which matches DecompressBits. For
				// example, left then right gives bits 0x80000000 and bitsLen 2.
				ComputeBits(node.left, ref byteData, bits | (uint)(0x01 << (byte)(31 - bitsLen)), bitsLen + 1);
				ComputeBits(node.right, ref byteData, bits, bitsLen + 1);
			}
			else {
				byteData[node.data].bits = bits;
				byteData[node.data].bitsLen = (byte)bitsLen;
			}
		}
        
		// internal use only.  Used by Decompress to unpack compressed data
		//
		private static void DecompressBits(HuffmanNode topNode, ref MemBuff inBuff, Stream inStream, Stream outStream, uint originalSourceLength) {
			HuffmanNode currentNode = topNode;
			MemBuff outBuff = new MemBuff(2048);
			uint count = 0;
			int nv = 0;
			// Starting at 7 means the first byte is read from bit 6 downward, skipping the leading
			// marker bit that CompressBytes writes. Later bytes are read from bit 7 because off is
			// reset to 8.
			byte off = 7;
			
			// Check to see if the source data was a single repeated byte value.
			//  If so we don't need to bother looping
			if (currentNode != null && currentNode.left == null && currentNode.right == null) {
				// A tree with one leaf has a 0-bit code, so the bit stream holds only the marker
				// bit. The output is rebuilt from the stored length alone.
				for(uint i=0; i<originalSourceLength; i++) {
					outStream.WriteByte((byte)(currentNode.data & 0xFF));
				}
				currentNode = null;
			}
            
			while (currentNode != null) {
				if (off > 0) {
					nv = (inBuff.bytes[inBuff.offs] >> (--off)) & 0x01;
				} else {
					inBuff.offs += 1;
					off = 8;
					// When the buffer is used up, the next block is read. A read of 0 bytes ends
					// decoding through nv = -1.
					if (inBuff.offs == inBuff.len) {
						inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
						inBuff.offs = 0;
						if (inBuff.offs == inBuff.len) {
							nv = -1;
						} else {
							nv = (inBuff.bytes[inBuff.offs] >> (--off)) & 0x01;
						}
					} else {
						nv = (inBuff.bytes[inBuff.offs] >> (--off)) & 0x01;
					}
				}
				if (nv == 1) {
					currentNode = currentNode.left;
				} else if (nv == 0) {
					currentNode = currentNode.right;
				} else if (nv == -1) {
					currentNode = null;
				}
				
				// Trailing padding bits can decode to extra symbols, so output stops once
				// originalSourceLength bytes have been produced.
				if (currentNode != null && currentNode.left == null) {
					if (count < originalSourceLength) {
						outBuff.bytes[outBuff.offs++] = currentNode.data;
						currentNode = topNode;
						count++;
						// Output is written in 2048-byte blocks, and the remainder is written
						// after the loop.
						if (outBuff.offs == outBuff.bytes.Length) {
							outStream.Write(outBuff.bytes, 0, outBuff.offs);
							outBuff.offs = 0;
						}
					} else {
						currentNode = null;
					}
				}
			}

			if (outBuff.offs > 0) {
				outStream.Write(outBuff.bytes, 0, outBuff.offs);
			}  
		}
        
		// internal use only, used by Compress() to convert raw data into
		// a Huffman compressed stream
		//
		private static void CompressBytes(ref MemBuff inBuff, ref ByteData[] byteData, Stream inStream, Stream outStream) {
			// The stream starts with a single 1 bit that carries no data; DecompressBits skips it
			// by starting its bit offset at 7. Codes are then packed most-significant bit first
			// into this 32-bit word.
			uint workingBits = 0x80000000;
			uint workingBitsLen = 0x01;
			uint workingBitsTemp = 0x00000000;
			uint workingBitsLenTemp = 0x0000000;
			byte[] bytes = new byte[4];

			inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
			while (inBuff.len > 0) {
				for(int i=0; i<inBuff.len; i++)  {
					uint bits = byteData[inBuff.bytes[i]].bits;
					uint bitsLen = byteData[inBuff.bytes[i]].bitsLen;
					workingBits = workingBits | (bits >> (byte)workingBitsLen);
					uint leftOver = (8 * 4) - workingBitsLen;
					workingBitsLen += bitsLen;
					if (workingBitsLen >= 32) {
						// setup temporary buffers
						workingBitsTemp = (bits << ((byte)leftOver));
						workingBitsLenTemp = bitsLen - leftOver;
						// convert and move the bytes out..
						bytes[0] = (byte)(workingBits >> 24);
						bytes[1] = (byte)(workingBits >> 16);
						bytes[2] = (byte)(workingBits >> 8);
						bytes[3] = (byte)(workingBits);
						outStream.Write(bytes, 0, 4);
						workingBits = workingBitsTemp;
						workingBitsLen = workingBitsLenTemp;
						workingBitsTemp = 0;
						workingBitsLenTemp = 0;
					}
				}
				inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
			}

			// Take care of the end edge condition..
			// This will write out the last few bits of the value.
			if (workingBitsLen > 0) {
				// This writes only the bytes that hold pending bits, rounded up. For example, 11
				// pending bits write 2 bytes. The unused low bits stay zero.
				int limit = (int)workingBitsLen / 8;
				if (workingBitsLen % 8 > 0) {
					limit++;
				}
				int count = 24;
				for (int i = 0; i < limit; i++) {
					outStream.WriteByte((byte)((workingBits >> count)));
					count -= 8;
				}
			}
		}

		/// <summary>
		/// The Compress function takes an input stream, applies Huffman compression and writes the compressed
		/// results to the output stream.
		/// </summary>
		/// <param name="inStream">
		/// A Stream to read the uncompressed data from.
		/// </param>
		/// <param name="outStream">
		/// A Stream to write the compressed data to.
		/// </param>
		public static void Compress(Stream inStream, Stream outStream) {
			// inStream must be seekable. It is read twice, first to count frequencies and then,
			// after Position is restored, to encode.
			if (inStream == null) {
				throw new ArgumentNullException("inStreamcannot be null");
			}
            
			if (outStream == null) {
				throw new ArgumentNullException("outStream cannot be null");
			}

			MemBuff inBuff = new MemBuff(2048);

			PriorityQueue Priorities = new PriorityQueue (true);
			ByteData[] byteData = new ByteData[ 256 ];
			uint uniqueByteCount = 0;
			uint sourceLen = 0;
			long sourceStart = inStream.Position;

			// count the frequency of each byte value, reading the stream in blocks
			inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
			for(int i; inBuff.len > 0;) {
				for(i = 0; i < inBuff.len; i++) {
					byteData[inBuff.bytes[i] & 0xFF].frequency++;
					sourceLen++;
				}
				inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
			}

			// build the list of priorities for creating the binary tree
			for (int i = 0; i < byteData.Length; i++) {
				if (byteData[i].frequency > 0) {
					Priorities.Push(new HuffmanNode((byte)i, byteData[i].frequency));
					uniqueByteCount++;
				}
			}

			// make the binary tree
			HuffmanNode node = null;
			while (Priorities.Size () > 0) {
				if (Priorities.Size () > 1) {              
					HuffmanNode left = new HuffmanNode((HuffmanNode)Priorities.Top () );
					Priorities.Pop();
					HuffmanNode right = new HuffmanNode((HuffmanNode)Priorities.Top ());
					Priorities.Pop ();
					HuffmanNode newNode = new HuffmanNode(left, right);
					Priorities.Push(newNode);
				} else {
					node = (HuffmanNode)Priorities.Top ();
					Priorities.Pop();
				}
			}
			// Convert the binary tree into a Huffman Code
			if (node != null) {
				ComputeBits(node, ref byteData, 0, 0);
			}
            
			// write the header
			byte[] HUFFMAN_HEADER = { (byte)'R', (byte)'H', (byte)'C'};
			// The layout is 'R','H','C', a 4-byte big-endian length, a 2-byte big-endian unique
			// count, 5-byte table entries (value, then big-endian frequency), and then the bit
			// stream. Decompress reads the fields in this order.
			outStream.Write(HUFFMAN_HEADER, 0, HUFFMAN_HEADER.Length);

			// writes the original length of the byte set
			byte[] bytes = new byte[5];
			bytes[0] = (byte)((sourceLen >> 24) & 0xFF);
			bytes[1] = (byte)((sourceLen >> 16) & 0xFF);
			bytes[2] = (byte)((sourceLen >> 8) & 0xFF);
			bytes[3] = (byte)(sourceLen & 0xFF);
			outStream.Write(bytes, 0, 4);

			// writes the count of unique bytes in the set
			bytes[0] = (byte)((uniqueByteCount >> 8) & 0xFF);
			bytes[1] = (byte)(uniqueByteCount & 0xFF);
			outStream.Write(bytes, 0, 2);

			// write the frequency table
			for (int i = 0; i < byteData.Length; i++) {
				if (byteData[i].frequency > 0) {
					bytes[0] = (byte)(i & 0xFF);
					bytes[1] = (byte)((byteData[ i ].frequency >> 24) & 0xFF);
					bytes[2] = (byte)((byteData[ i ].frequency >> 16) & 0xFF);
					bytes[3] = (byte)((byteData[ i ].frequency >> 8) & 0xFF);
					bytes[4] = (byte)(byteData[ i ].frequency & 0xFF);
					outStream.Write(bytes, 0, 5);
				}
			}

			// re-encode the file based on the new compression values with a bit stream
			inStream.Position = sourceStart;
			inBuff.Reset();
			CompressBytes(ref inBuff, ref byteData, inStream, outStream);
			outStream.Flush();
		}

		/// <summary>
		/// The Compress function takes an uncompressed byte array, applies Huffman compression and returns the 
		/// compressed results in a byte array.
		/// </summary>
		/// <param name="source">
		/// An byte array that contains uncompressed data.
		/// </param>
		public static byte[] Compress(byte[] source) {
			MemoryStream compressedData = new MemoryStream();
			Huffman.Compress(new MemoryStream(source), compressedData);
			return compressedData.ToArray();
		}
        
		/// <summary>
		/// The Decompress function takes an input stream, applies Huffman decompression and writes the 
		/// original uncompressed data to the output stream.
		/// </summary>
		/// <param name="inStream">
		/// A Stream to read the compressed data from.
		/// </param>
		/// <param name="outStream">
		/// A Stream to write the uncompressed data to.
		/// </param>
		public static void Decompress(Stream inStream, Stream outStream) {
			if (inStream == null) {
				throw new ArgumentNullException("inStreamcannot be null");
			}
            
			if (outStream == null) {
				throw new ArgumentNullException("outStream cannot be null");
			}

			MemBuff inBuff = new MemBuff(2048);
			PriorityQueue Priorities = new PriorityQueue(true);
			uint uniqueByteCount=0;
			uint originalSourceLength = 0;
            
			// read the header: signature, original length uncompressed and unique byte count
			inBuff.len = inStream.Read(inBuff.bytes, 0, 9);
			// verify that this is an hc compatible stream
			if(inBuff.len == 9 && inBuff.bytes[0] == 0x52 && inBuff.bytes[1] == 0x48 && inBuff.bytes[2] == 0x43) {				
				originalSourceLength = (uint)(inBuff.bytes[3] << 24 | inBuff.bytes[4] << 16 | inBuff.bytes[5] << 8 | inBuff.bytes[6]);
				uniqueByteCount = (uint)(inBuff.bytes[7] << 8 | inBuff.bytes[8]);
			} else {
				throw new System.ArgumentException("Invalid huffman header in stream");
			}
			// 5 bytes per unique byte value (byte + uint32)
			// there can be no more unique values than a byte can take
			if (uniqueByteCount > 256 || uniqueByteCount * 5 > inBuff.bytes.Length) {
				throw new System.ArgumentException("Invalid huffman frequency table data in stream");
			}
			// read a second time, throw an error if the unique byte count does not match
			inBuff.len = inStream.Read(inBuff.bytes, 0, (int)uniqueByteCount * 5);
			// Each table entry is 5 bytes. At most 256 * 5 = 1280 bytes are read, which fits in
			// the 2048-byte buffer.
			if (inBuff.len != (uniqueByteCount * 5)) {
				throw new System.ArgumentException("Invalid huffman frequency table data in stream");
			}
			// The decoder pushes entries in table order, which is ascending byte value, the same
			// order Compress pushed them. Ties in weight then resolve the same way, so both sides
			// build an identical tree and identical codes.
			for (int i = 0; i < uniqueByteCount; i++) {
				uint x = (uint)(i * 5);
				byte v = inBuff.bytes[x];
				uint f = (uint)(inBuff.bytes[x + 1] << 24 | inBuff.bytes[x + 2] << 16 | inBuff.bytes[x + 3] << 8 | inBuff.bytes[x + 4]);
				Priorities.Push(new HuffmanNode(v, f));
			}

			// rebuild the binary tree
			HuffmanNode topNode = null;                
			while (Priorities.Size() > 0) {
				if (Priorities.Size() > 1) {
					HuffmanNode left = new HuffmanNode((HuffmanNode)Priorities.Top());
					Priorities.Pop();
					HuffmanNode right = new HuffmanNode((HuffmanNode)Priorities.Top());
					Priorities.Pop();
					HuffmanNode newNode = new HuffmanNode(left, right);
					Priorities.Push(newNode);
				}
				else {
					topNode = (HuffmanNode)Priorities.Top();
					Priorities.Pop();
				}
			}

			// Setup and decompress the bits
			if (topNode != null) {
				// read the source stream contents into the mem buffer
				inBuff.Reset();
				inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
				// The caller preloads the first block, so DecompressBits starts at offs 0 of valid
				// data.
				DecompressBits( topNode, ref inBuff, inStream, outStream, originalSourceLength);
			}
			outStream.Flush();
		}
        
		/// <summary>
		/// The Decompress function takes a compressed byte array, applies Huffman decompression and returns the 
		/// uncompressed results in a byte array.
		/// </summary>
		/// <param name="source">
		/// An byte array that contains compressed data.
		/// </param>
		public static byte[] Decompress(byte[] source) {   
			MemoryStream uncompressedData = new MemoryStream();
			Huffman.Decompress(new MemoryStream(source), uncompressedData);
			return uncompressedData.ToArray();
		}
	}

	/// <summary>
	/// This class is used to maintain a set of comparable objects in heap order. 
	/// It uses a binary tree, with array based storage.
	/// The Top() method will always return the top of the queue for the ordering specified (minimum or maximum).
	/// </summary>
	public class PriorityQueue {
		/// <summary>
		/// This is the array used to store the binary tree
		/// </summary>
		protected ArrayList container;

		/// <summary>
		/// If true, the priority queue is stored so that Top() returns the minimum value.
		/// If false, the whole priority queue is stored in reverse order, and returns the
		/// maximum value.
		/// </summary>
		protected bool    reversed;

		public PriorityQueue() {
			container = new ArrayList();
			reversed = false;
		}

		public PriorityQueue(bool reversed) {
			container = new ArrayList();
			this.reversed = reversed;
		}

		protected void Swap(int index1, int index2) {
			object temp = container[index1];
			container[index1] = container[index2];
			container[index2] = temp;
		}

		protected void Push_up(int nodeIndex) {
			int parentIndex = (nodeIndex - 1) / 2;
			bool swap = true;
			while (nodeIndex > 0 && swap != false) {
				// Heap indices follow parent (i-1)/2 and children 2i+1, 2i+2. With reversed true,
				// a node moves up unless it compares greater than its parent, so equal weights
				// also move up. This makes Top() the minimum.
				swap = (((IComparable)container[nodeIndex]).CompareTo(container[parentIndex]) > 0);      
				swap = (reversed ^ swap);
                
				if (swap) {
					Swap(nodeIndex, parentIndex);
				}
				nodeIndex = parentIndex;
				parentIndex = (nodeIndex - 1) / 2;
			}
		}

		protected void Push_down(int parentIndex) {
			int num = container.Count;       
			bool swap = false;
			if (parentIndex < num) {
				int childIndex = 2 * parentIndex + 1;
				if (childIndex < num) {
					if (childIndex + 1 < num) {
						// This picks the child that belongs higher, and only that one is compared
						// with the parent.
						swap = (((IComparable)container[childIndex+1]).CompareTo(container[childIndex]) > 0); 
						swap = (reversed ^ swap);
						if (swap) {
							childIndex++;
						}
					}
					swap = (((IComparable)container[childIndex]).CompareTo(container[parentIndex]) > 0); 
					swap = (reversed ^ swap);                    
					if (swap) {
						Swap(childIndex, parentIndex);
					}
				}
				if (swap) {
					Push_down(childIndex);
				}
			}
		}

		/// <summary>
		/// Returns the number of elements in the queue.
		/// </summary>
		/// <returns>
		/// Number of elements in the queue.
		/// </returns>
		public int Size() {
			return container.Count;
		}

		/// <summary>
		/// Clears the queue, removing all nodes in it.
		/// </summary>
		public void Clear() {
			container.Clear();
		}

		/// <summary>
		/// Push a node into the queue.
		/// </summary>
		public void Push(IComparable node) {            
			container.Add(node);
			Push_up(container.Count - 1);
		}

		/// <summary>
		/// Pops the top node off the queue.
		/// </summary>
		public void Pop() {            
			// The queue must not be empty: with Count 0 the swap index is -1. Callers check Size()
			// first.
			Swap(0, container.Count - 1);
			container.RemoveAt(container.Count - 1);
			Push_down(0);
		}

		/// <summary>
		/// Gets the value of the first node in the queue.
		/// </summary>
		/// <returns>
		/// The value of the node. 
		/// </returns>
		public object Top() {
			return container[0];
		}
	}
}
