/*
 * Checks that QUAVORIAEncoder produces one exact byte sequence for a known message and AES key,
 * and that SetMessage rejects null. SetUp creates a new encoder each time, but builds the key and
 * the expected bytes only once, guarded by setUpDone. testEncode rebuilds the first seven contents
 * of the decoder fixture and compares the whole output byte for byte. The encoding must therefore
 * be deterministic for a given key and message.
 */
using System;
using com.valmeza.rms.lib;
using com.valmeza.rms.rma.quavoria;

namespace test.rms.rma.quavoria.validator {
	/// <summary>
	/// Tests for QUAVORIAEncoder against a fixed expected byte sequence.
	/// </summary>
	public class QUAVORIAEncoderValidator : QUAVORIATestCase {
		QUAVORIAAesSecurity quavoriaAesSecurity;
		QUAVORIAEncoder quavoriaEncoder = null;
		byte[] bytes;
		/// <summary>
		/// Stays true after the first SetUp, so the key and expected bytes are built once and
		/// shared by every check.
		/// </summary>
		bool setUpDone = false;

		protected void SetUp() {
			quavoriaEncoder = new QUAVORIAEncoder();
			if (!setUpDone) {
				setUpDone = true;
				quavoriaAesSecurity = new QUAVORIAAesSecurity("DpSiNpVmrkcEBNmrJ6kGc1R/Q1Wq87dfVrJQ0Jf20fM=");
				// The expected output is stored as base64 and decoded once. Any change to how
				// contents are ordered, encrypted or written out makes testEncode's comparison
				// fail.
				bytes = Base64.Decode("PHF1YXZvcmlhIHZlcnNpb249IjEuMSIgYWVzS2V5U2hhMT0iYm5TQ1J0emRIRm8zdEhna0dKYk5UVFl4djVJPSI+Cjxjb250ZW50IGlkPSIzIiB0eXBlPSIzIiBlbmNyeXB0aW9uPSJhZXM6ODA6MSIgbGVuZ3RoPSIxNiI+ixnAnotaIX0Fd3IPDkgIZTwvY29udGVudD4KPGNvbnRlbnQgaWQ9IjciIHR5cGU9IjciIGNvbXByZXNzaW9uPSJodWYiIGxlbmd0aD0iMTUiPlJIQwAAAFAAATcAAABQgDwvY29udGVudD4KPGNvbnRlbnQgaWQ9IjQiIHR5cGU9IjQiIGVuY3J5cHRpb249ImFlczpDMDoxIiBsZW5ndGg9IjE2Ij5gOEbsQq2IiYv3H7zApoF8PC9jb250ZW50Pgo8Y29udGVudCBpZD0iNiIgdHlwZT0iNiIgZW5jcnlwdGlvbj0iYWVzOjEwMDoxIiBlbmNvZGluZz0iYmFzZTY0IiBsZW5ndGg9IjI0Ij5YVHd3Z2N5MHNQOEl2WVRjNE1hRmtBPT08L2NvbnRlbnQ+Cjxjb250ZW50IGlkPSIyIiB0eXBlPSIyIiBlbmNvZGluZz0iYmFzZTY0IiBsZW5ndGg9IjQiPk1nPT08L2NvbnRlbnQ+Cjxjb250ZW50IGlkPSIxIiB0eXBlPSIxIiBsZW5ndGg9IjEiPjE8L2NvbnRlbnQ+Cjxjb250ZW50IGlkPSI1IiB0eXBlPSI1IiBlbmNyeXB0aW9uPSJhZXM6MTAwOjEiIGxlbmd0aD0iMTYiPjfd1fw2eT9Kkvr960Qzg3I8L2NvbnRlbnQ+CjwvcXVhdm9yaWE+");
			}
		}
		
		protected void tearDown() {
			quavoriaEncoder = null;
		}

		public void test() {
			SetUp();
			testEncode();
			tearDown();
			SetUp();
			testSetMessage();
			tearDown();
			SetUp();
			testQUAVORIAEncoder();
			tearDown();
		}

		public void testEncode() {
			// create a message
			QUAVORIAMessage message2 = new QUAVORIAMessage();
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
			message2.AddContent(content1);
			message2.AddContent(content2);
			message2.AddContent(content3);
			message2.AddContent(content4);
			message2.AddContent(content5);
			message2.AddContent(content6);
			message2.AddContent(content7);
			quavoriaEncoder.SetMessage(message2);
			// Uses the key built once in SetUp, the same one the expected bytes depend on.
			byte[] encodedMessage = quavoriaEncoder.Encode(quavoriaAesSecurity);
			AssertEquals(bytes, encodedMessage);
		}

		public void testSetMessage() {
// try valid values
			QUAVORIAMessage message = new QUAVORIAMessage();
			// An empty message is accepted; only null must throw.
			quavoriaEncoder.SetMessage(message);
// try invalid values
			try {
				message = null;
				quavoriaEncoder.SetMessage(message);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testQUAVORIAEncoder() {
			// Only checks that construction completes.
			quavoriaEncoder = new QUAVORIAEncoder();
		}
	}
}
