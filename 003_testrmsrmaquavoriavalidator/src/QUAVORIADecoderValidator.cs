/*
 * Checks that QUAVORIADecoder turns bytes produced by QUAVORIAEncoder back into the original
 * message. SetUp encodes one eight-content message under a fixed AES key only on its first call
 * and keeps the bytes, key and payload in fields. Later calls only create a new decoder and hand
 * it those bytes. The checks therefore depend on SetUp having run, and the header getters also
 * depend on DecodeHeaders being called first.
 */
using System;
using com.valmeza.rms.rma.quavoria;
using com.valmeza.rms.lib;

namespace test.rms.rma.quavoria.validator {
	/// <summary>
	/// Tests for QUAVORIADecoder, run against one encoded message that covers every mix of encoding and
	/// encryption.
	/// </summary>
	public class QUAVORIADecoderValidator : QUAVORIATestCase {
		QUAVORIADecoder quavoriaDecoder = null;
		/// <summary>
		/// Guards the one-time build of the encoded message. It stays true for the life of this
		/// validator, so every check reuses bytes, randomBytes and quavoriaAesSecurity.
		/// </summary>
		bool setUpDone = false;
		QUAVORIAAesSecurity quavoriaAesSecurity;
		byte[] bytes;
		/// <summary>
		/// Kept so testDecode can compare the decoded bytes of content 8 with the array that was
		/// encoded.
		/// </summary>
		byte[] randomBytes;

		protected void SetUp() {
			quavoriaDecoder = new QUAVORIADecoder();
			if (!setUpDone) {
				setUpDone = true;
				// 128 * 1024 = 131072 bytes from RandomBytes, used as the payload of content 8.
				randomBytes = RandomBytes(128 * 1024);
				QUAVORIAMessage message = new QUAVORIAMessage();
				// Contents 1 to 8 cover plain data, base64 only, AES at 128, 192 and 256 bits,
				// base64 with AES-256, long repeated text, and the large byte payload with base64
				// and AES-256. IDs and types equal their data, so testDecode can look each content
				// up by that one value.
				QUAVORIAContent content1 = new QUAVORIAContent("1", "1", "1");
				QUAVORIAContent content2 = new QUAVORIAContent("2", "2", "2");
				content2.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
				QUAVORIAContent content3 = new QUAVORIAContent("3", "3", "3");
				content3.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, 128);
				QUAVORIAContent content4 = new QUAVORIAContent("4", "4", "4");
				content4.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, 192);
				QUAVORIAContent content5 = new QUAVORIAContent("5", "5", "5");
				content5.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, 256);
				QUAVORIAContent content6 = new QUAVORIAContent("6", "6", "6");
				content6.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
				content6.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, 256);
				QUAVORIAContent content7 = new QUAVORIAContent("7", "7", "77777777777777777777777777777777777777777777777777777777777777777777777777777777");
				QUAVORIAContent content8 = new QUAVORIAContent("8", "8", randomBytes);
				content8.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
				content8.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, 256);
				message.AddContent(content1);
				message.AddContent(content2);
				message.AddContent(content3);
				message.AddContent(content4);
				message.AddContent(content5);
				message.AddContent(content6);
				message.AddContent(content7);
				message.AddContent(content8);
				QUAVORIAEncoder quavoriaEncoder = new QUAVORIAEncoder();
				quavoriaEncoder.SetMessage(message);
				// The same key object is kept for Decode in testDecode and for the hash comparison
				// in testGetQuavoriaAesKeySha1.
				quavoriaAesSecurity = new QUAVORIAAesSecurity("DpSiNpVmrkcEBNmrJ6kGc1R/Q1Wq87dfVrJQ0Jf20fM=");
				bytes = quavoriaEncoder.Encode(quavoriaAesSecurity);
			}
			// This runs on every SetUp after the one-time build, so each fresh decoder starts from
			// the full encoded message.
			quavoriaDecoder.SetBytes(bytes);
		}
		
		protected void tearDown() {
			quavoriaDecoder = null;
		}

		/// <summary>
		/// Each check gets a new decoder through SetUp; the encoded bytes behind it are built once
		/// and shared.
		/// </summary>
		public void test() {
			SetUp();
			testDecode();
			tearDown();
			SetUp();
			testDecodeHeaders();
			tearDown();
			SetUp();
			testGetQuavoriaVersion();
			tearDown();
			SetUp();
			testSetBytes();
			tearDown();
			SetUp();
			testQUAVORIADecoder();
			tearDown();
		}

		public void testDecode() {
			// decode the bytes into an QUAVORIAMessage with the key that encoded them
			QUAVORIAMessage message2 = quavoriaDecoder.Decode(quavoriaAesSecurity);
			AssertNotNull(message2);
			// make sure there aren't any extra/missing contents
			AssertEquals(8, message2.GetContentCount());
			// get each content and check the values
			AssertEquals("1", message2.GetContent("1").GetID());
			AssertEquals("1", message2.GetContent("1").GetType());
			AssertEquals("1", message2.GetContent("1").GetDataString());
			AssertEquals("2", message2.GetContent("2").GetID());
			AssertEquals("2", message2.GetContent("2").GetType());
			AssertEquals("2", message2.GetContent("2").GetDataString());
			AssertEquals("3", message2.GetContent("3").GetID());
			AssertEquals("3", message2.GetContent("3").GetType());
			AssertEquals("3", message2.GetContent("3").GetDataString());
			AssertEquals("4", message2.GetContent("4").GetID());
			AssertEquals("4", message2.GetContent("4").GetType());
			AssertEquals("4", message2.GetContent("4").GetDataString());
			AssertEquals("5", message2.GetContent("5").GetID());
			AssertEquals("5", message2.GetContent("5").GetType());
			AssertEquals("5", message2.GetContent("5").GetDataString());
			AssertEquals("6", message2.GetContent("6").GetID());
			AssertEquals("6", message2.GetContent("6").GetType());
			AssertEquals("6", message2.GetContent("6").GetDataString());
			AssertEquals("7", message2.GetContent("7").GetID());
			AssertEquals("7", message2.GetContent("7").GetType());
			AssertEquals("77777777777777777777777777777777777777777777777777777777777777777777777777777777", message2.GetContent("7").GetDataString());
			AssertEquals("8", message2.GetContent("8").GetID());
			AssertEquals("8", message2.GetContent("8").GetType());
			// Content 8 is compared as bytes rather than as a string because its data came from
			// RandomBytes, not text.
			AssertEquals(randomBytes, message2.GetContent("8").GetDataBytes());
		}

		public void testDecodeHeaders() {
			// Passes if decoding the headers of the fixture bytes completes without an exception.
			quavoriaDecoder.DecodeHeaders();
		}

		public void testGetQuavoriaAesKeySha1() {
			// DecodeHeaders must run before the header getters. The key hash read from the header
			// must equal the key object's own GetHash.
			quavoriaDecoder.DecodeHeaders();
			string expectedAesKeySha1 = quavoriaAesSecurity.GetHash();
			string actualAesKeySha1 = quavoriaDecoder.GetQuavoriaAesKeySha1();
			AssertEquals(expectedAesKeySha1, actualAesKeySha1);
		}

		public void testGetQuavoriaVersion() {
			quavoriaDecoder.DecodeHeaders();
			// The version the encoder wrote into the header must equal QUAVORIAMessage.VERSION.
			string expectedVersion = QUAVORIAMessage.VERSION;
			string actualVersion = quavoriaDecoder.GetQuavoriaVersion();
			AssertEquals(expectedVersion, actualVersion);
		}

		public void testSetBytes() {
// try valid values
			byte[] bytes = new byte[128];
			quavoriaDecoder.SetBytes(bytes);
// try invalid values
			try {
				bytes = null;
				quavoriaDecoder.SetBytes(bytes);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testQUAVORIADecoder() {
			// Only checks that construction completes; this new decoder has no bytes set.
			quavoriaDecoder = new QUAVORIADecoder();
		}
	}
}
