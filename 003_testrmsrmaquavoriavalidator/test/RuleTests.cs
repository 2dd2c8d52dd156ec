/*
 * Unit checks that need no network. They cover three things: Huffman round-trips data and respects
 * a stream's position and header, QUAVORIADecoder refuses malformed or undecryptable messages, and
 * QUAVORIAAddress accepts only http with a numeric port.
 */
using System;
using System.IO;
using Xunit;

using com.valmeza.rms.lib.compression;
using com.valmeza.rms.rma.quavoria;

namespace test.rms.rma.quavoria.validator
{
	public class HuffmanTests
	{
		[Fact]
		public void RoundTripOfManyByteValues()
		{
			// Every byte value, with skewed frequencies, over several 2048-byte read blocks.
			byte[] data = new byte[10000];
			// Multiples of 3 take i % 256 and the other indexes take i % 7, so every byte value
			// occurs but 0 to 6 dominate. For example, i = 300 gives 44 and i = 301 gives 0.
			for(int i = 0; i < data.Length; i++)
				data[i] = (byte)(i % 3 == 0 ? i % 256 : i % 7);

			byte[] compressed = Huffman.Compress(data);

			// The skew toward seven values is what makes the compressed output shorter than the
			// input.
			Assert.True(compressed.Length < data.Length);
			Assert.Equal(data, Huffman.Decompress(compressed));
		}

		[Fact]
		public void CompressesFromTheStreamPosition()
		{
			MemoryStream source = new MemoryStream(com.valmeza.rms.lib.Convert.ToByteArray("skipped: the rest is compressed"));
			// Position 9 is just past "skipped: ", so only the rest of the text is compressed.
			source.Position = 9;
			MemoryStream compressed = new MemoryStream();
			Huffman.Compress(source, compressed);

			Assert.Equal("the rest is compressed", com.valmeza.rms.lib.Convert.ToString(Huffman.Decompress(compressed.ToArray())));
		}

		[Fact]
		public void StreamWithoutHeaderIsRefused()
		{
			byte[] compressed = Huffman.Compress(com.valmeza.rms.lib.Convert.ToByteArray("some text to compress"));
			// Dropping the first three bytes leaves a stream that does not begin with the header
			// that Decompress checks for.
			MemoryStream headless = new MemoryStream(compressed, 3, compressed.Length - 3);

			Assert.Throws<ArgumentException>(() => Huffman.Decompress(headless, new MemoryStream()));
		}
	}

	public class QUAVORIADecoderErrorTests
	{
		private static QUAVORIADecoder Decoder(string message)
		{
			QUAVORIADecoder decoder = new QUAVORIADecoder();
			decoder.SetBytes(com.valmeza.rms.lib.Convert.ToByteArray(message));
			return decoder;
		}

		[Fact]
		public void WrongVersionIsRefused()
		{
			QUAVORIADecoder decoder = Decoder("<quavoria version=\"9.9\">\n</quavoria>");

			Assert.Throws<QUAVORIAException>(() => decoder.DecodeHeaders());
		}

		[Fact]
		public void ContentWithoutIdIsRefused()
		{
			// DecodeHeaders accepts this message, and only Decode refuses the content because it
			// has no id attribute.
			QUAVORIADecoder decoder = Decoder("<quavoria version=\"1.1\">\n<content type=\"text\" length=\"1\">x</content>\n</quavoria>");
			decoder.DecodeHeaders();

			Assert.Throws<QUAVORIAException>(() => decoder.Decode(null));
		}

		[Fact]
		public void EncryptedContentWithoutKeyIsRefused()
		{
			QUAVORIAContent content = new QUAVORIAContent("secret", QUAVORIAContent.TYPE_TEXT, "hidden");
			content.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_128);
			QUAVORIAEncoder encoder = new QUAVORIAEncoder();
			encoder.SetMessage(new QUAVORIAMessage(content));
			QUAVORIADecoder decoder = new QUAVORIADecoder();
			// The content is encrypted under a key when it is encoded but decoded with a null
			// security, so it cannot be decrypted.
			decoder.SetBytes(encoder.Encode(new QUAVORIAAesSecurity("DpSiNpVmrkcEBNmrJ6kGc1R/Q1Wq87dfVrJQ0Jf20fM=")));
			decoder.DecodeHeaders();

			Assert.Throws<QUAVORIAException>(() => decoder.Decode(null));
		}
	}

	public class QUAVORIAAddressTests
	{
		[Fact]
		public void OnlyHttpWithNumericPortIsAccepted()
		{
			Assert.Throws<ArgumentException>(() => new QUAVORIAAddress("ftp://host:21"));
			Assert.Throws<ArgumentException>(() => new QUAVORIAAddress("http://host:port"));
		}

		[Fact]
		public void PortDefaultsTo80()
		{
			Assert.Equal("http://host:80", new QUAVORIAAddress("http://host").ToString());
		}
	}
}
