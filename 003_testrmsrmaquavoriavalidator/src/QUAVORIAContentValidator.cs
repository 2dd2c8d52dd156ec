using System;
using com.valmeza.rms.rma.quavoria;

namespace test.rms.rma.quavoria.validator {
	/// <summary>
	/// Tests for QUAVORIAContent. Every check starts from the fixture built in SetUp: ID "myID", type
	/// "myType", data "myData", base64 encoding and 256-bit AES.
	/// </summary>
	public class QUAVORIAContentValidator : QUAVORIATestCase {
		QUAVORIAContent quavoRiaContent = null;

		protected void SetUp() {
			quavoRiaContent = new QUAVORIAContent("myID", "myType", "myData");
			quavoRiaContent.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
			quavoRiaContent.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
		}
		
		protected void tearDown() {
			quavoRiaContent = null;
		}

		/// <summary>
		/// Runs each check between SetUp and tearDown so that no check sees the state another check
		/// left behind. A new check must be wrapped the same way or it inherits mutations.
		/// </summary>
		public void test() {
			SetUp();
			testGetDataBytes();
			tearDown();
			SetUp();
			testGetDataSize();
			tearDown();
			SetUp();
			testGetDataString();
			tearDown();
			SetUp();
			testGetEncoding();
			tearDown();
			SetUp();
			testGetEncryption();
			tearDown();
			SetUp();
			testGetCompression();
			tearDown();
			SetUp();
			testGetEncryptionKeySize();
			tearDown();
			SetUp();
			testGetID();
			tearDown();
			SetUp();
			testGetType();
			tearDown();
			SetUp();
			testSetData();
			tearDown();
			SetUp();
			testSetData1();
			tearDown();
			SetUp();
			testSetEncoding();
			tearDown();
			SetUp();
			testSetEncryption();
			tearDown();
			SetUp();
			testSetCompression();
			tearDown();
			SetUp();
			testSetID();
			tearDown();
			SetUp();
			testSetType();
			tearDown();
			SetUp();
			testQUAVORIAContent();
			tearDown();
			SetUp();
			testQUAVORIAContent1();
			tearDown();
			SetUp();
			testQUAVORIAContent2();
			tearDown();
			SetUp();
			testQUAVORIAContent3();
			tearDown();
			SetUp();
			testQUAVORIAContent4();
			tearDown();
			SetUp();
			testQUAVORIAContent5();
			tearDown();
		}

		public void testGetDataBytes() {
			byte[] expectedBytes = GetBytes("myData");
			byte[] actualBytes = quavoRiaContent.GetDataBytes();
			AssertEquals(expectedBytes, actualBytes);
		}

		public void testGetDataSize() {
			// This equals the byte count only while each character encodes to one byte. For
			// "myData" that is 6.
			int expectedSize = "myData".Length;
			int actualSize = quavoRiaContent.GetDataSize();
		  AssertEquals(expectedSize, actualSize);
		}

		public void testGetDataString() {
			string expectedString = "myData";
			string actualString = quavoRiaContent.GetDataString();
			AssertEquals(expectedString, actualString);
		}

		public void testGetEncoding() {
			string expectedEncoding = QUAVORIAContent.ENCODING_BASE64;
			string actualEncoding = quavoRiaContent.GetEncoding();
			AssertEquals(expectedEncoding, actualEncoding);
		}

		public void testGetEncryption() {
			string expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			string actualEncryption = quavoRiaContent.GetEncryption();
			AssertEquals(expectedEncryption, actualEncryption);
		}

		public void testGetCompression() {
			// SetUp never sets compression, so this check expects COMPRESSION_HUF to be the value
			// a content has by default.
			string expectedCompression = QUAVORIAContent.COMPRESSION_HUF;
			string actualCompression = quavoRiaContent.GetCompression();
			AssertEquals(expectedCompression, actualCompression);
		}

		public void testGetEncryptionKeySize() {
			int expectedKeySize = QUAVORIAContent.AES_KEY_256;
			int actualKeySize = quavoRiaContent.GetEncryptionKeySize();
			AssertEquals(expectedKeySize, actualKeySize);
		}

		public void testGetID() {
			string expectedID = "myID";
			string actualID = quavoRiaContent.GetID();
			AssertEquals(expectedID, actualID);
		}

		public void testGetType() {
			string expectedType = "myType";
			string actualType = quavoRiaContent.GetType();
			AssertEquals(expectedType, actualType);
		}

		public void testSetData() {
			// An empty string is accepted. Only null is rejected.
			string expectedData = "";
			quavoRiaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoRiaContent.GetDataString());
			// try setting valid value
			expectedData = "myData2";
			quavoRiaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoRiaContent.GetDataString());
			// try setting invalid values
			try {
				expectedData = null;
				quavoRiaContent.SetData(expectedData);
				// check value was actually set
				AssertEquals(expectedData, quavoRiaContent.GetDataString());
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

		public void testSetData1() {
			byte[] expectedData = GetBytes("");
			quavoRiaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoRiaContent.GetDataBytes());
			// try setting valid value
			expectedData = GetBytes("myData2");
			quavoRiaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoRiaContent.GetDataBytes());
			// try setting invalid values
			try {
				expectedData = null;
				quavoRiaContent.SetData(expectedData);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

		public void testSetEncoding() {
			string expectedEncoding = QUAVORIAContent.ENCODING_BASE64;
			quavoRiaContent.SetEncoding(expectedEncoding);
			AssertEquals(expectedEncoding, quavoRiaContent.GetEncoding());
			expectedEncoding = null;
			// Unlike data, ID and type, encoding accepts null and reads back as null, so no
			// exception is expected here.
			quavoRiaContent.SetEncoding(expectedEncoding);
			AssertEquals(expectedEncoding, quavoRiaContent.GetEncoding())
		;
		}

		public void testSetCompression() {
			string expectedCompression = QUAVORIAContent.COMPRESSION_HUF;
			quavoRiaContent.SetCompression(expectedCompression);
			AssertEquals(expectedCompression, quavoRiaContent.GetCompression());
			expectedCompression = null;
			// Compression also accepts null and reads back as null.
			quavoRiaContent.SetCompression(expectedCompression);
			AssertEquals(expectedCompression, quavoRiaContent.GetCompression());
		}

		public void testSetEncryption() {
			string expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			// The check walks 128, 192 and 256 in turn. Each call must replace both the algorithm
			// and the key size set before it.
			int expectedKeySize = 128;
// AES 128
			quavoRiaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoRiaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoRiaContent.GetEncryptionKeySize());
// AES 192
			expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			expectedKeySize = 192;
			quavoRiaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoRiaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoRiaContent.GetEncryptionKeySize());
// AES 256
			expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			expectedKeySize = 256;
			quavoRiaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoRiaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoRiaContent.GetEncryptionKeySize());
// null
			expectedEncryption = null;
			// With no algorithm, the key size passed in is dropped and reads back as 0, even
			// though 256 is given here.
			expectedKeySize = 256;
			quavoRiaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoRiaContent.GetEncryption());
			// at this point the key size should be 0
			AssertEquals(0, quavoRiaContent.GetEncryptionKeySize());
// exceptions
			try {
				expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
				// With AES, a key size of 0 must be rejected.
				expectedKeySize = 0;
				quavoRiaContent.SetEncryption(expectedEncryption, expectedKeySize);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

		public void testSetID() {
			string expectedID = "";
			quavoRiaContent.SetID(expectedID);
			AssertEquals(expectedID, quavoRiaContent.GetID());
			// try setting valid value
			expectedID = "myID2";
			quavoRiaContent.SetID(expectedID);
			AssertEquals(expectedID, quavoRiaContent.GetID());
			// try setting invalid values
			try {
				expectedID = null;
				quavoRiaContent.SetID(expectedID);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

		public void testSetType() {
			string expectedType = "";
			quavoRiaContent.SetType(expectedType);
			AssertEquals(expectedType, quavoRiaContent.GetType());
			// try setting valid value
			expectedType = "myType2";
			quavoRiaContent.SetType(expectedType);
			AssertEquals(expectedType, quavoRiaContent.GetType());
			// try setting invalid values
			try {
				expectedType = null;
				quavoRiaContent.SetType(expectedType);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

// default constructor
		public void testQUAVORIAContent() {
			// The default constructor must give ID_DEFAULT, TYPE_TEXT and empty data. It must
			// never give null.
			quavoRiaContent = new QUAVORIAContent();
			AssertEquals(QUAVORIAContent.ID_DEFAULT, quavoRiaContent.GetID());
			AssertEquals(QUAVORIAContent.TYPE_TEXT, quavoRiaContent.GetType());
			AssertEquals("", quavoRiaContent.GetDataString());
		}

// copy constructor
		public void testQUAVORIAContent1() {
			QUAVORIAContent original = new QUAVORIAContent("myID", "myType", "myData");
			// Encoding, encryption with its key size and compression carry over to the copy too.
			original.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
			original.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_192);
			original.SetCompression(null);
			quavoRiaContent = new QUAVORIAContent(original);
			AssertEquals(original.GetID(), quavoRiaContent.GetID());
			AssertEquals(original.GetType(), quavoRiaContent.GetType());
			AssertEquals(original.GetDataString(), quavoRiaContent.GetDataString());
			AssertEquals(QUAVORIAContent.ENCODING_BASE64, quavoRiaContent.GetEncoding());
			AssertEquals(QUAVORIAContent.ENCRYPTION_AES, quavoRiaContent.GetEncryption());
			AssertEquals(QUAVORIAContent.AES_KEY_192, quavoRiaContent.GetEncryptionKeySize());
			AssertEquals(null, quavoRiaContent.GetCompression());
		}

// public constructor
		public void testQUAVORIAContent2() {
			string expectedID = "myID2";
			string expectedType = "myType2";
			string expectedDataString = "myData2";
// set valid values
			quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
			AssertEquals(expectedID, quavoRiaContent.GetID());
			AssertEquals(expectedType, quavoRiaContent.GetType());
			AssertEquals(expectedDataString, quavoRiaContent.GetDataString());
// try setting invalid values
			try {
				expectedID = null;
				expectedType = "myType2";
				expectedDataString = "myData2";
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
			try {
				expectedID = "myID2";
				expectedType = null;
				expectedDataString = "myData2";
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
			try {
				expectedID = "myID2";
				expectedType = "myType2";
				expectedDataString = null;
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

// public constructor
		public void testQUAVORIAContent3() {
			string expectedID = "myID2";
			string expectedType = "myType2";
			byte[] expectedData = GetBytes("myData2");
// set valid values
			quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
			// try setting invalid values
			try {
				expectedID = null;
				expectedType = "myType2";
				expectedData = GetBytes("myData2");
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
			try {
				expectedID = "myID2";
				expectedType = null;
				expectedData = GetBytes("myData2");
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
			try {
				expectedID = "myID2";
				expectedType = "myType2";
				expectedData = null;
				quavoRiaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

// public constructor
		public void testQUAVORIAContent4() {
			string dataString = "myData2";
// set valid values
			quavoRiaContent = new QUAVORIAContent(dataString);
			AssertEquals(dataString, quavoRiaContent.GetDataString());
// try invalid values
			try {
				dataString = null;
				quavoRiaContent = new QUAVORIAContent(dataString);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}

// public constructor
		public void testQUAVORIAContent5() {
			byte[] bytes = GetBytes("myData2");
// set valid values
			quavoRiaContent = new QUAVORIAContent(bytes);
			// Compares the bytes passed in with the bytes read back.
			AssertEquals(bytes, quavoRiaContent.GetDataBytes());
// try invalid values
			try {
				bytes = null;
				quavoRiaContent = new QUAVORIAContent(bytes);
				Fail("ArgumentExceptionpected");
			} catch (ArgumentException e) {
			}
		}
	}
}
