/*
 * Checks QUAVORIAContent's getters, setters and constructors against a shared fixture. The test
 * method runs each check between SetUp and tearDown, so every check starts from a fresh content
 * object, and checks that replace the field with their own instance leave nothing behind for the
 * next one. Setter checks share one pattern: an empty value is accepted, a new value reads back
 * unchanged, and null must raise ArgumentException for ID, type and data. Null encoding,
 * compression and encryption are accepted instead.
 */
using System;
using com.valmeza.rms.rma.quavoria;

namespace test.rms.rma.quavoria.validator {
	/// <summary>
	/// Tests for QUAVORIAContent. Every check starts from the fixture built in SetUp: ID "myID", type
	/// "myType", data "myData", base64 encoding and 256-bit AES.
	/// </summary>
	public class QUAVORIAContentValidator : QUAVORIATestCase {
		/// <summary>
		/// Shared fixture; it is null outside a SetUp/tearDown pair, so each check must be called
		/// only after SetUp has rebuilt it.
		/// </summary>
		QUAVORIAContent quavoriaContent = null;

		/// <summary>
		/// Rebuilds the fixture on every call; the encoding and encryption set here are what
		/// testGetEncoding, testGetEncryption and testGetEncryptionKeySize read back.
		/// </summary>
		protected void SetUp() {
			quavoriaContent = new QUAVORIAContent("myID", "myType", "myData");
			quavoriaContent.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
			quavoriaContent.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_256);
		}
		
		protected void tearDown() {
			quavoriaContent = null;
		}

		/// <summary>
		/// Runs every check in a fixed order, each wrapped in its own SetUp/tearDown pair. This
		/// keeps changes such as SetData, SetEncryption with a null algorithm, or a constructor
		/// check replacing the field from leaking into the next check. A new check runs only if it
		/// is added here with the same wrapping.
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
			// The expected bytes come from the base class's GetBytes, so the comparison holds only
			// if the content converts its string data to the same bytes.
			byte[] expectedBytes = GetBytes("myData");
			byte[] actualBytes = quavoriaContent.GetDataBytes();
			AssertEquals(expectedBytes, actualBytes);
		}

		public void testGetDataSize() {
			// The expected size is the character count of "myData", which is 6, so GetDataSize
			// must report 6 for this text.
			int expectedSize = "myData".Length;
			int actualSize = quavoriaContent.GetDataSize();
		  AssertEquals(expectedSize, actualSize);
		}

		public void testGetDataString() {
			string expectedString = "myData";
			string actualString = quavoriaContent.GetDataString();
			AssertEquals(expectedString, actualString);
		}

		public void testGetEncoding() {
			string expectedEncoding = QUAVORIAContent.ENCODING_BASE64;
			string actualEncoding = quavoriaContent.GetEncoding();
			AssertEquals(expectedEncoding, actualEncoding);
		}

		public void testGetEncryption() {
			string expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			string actualEncryption = quavoriaContent.GetEncryption();
			AssertEquals(expectedEncryption, actualEncryption);
		}

		public void testGetCompression() {
			// SetUp never sets compression, so this passes only if a newly built content already
			// reports COMPRESSION_HUF.
			string expectedCompression = QUAVORIAContent.COMPRESSION_HUF;
			string actualCompression = quavoriaContent.GetCompression();
			AssertEquals(expectedCompression, actualCompression);
		}

		public void testGetEncryptionKeySize() {
			int expectedKeySize = QUAVORIAContent.AES_KEY_256;
			int actualKeySize = quavoriaContent.GetEncryptionKeySize();
			AssertEquals(expectedKeySize, actualKeySize);
		}

		public void testGetID() {
			string expectedID = "myID";
			string actualID = quavoriaContent.GetID();
			AssertEquals(expectedID, actualID);
		}

		public void testGetType() {
			string expectedType = "myType";
			// This GetType is QUAVORIAContent's own string-returning method for the content type,
			// not object.GetType.
			string actualType = quavoriaContent.GetType();
			AssertEquals(expectedType, actualType);
		}

		public void testSetData() {
			// The empty string is a valid value and must read back as empty, unlike the null case
			// below.
			string expectedData = "";
			quavoriaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoriaContent.GetDataString());
			// try setting valid value
			expectedData = "myData2";
			quavoriaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoriaContent.GetDataString());
			// try setting invalid values
			try {
				// expectedData is typed string, so null still selects SetData(string); reaching
				// Fail means that overload accepted null.
				expectedData = null;
				quavoriaContent.SetData(expectedData);
				// check value was actually set
				AssertEquals(expectedData, quavoriaContent.GetDataString());
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testSetData1() {
			// Same pattern as testSetData, but through the byte[] overload, starting from an empty
			// array.
			byte[] expectedData = GetBytes("");
			quavoriaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoriaContent.GetDataBytes());
			// try setting valid value
			expectedData = GetBytes("myData2");
			quavoriaContent.SetData(expectedData);
			AssertEquals(expectedData, quavoriaContent.GetDataBytes());
			// try setting invalid values
			try {
				// Because expectedData is typed byte[], overload resolution picks SetData(byte[])
				// for this null rather than the string overload.
				expectedData = null;
				quavoriaContent.SetData(expectedData);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testSetEncoding() {
			string expectedEncoding = QUAVORIAContent.ENCODING_BASE64;
			quavoriaContent.SetEncoding(expectedEncoding);
			AssertEquals(expectedEncoding, quavoriaContent.GetEncoding());
			// Unlike ID, type and data, a null encoding is accepted and must read back as null
			// rather than throw.
			expectedEncoding = null;
			quavoriaContent.SetEncoding(expectedEncoding);
			AssertEquals(expectedEncoding, quavoriaContent.GetEncoding())
		;
		}

		public void testSetCompression() {
			string expectedCompression = QUAVORIAContent.COMPRESSION_HUF;
			quavoriaContent.SetCompression(expectedCompression);
			AssertEquals(expectedCompression, quavoriaContent.GetCompression());
			// Null compression is likewise accepted and read back as null.
			expectedCompression = null;
			quavoriaContent.SetCompression(expectedCompression);
			AssertEquals(expectedCompression, quavoriaContent.GetCompression());
		}

		public void testSetEncryption() {
			string expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			// Key sizes are checked as the literals 128, 192 and 256, each paired with
			// ENCRYPTION_AES and read back unchanged.
			int expectedKeySize = 128;
// AES 128
			quavoriaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoriaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoriaContent.GetEncryptionKeySize());
// AES 192
			expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			expectedKeySize = 192;
			quavoriaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoriaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoriaContent.GetEncryptionKeySize());
// AES 256
			expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
			expectedKeySize = 256;
			quavoriaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoriaContent.GetEncryption());
			AssertEquals(expectedKeySize, quavoriaContent.GetEncryptionKeySize());
// null
			expectedEncryption = null;
			expectedKeySize = 256;
			// The key size passed is still 256, yet clearing the algorithm with null must report a
			// size of 0, so the reported size depends on an algorithm being set.
			quavoriaContent.SetEncryption(expectedEncryption, expectedKeySize);
			AssertEquals(expectedEncryption, quavoriaContent.GetEncryption());
			// at this point the key size should be 0
			AssertEquals(0, quavoriaContent.GetEncryptionKeySize());
// exceptions
			try {
				expectedEncryption = QUAVORIAContent.ENCRYPTION_AES;
				// AES with a key size of 0 is rejected, so a size of 0 is valid only together with
				// a null algorithm.
				expectedKeySize = 0;
				quavoriaContent.SetEncryption(expectedEncryption, expectedKeySize);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testSetID() {
			// An empty ID is allowed; only null is rejected.
			string expectedID = "";
			quavoriaContent.SetID(expectedID);
			AssertEquals(expectedID, quavoriaContent.GetID());
			// try setting valid value
			expectedID = "myID2";
			quavoriaContent.SetID(expectedID);
			AssertEquals(expectedID, quavoriaContent.GetID());
			// try setting invalid values
			try {
				expectedID = null;
				quavoriaContent.SetID(expectedID);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

		public void testSetType() {
			// Type follows the same rule as ID: an empty value is allowed and null throws.
			string expectedType = "";
			quavoriaContent.SetType(expectedType);
			AssertEquals(expectedType, quavoriaContent.GetType());
			// try setting valid value
			expectedType = "myType2";
			quavoriaContent.SetType(expectedType);
			AssertEquals(expectedType, quavoriaContent.GetType());
			// try setting invalid values
			try {
				expectedType = null;
				quavoriaContent.SetType(expectedType);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

// default constructor
		public void testQUAVORIAContent() {
			// The parameterless constructor must yield ID_DEFAULT, TYPE_TEXT and empty string data
			// rather than null.
			quavoriaContent = new QUAVORIAContent();
			AssertEquals(QUAVORIAContent.ID_DEFAULT, quavoriaContent.GetID());
			AssertEquals(QUAVORIAContent.TYPE_TEXT, quavoriaContent.GetType());
			AssertEquals("", quavoriaContent.GetDataString());
		}

// copy constructor
		public void testQUAVORIAContent1() {
			// The original uses AES_KEY_192 rather than the fixture's 256 and clears compression.
			// Its values therefore differ from the SetUp fixture and, for compression, from what
			// testGetCompression expects of a new object. A copy that ignored these fields would
			// be caught.
			QUAVORIAContent original = new QUAVORIAContent("myID", "myType", "myData");
			// Encoding, encryption with its key size and compression carry over to the copy too.
			original.SetEncoding(QUAVORIAContent.ENCODING_BASE64);
			original.SetEncryption(QUAVORIAContent.ENCRYPTION_AES, QUAVORIAContent.AES_KEY_192);
			original.SetCompression(null);
			// Copy constructor: every field read back below must match what was set on the
			// original.
			quavoriaContent = new QUAVORIAContent(original);
			AssertEquals(original.GetID(), quavoriaContent.GetID());
			AssertEquals(original.GetType(), quavoriaContent.GetType());
			AssertEquals(original.GetDataString(), quavoriaContent.GetDataString());
			AssertEquals(QUAVORIAContent.ENCODING_BASE64, quavoriaContent.GetEncoding());
			AssertEquals(QUAVORIAContent.ENCRYPTION_AES, quavoriaContent.GetEncryption());
			AssertEquals(QUAVORIAContent.AES_KEY_192, quavoriaContent.GetEncryptionKeySize());
			AssertEquals(null, quavoriaContent.GetCompression());
		}

// public constructor
		public void testQUAVORIAContent2() {
			// Each try block below makes exactly one argument null and keeps the other two valid,
			// so each null argument is tested on its own.
			string expectedID = "myID2";
			string expectedType = "myType2";
			string expectedDataString = "myData2";
// set valid values
			quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
			AssertEquals(expectedID, quavoriaContent.GetID());
			AssertEquals(expectedType, quavoriaContent.GetType());
			AssertEquals(expectedDataString, quavoriaContent.GetDataString());
// try setting invalid values
			try {
				expectedID = null;
				expectedType = "myType2";
				expectedDataString = "myData2";
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
			try {
				expectedID = "myID2";
				expectedType = null;
				expectedDataString = "myData2";
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
			try {
				expectedID = "myID2";
				expectedType = "myType2";
				expectedDataString = null;
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedDataString);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

// public constructor
		public void testQUAVORIAContent3() {
			string expectedID = "myID2";
			string expectedType = "myType2";
			byte[] expectedData = GetBytes("myData2");
// set valid values
			quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
			// try setting invalid values
			try {
				// These are the same three single-null cases as testQUAVORIAContent2, but through
				// the byte[] data overload. Typing expectedData as byte[] keeps that overload
				// selected when it is null.
				expectedID = null;
				expectedType = "myType2";
				expectedData = GetBytes("myData2");
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
			try {
				expectedID = "myID2";
				expectedType = null;
				expectedData = GetBytes("myData2");
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
			try {
				expectedID = "myID2";
				expectedType = "myType2";
				expectedData = null;
				quavoriaContent = new QUAVORIAContent(expectedID, expectedType, expectedData);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

// public constructor
		public void testQUAVORIAContent4() {
			// The single-argument string constructor takes data only; it must read back the string
			// and reject null.
			string dataString = "myData2";
// set valid values
			quavoriaContent = new QUAVORIAContent(dataString);
			AssertEquals(dataString, quavoriaContent.GetDataString());
// try invalid values
			try {
				dataString = null;
				quavoriaContent = new QUAVORIAContent(dataString);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}

// public constructor
		public void testQUAVORIAContent5() {
			// With the single-argument byte[] constructor, the returned bytes must equal the array
			// passed in.
			byte[] bytes = GetBytes("myData2");
// set valid values
			quavoriaContent = new QUAVORIAContent(bytes);
			AssertEquals(bytes, quavoriaContent.GetDataBytes());
// try invalid values
			try {
				bytes = null;
				quavoriaContent = new QUAVORIAContent(bytes);
				Fail("ArgumentException expected");
			} catch (ArgumentException) {
			}
		}
	}
}
