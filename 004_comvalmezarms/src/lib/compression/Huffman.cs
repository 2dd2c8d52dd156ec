using System;
using System.IO;

namespace com.valmeza.rms.lib.compression {
    #region Private Structs
    /// <summary>
    /// Fixed-size byte buffer with a cursor: offs is the next index to use and len is how many
    /// bytes the last Read filled. offs == len means the data is used up.
    /// </summary>
    internal struct MemBuff {
        public byte[] bytes;
        public int offs;
        public int len;

        public MemBuff(int capacity) {
            this.bytes = new byte[capacity];
            this.offs = 0;
            this.len = 0;
        }
        public void Reset() {
            this.offs = 0;
            this.len = 0;
        }
    }
    #endregion

    #region Private Classes
    /// <summary>
    /// A node with left == null is a leaf. Internal nodes come only from the two-child constructor,
    /// so they always have both children, data 0, and a weight equal to the sum of their children.
    /// </summary>
    internal class HuffmanNode : IComparable {
        public uint weight;
        public byte data;
        public HuffmanNode left;
        public HuffmanNode right;

        public HuffmanNode(byte data, uint frequency) {
            this.weight = frequency;
            this.data = data;
            this.left = null;
            this.right = null;
        }
        public HuffmanNode(HuffmanNode left, HuffmanNode right) {
            this.weight = left.weight + right.weight;
            this.data = 0;
            this.left = left;
            this.right = right;
        }
        /// <summary>
        /// Shallow copy: the children are shared, not cloned.
        /// </summary>
        public HuffmanNode(HuffmanNode node) {
            this.weight = node.weight;
            this.data = node.data;
            this.left = node.left;
            this.right = node.right;
        }
        public int CompareTo(object obj) {
            if (obj is HuffmanNode) {
                return (int) (this.weight - ((HuffmanNode)obj).weight);
            }
            return -1;
        }
    }
    #endregion

    #region Huffman Compression/decompression
    /// <summary>
    /// Does a simple binary Huffman Compression algorithm using my own priority queue built on array list
    /// This implementation uses bitstreams to proccess the huffman codes
    /// </summary>
    public class Huffman
    {
        /// <summary>
        /// Simple huffman constructor
        /// </summary>
        public Huffman() {
        }

        #region Private methods
        /// <summary>
        /// recursevly traverse huffman tree to genreate bitcodes (depth first search)
        /// And store the code of each leaf node in the byte lookup list
        /// </summary>
        /// <param name="node">the main huffman tree node</param>
        /// <param name="byteData">bytes lookup list</param>
        /// <param name="bits">current bit code, it is unsigned to allow bit shift operations so it can generate 32 bit codes</param>
        /// <param name="bitsLen">current bit lenght of the generated bit code depth</param>
        static private void ComputeBits(HuffmanNode node, ref ByteData[] byteData, uint bits, int bitsLen) {
            // Codes are stored left-aligned, so the bit at depth d is bit 31-d: 1 for the left
            // branch, 0 for the right. DecompressBits follows the same convention. For example, a
            // leaf reached left then right gets bits 0x80000000 with length 2. A tree that is only
            // a root leaf gives that byte length 0.
            if (node.left != null) {
                Huffman.ComputeBits(node.left, ref byteData, bits | (uint) 1 << (byte)(31 - bitsLen), bitsLen + 1);
                Huffman.ComputeBits(node.right, ref byteData, bits, bitsLen + 1);
            }
            else {
                byteData[node.data].bits = bits;
                byteData[node.data].bitsLen = (byte)bitsLen;
            }
        }

        /// <summary>
        /// Decompress huffman binary bit streams using huffman tree
        /// in the input streeam, every hufmman code ends/stops and returns, to start seek for the next hufmann code
        /// </summary>
        /// <param name="topNode">Top huffman tree node</param>
        /// <param name="inBuff">input file read buffer</param>
        /// <param name="inStream">Stream to read from</param>
        /// <param name="outStream">Stream to write into</param>
        /// <param name="originalSourceLength">Length of the original stream. This is used to only write out bytes that are need to be written</param>
        static private void DecompressBits(HuffmanNode topNode, ref MemBuff inBuff, Stream inStream, Stream outStream, uint originalSourceLength) {
            HuffmanNode curNode = topNode;
            MemBuff outBuff = new MemBuff(2048);
            uint totalBytesDecoded = 0;

            int bit = 0; // initial bit
            // bitsDec counts the unread bits left in the current byte. Starting at 7 drops the top
            // bit of the first byte, which CompressBytes sets as a marker.
            byte bitsDec = 7; // the first bit of the stream is a marker bit and is skipped

            // special case where there is only one node connected to the root
            // then just write out the root byte
            if (curNode != null && curNode.left == null && curNode.right == null) {
                // A root with no children means the input had one distinct byte. Its code has zero
                // length, so the stream carries no code bits, and the byte is just repeated
                // originalSourceLength times. Setting curNode to null skips the bit loop.
                for (uint i = 0; i < originalSourceLength; i++) {
                    outStream.WriteByte((byte)(curNode.data & 0xFF));
                }
                curNode = null;
            }

            while (curNode != null)
            {
                // When bitsDec is 0 the current byte is used up. Move to the next byte and refill
                // the buffer once it is consumed. A Read that returns 0 gives bit -1, which ends
                // decoding.
                if (bitsDec > 0)
                    bit = (inBuff.bytes[inBuff.offs] >> (--bitsDec)) & 1; // read next bit
                else {
                    inBuff.offs += 1;
                    bitsDec = 8;
                    if (inBuff.offs == inBuff.len) {
                        inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
                        inBuff.offs = 0;
                        if (inBuff.offs == inBuff.len) bit = -1;
                        else bit = (inBuff.bytes[inBuff.offs] >> (--bitsDec)) & 1;
                    }
                    else bit = (inBuff.bytes[inBuff.offs] >> (--bitsDec)) & 1;
                }

                // 1 goes left and 0 goes right, mirroring ComputeBits.
                if (bit == 1) // traverse to one or zero child node
                    curNode = curNode.left;
                else if (bit == 0)
                    curNode = curNode.right;
                else if (bit == -1)
                    curNode = null;
                
                // if null child node means end of huffman code, then write out the leaf byte and move back to the top node
                if (curNode != null && curNode.left == null) {
                    // The last byte is padded with zero bits, and these can still reach a leaf.
                    // Counting against originalSourceLength drops such bytes, and the first leaf
                    // past the count ends the loop.
                    if (totalBytesDecoded < originalSourceLength) { // push data to output stream
                        outBuff.bytes[outBuff.offs++] = curNode.data;
                        curNode = topNode;
                        totalBytesDecoded++;
                        if (outBuff.offs == outBuff.bytes.Length) {
                            outStream.Write(outBuff.bytes, 0, outBuff.offs);
                            outBuff.offs = 0;
                        }
                    } else curNode = null;
                }
            }

            // just in case there is remainder in the buffer to write out
            if (outBuff.offs > 0) {
                outStream.Write(outBuff.bytes, 0, outBuff.offs);
            }
        }

        /// <summary>
        /// Each huffman node bit code is stored in unsigned variable. (Or maybe signed, but is needed to do a bit shift to the right)
        /// This function uses bit arithmetic (shift right) to pack bit codes into 32 bit word bit streams
        /// </summary>
        /// <param name="inBuff">Buffer used to store original data to be converetd into hufmann streams</param>
        /// <param name="byteData">Byte bank of bit codes</param>
        /// <param name="inStream">Input file stream</param>
        /// <param name="outStream">Output file stream</param>
        static private void CompressBytes(ref MemBuff inBuff, ref ByteData[] byteData, Stream inStream, Stream outStream)
        {
            // The pool fills from bit 31 downward, and packetLen is the number of bits used.
            // Starting with bit 31 set and packetLen 1 puts a 1 marker bit ahead of the first
            // code; DecompressBits skips it.
            uint filePool = (uint) 1 << 31;
            uint packetLen = 1;
            uint carryOver = 0;
            uint carryOverLen = 0;
            byte[] fileNextBuffer = new byte[4];

            inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
            while (inBuff.len > 0) {
                for (int i = 0; i < inBuff.len; i++)
                {
		            // Get bit code for byte and its bit length as well
                    uint bitsVal = byteData[inBuff.bytes[i]].bits;
		            uint bitsValLen = byteData[inBuff.bytes[i]].bitsLen;
                    // The code is left-aligned, so shifting it right by packetLen places it just
                    // after the bits already in the pool. Bits pushed off the low end are
                    // recovered below as carryOver.
                    filePool |= bitsVal >> (byte)packetLen;
                    uint bitsRemaining = 32 - packetLen;
                    packetLen = packetLen + bitsValLen;
                    if (packetLen >= 32) {
                        // Example: with 30 bits used and a 5-bit code, bitsRemaining is 2. The top
                        // 2 code bits complete the pool, code << 2 keeps the other 3 left-aligned,
                        // and the next pool starts with packetLen 3.
                        carryOver = bitsVal << (byte)bitsRemaining;
                        carryOverLen = bitsValLen - bitsRemaining;
                        // when Packet length reaches or is greater than 32, then qrite out the 32 bit unsigned variable the the file
                        fileNextBuffer[0] = (byte)(filePool >> 24);
                        fileNextBuffer[1] = (byte)(filePool >> 16);
                        fileNextBuffer[2] = (byte)(filePool >> 8);
                        fileNextBuffer[3] = (byte)(filePool);

                        // Words are written big-endian, so the file's bit order matches the
                        // MSB-first reads in DecompressBits.
                        outStream.Write(fileNextBuffer, 0, 4);
                        filePool = carryOver;
                        packetLen = carryOverLen;
                        carryOver = 0;
                        carryOverLen = 0;
                    }
                }
                inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
            }

            // Write out remaining bits that were left in the queue
            if (packetLen > 0) {
                // Only the bytes holding used bits are written, top byte first, and their unused
                // low bits are zero. For example, packetLen 13 gives 2 bytes. Empty input still
                // writes the single byte 0x80, which holds only the marker.
                int bytesRemaining = (int) (packetLen / 8);
                if (packetLen % 8 > 0) bytesRemaining++;
                byte offs = 24;
                for (int i = 0; i < bytesRemaining; i++) {
                    outStream.WriteByte((byte)(filePool >> offs));
                    offs -= 8;
                }
            }
        }
        #endregion

        #region Compression
        /// <summary>
        /// Compress stream using huffman compression
        /// </summary>
        /// <param name="inStream">An input stream (from source file)</param>
        /// <param name="outStream">An output stream (destination to write to)</param>
        static public void Compress(Stream inStream, Stream outStream) {
            if (inStream == null) throw new ArgumentNullException("inStreamcannot be null");
            if (outStream == null) throw new ArgumentNullException("outStream cannot be null");

            MemBuff inBuff = new MemBuff(2048);
            PriorityQueue queue = new PriorityQueue(true);
		    ByteData[] byteData = new ByteData[256];
            uint numUnqBytes = 0;
            uint numBytes = 0;
            // The input is read twice: once to count frequencies, then again after rewinding to
            // this position. So inStream must allow getting and setting Position, and data before
            // the current position is never read.
            long startPosition = inStream.Position;

            // Simple read stream, when bytes is loaded into the buffer
            // Count the frequency of each byte, to make hufmann tree
            inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
            while (inBuff.len > 0) {
                for (int i = 0; i < inBuff.len; i++) {
                    byteData[((inBuff.bytes[i]) & 0xFF)].frequency++;
                    numBytes++;
                }
                inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
            }

            // Create the initial hufmann tree
            for (int i = 0; i < byteData.Length; i++) {
                if (byteData[i].frequency > 0) {
                    // Leaves are pushed in ascending byte-value order, the same order the
                    // frequency table is written below.
                    queue.Push(new HuffmanNode((byte) i, byteData[i].frequency));
                    numUnqBytes++;
                }
            }
            
            // Make the binary tree hufmann tree
            HuffmanNode topNode = null;
            // The reversed queue yields the lowest weight first. The two lowest nodes are merged
            // until one node remains, and that node is the root. Decompress repeats these exact
            // steps from the stored frequencies. The codes only agree if the pushes, pops and tie
            // handling stay identical in both methods. With empty input the queue is empty and
            // topNode stays null.
            while (queue.Size() > 0) {
                if (queue.Size() > 1) {
                    HuffmanNode node1 = new HuffmanNode((HuffmanNode) queue.Top());
                    queue.Pop();
                    HuffmanNode node2 = new HuffmanNode((HuffmanNode) queue.Top());
                    queue.Pop();
                    HuffmanNode hnode = new HuffmanNode(node1, node2);
                    queue.Push(hnode);
                } else {
                    topNode = (HuffmanNode) queue.Top();
                    queue.Pop();
                }
            }

            // Now you can generate bitcodes for all the required bytes, then you just switch the bit codes and generate the file
            if (topNode != null)
                Huffman.ComputeBits(topNode, ref byteData, 0, 0);
            
            // Write out the file header, RHC in ASCII
            byte[] buffer = { (byte)'R', (byte)'H', (byte)'C' };
            outStream.Write(buffer, 0, buffer.Length);

            // Write out the byte counter
            buffer = new byte[5];
            // Layout: "RHC", the original length as 4 big-endian bytes, the table entry count as 2
            // bytes, then 5 bytes per entry (byte value and 4-byte big-endian frequency), then the
            // bitstream. The count needs 2 bytes because 256 distinct values do not fit in one.
            // The 5-byte buffer is reused for every field.
            buffer[0] = (byte)(numBytes >> 24);
            buffer[1] = (byte)(numBytes >> 16);
            buffer[2] = (byte)(numBytes >> 8);
            buffer[3] = (byte)(numBytes);
            outStream.Write(buffer, 0, 4);
            
            //Write how many bytes the table is 
            buffer[0] = (byte)(numUnqBytes >> 8);
            buffer[1] = (byte)(numUnqBytes);
            outStream.Write(buffer, 0, 2);

            // Write out the frequency table, every 5 bytes the a index byte
            // And a 32 bit bigendian unsigned word of the frequency table
            for (int i = 0; i < byteData.Length; i++) {
                if (byteData[i].frequency > 0) {
                    buffer[0] = (byte)(i & 0xFF);
                    buffer[1] = (byte)(byteData[i].frequency >> 24);
                    buffer[2] = (byte)(byteData[i].frequency >> 16);
                    buffer[3] = (byte)(byteData[i].frequency >> 8);
                    buffer[4] = (byte)(byteData[i].frequency);
                    outStream.Write(buffer, 0, 5);
                }
            }

            // Rewind for the encoding pass and drop the leftover state from counting.
            inStream.Position = startPosition;
            inBuff.Reset();
            Huffman.CompressBytes(ref inBuff, ref byteData, inStream, outStream);
            outStream.Flush();
        }
        static public byte[] Compress(byte[] source) {
            MemoryStream compressedData = new MemoryStream();
            // A new MemoryStream is seekable and starts at position 0, which the rewind in
            // Compress relies on.
            Compress(new MemoryStream(source), compressedData);
            return compressedData.ToArray();
        }
        #endregion

        #region Decompress
        static public void Decompress(Stream inStream, Stream outStream) {
            if (inStream == null) throw new ArgumentNullException("inStreamcannot be null");
            if (outStream == null) throw new ArgumentNullException("outStream cannot be null");

            MemBuff inBuff = new MemBuff(2048);
            PriorityQueue queue = new PriorityQueue(true);
            uint numUnqBytes = 0;
            uint originalDataLen = 0; // Original file size

            // Keep in mind that this just the data put from Compress() function
            inBuff.len = inStream.Read(inBuff.bytes, 0, 3 + 4 + 2); // read first 9 bytes of file stream
            // The whole 9-byte header must arrive from this single Read, or the stream is
            // rejected.
            if (inBuff.len == (3+4+2) && 
                inBuff.bytes[0] == 'R' &&
                inBuff.bytes[1] == 'H' &&
                inBuff.bytes[2] == 'C') {
                // Big-endian, matching the order Compress writes.
                originalDataLen = (uint) (inBuff.bytes[3] << 24 | inBuff.bytes[4] << 16 | inBuff.bytes[5] << 8 | inBuff.bytes[6]);
                numUnqBytes = (uint) (inBuff.bytes[7] << 8 | inBuff.bytes[8]);
            } else throw new Exception("Invalid huffman header in stream");

            // Read the frequency table, which holds at most one entry per byte value
            if (numUnqBytes > 256) throw new Exception("Invalid huffman frequency table data in stream");
            // With at most 256 entries the table is at most 1280 bytes, so it fits in the
            // 2048-byte buffer.
            inBuff.len = inStream.Read(inBuff.bytes, 0, (int) numUnqBytes * 5);
            if (inBuff.len != (numUnqBytes*5)) throw new Exception("Invalid huffman frequency table data in stream");

            for (int i = 0; i < numUnqBytes; i++) {
                uint offset = (uint)i * 5;
                byte byteIndex = inBuff.bytes[offset];
                uint byteFreq = (uint) (inBuff.bytes[offset+1] << 24 | inBuff.bytes[offset+2] << 16 | inBuff.bytes[offset+3] << 8 | inBuff.bytes[offset+4]);
                // Entries are pushed in file order, which is the byte-value order Compress used,
                // so the heap is built identically.
                queue.Push(new HuffmanNode(byteIndex, byteFreq));
            }
            
            // Create the hufmann tree again
            HuffmanNode topNode = null;
            // Must stay step-for-step identical to the tree building in Compress, or the decoded
            // bytes will differ.
            while (queue.Size() > 0) {
                if (queue.Size() > 1) {
                    HuffmanNode node1 = new HuffmanNode((HuffmanNode) queue.Top());
                    queue.Pop();
                    HuffmanNode node2 = new HuffmanNode((HuffmanNode) queue.Top());
                    queue.Pop();
                    HuffmanNode hnode = new HuffmanNode(node1, node2);
                    queue.Push(hnode);
                } else {
                    topNode = (HuffmanNode) queue.Top();
                    queue.Pop();
                }
            }

            // If topNode == null, there is no data to decode
            if (topNode != null) {
                // DecompressBits expects inBuff already holding the first chunk of the bitstream,
                // with offs at 0.
                inBuff.Reset();
                inBuff.len = inStream.Read(inBuff.bytes, 0, inBuff.bytes.Length);
                Huffman.DecompressBits(topNode, ref inBuff, inStream, outStream, originalDataLen);
            }
            outStream.Flush();
        }

        static public byte[] Decompress(byte[] source) {
            MemoryStream uncompressedData = new MemoryStream();
            Decompress(new MemoryStream(source), uncompressedData);
            return uncompressedData.ToArray();
        }
        #endregion
    }
    #endregion
}
