/*
 * Unit tests for QUAVORIAMessage, covering its content list, its to and from addresses, its
 * version and its constructors. SetUp builds one shared fixture: a message holding contents with
 * IDs "1", "2" and "3" and two addresses. test() runs every check between its own SetUp and
 * tearDown, so a check that clears, removes, renames or replaces the message cannot change what
 * the next check sees. Most checks also pass null and expect System.ArgumentException.
 */
using System;

namespace test.rms.rma.quavoria.validator
{
	/// <summary>
	/// Summary description for QUAVORIAMessageValidator.
	/// </summary>
	public class QUAVORIAMessageValidator : QUAVORIATestCase
	{
		/// <summary>
		/// Shared fixture. SetUp fills it and tearDown sets it back to null; several checks assign
		/// a new message to it.
		/// </summary>
		private com.valmeza.rms.rma.quavoria.QUAVORIAMessage quavoriaMessage = null;
		
		//Constructor
		public QUAVORIAMessageValidator()
		{
		}

		/// <summary>
		/// The expected counts elsewhere depend on this fixture: three contents, so GetContentCount
		/// is 3, adding one gives 4 and removing one gives 2.
		/// </summary>
		protected void SetUp()
		{
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage();

			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent1 = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("1","1","1");
			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent2 = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("2","2","2");
			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent3 = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("3","3","3");
			
			quavoriaMessage.AddContent(quavoriaContent1);
			quavoriaMessage.AddContent(quavoriaContent2);
			quavoriaMessage.AddContent(quavoriaContent3);
			// testGetToAddress and testGetFromAddress rebuild addresses from these same strings
			// and compare them against the stored ones.
			quavoriaMessage.SetToAddress(new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("you:80"));				
			quavoriaMessage.SetFromAddress(new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("me:1030"));				
			
		}

		protected void tearDown()
		{
			quavoriaMessage = null;
		}

		/// <summary>
		/// Each check is bracketed by SetUp and tearDown, so the order of the calls below does not
		/// matter. A check left without SetUp would start from null or from whatever the previous
		/// check left behind.
		/// </summary>
		public void test()
		{
			SetUp();
			testAddContent();
			tearDown();

			SetUp();
			testClearContents();
			tearDown();

			SetUp();
			testGetContent();
			tearDown();

			SetUp();
			testGetContentCount();
			tearDown();

			SetUp();
			testGetContents();
			tearDown();

			SetUp();
			testGetFromAddress();
			tearDown();

			SetUp();
			testGetToAddress();
			tearDown();

			SetUp();
			testGetVersion();
			tearDown();

			SetUp();
			testHasContent();
			tearDown();

			SetUp();
			testRemoveContent();
			tearDown();

			SetUp();
			testRemoveContent1();
			tearDown();

			SetUp();
			testSetFromAddress();
			tearDown();

			SetUp();
			testSetToAddress();
			tearDown();
			
			SetUp();
			testQUAVORIAMessage();
			tearDown();

			SetUp();
			testQUAVORIAMessage1();
			tearDown();

			SetUp();
			testQUAVORIAMessage2();
			tearDown();

			SetUp();
			testQUAVORIAMessage3();
			tearDown();

			SetUp();
			testQUAVORIAMessage4();
			tearDown();

			SetUp();
			testSetContentIDinMessage();
			tearDown();

		}

		/// <summary>
		/// 3 contents from SetUp plus one gives the expected count of 4. In each null case, Fail is
		/// reached only if the call before it returns without throwing.
		/// </summary>
		public void testAddContent()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("4","4","4");
			quavoriaMessage.AddContent(quavoriaContent);
			AssertEquals(4, quavoriaMessage.GetContentCount());

			//ArgumentException
			try
			{
				quavoriaContent = null;			
				quavoriaMessage.AddContent(quavoriaContent);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// After ClearContents the count must be 0. Any fresh SetUp restores the three contents.
		/// </summary>
		public void testClearContents()
		{
			quavoriaMessage.ClearContents();
			AssertEquals(0, quavoriaMessage.GetContentCount());
		}
		
		/// <summary>
		/// ID "1" was added in SetUp, so the lookup must find it.
		/// </summary>
		public void testGetContent()
		{
			// Normal
			string idGiven = "1";
			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent = quavoriaMessage.GetContent(idGiven);
			AssertNotNull(quavoriaContent);

			//ArgumentException
			try
			{
				idGiven = null;			
				quavoriaContent = quavoriaMessage.GetContent(idGiven);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		public void testGetContentCount()
		{
			int expCount = 3;
			int outCount = quavoriaMessage.GetContentCount();
			AssertEquals(expCount, outCount);
		}
		
		public void testGetContents()
		{
			AssertNotNull(quavoriaMessage.GetContents());
		}
		
		/// <summary>
		/// Compares the string forms only, so this check passes even when QUAVORIAAddress does not
		/// define equality.
		/// </summary>
		public void testGetFromAddress()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress address = new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("me:1030");
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress outAddress = quavoriaMessage.GetFromAddress();
			AssertEquals(address.ToString(), outAddress.ToString());
		}
		
		public void testGetToAddress()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress expAddress = new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("you:80");
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress outAddress = quavoriaMessage.GetToAddress();
			// Compares the address objects themselves, not their strings, so it relies on
			// QUAVORIAAddress equality by value. A fresh object built from "you:80" has to equal the
			// stored one.
			AssertEquals((object)expAddress, (object)outAddress);
		}
		
		/// <summary>
		/// GetVersion is static and is expected to return the VERSION constant unchanged.
		/// </summary>
		public void testGetVersion()
		{
			string expVersion = com.valmeza.rms.rma.quavoria.QUAVORIAMessage.VERSION;
			string outVersion = com.valmeza.rms.rma.quavoria.QUAVORIAMessage.GetVersion();
			AssertEquals(expVersion, outVersion);
		}
		
		/// <summary>
		/// IDs "1" to "3" come from SetUp. "4" is absent because testAddContent, which adds it, ran
		/// against a different fixture.
		/// </summary>
		public void testHasContent()
		{
			// Normal
			string idGiven = "1";
			bool expResult = true;
			bool outResult = quavoriaMessage.HasContent(idGiven);
			AssertEquals(expResult, outResult);
			// Normal
			idGiven = "2";
			expResult = true;
			outResult = quavoriaMessage.HasContent(idGiven);
			AssertEquals(expResult, outResult);
			// Normal
			idGiven = "3";
			expResult = true;
			outResult = quavoriaMessage.HasContent(idGiven);
			AssertEquals(expResult, outResult);
			// Normal
			idGiven = "4";
			expResult = false;
			outResult = quavoriaMessage.HasContent(idGiven);
			AssertEquals(expResult, outResult);

			//ArgumentException
			try
			{
				idGiven = null;			
				expResult = false;
				outResult = quavoriaMessage.HasContent(idGiven);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// The object passed here was never added and has empty second and third arguments.
		/// Expecting the count to drop from 3 to 2 means removal has to match on ID, not on object
		/// identity.
		/// </summary>
		public void testRemoveContent()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAContent quavoriaContent = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("2" , "", "");
			quavoriaMessage.RemoveContent(quavoriaContent);
			AssertEquals(2, quavoriaMessage.GetContentCount());
			AssertEquals(true, quavoriaMessage.HasContent("1"));
			AssertEquals(true, quavoriaMessage.HasContent("3"));
			
			//ArgumentException
			try
			{
				quavoriaContent = null;
				quavoriaMessage.RemoveContent(quavoriaContent);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// Same outcome as testRemoveContent, but through the overload that takes the ID string.
		/// </summary>
		public void testRemoveContent1()
		{
			string id = "2";
			quavoriaMessage.RemoveContent(id);
			AssertEquals(2, quavoriaMessage.GetContentCount());
			AssertEquals(true, quavoriaMessage.HasContent("1"));
			AssertEquals(true, quavoriaMessage.HasContent("3"));

			//ArgumentException
			try
			{
				id = null;
				quavoriaMessage.RemoveContent(id);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// The setter replaces the address that SetUp stored, so reading it back must give the new
		/// value.
		/// </summary>
		public void testSetFromAddress()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress expAddress = new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("testHost:7777");
			quavoriaMessage.SetFromAddress(expAddress);
			AssertEquals(expAddress.ToString(), quavoriaMessage.GetFromAddress().ToString());
			try
			{
				expAddress = null;
				quavoriaMessage.SetFromAddress(expAddress);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// Mirrors testSetFromAddress for the destination address.
		/// </summary>
		public void testSetToAddress()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAAddress expAddress = new com.valmeza.rms.rma.quavoria.QUAVORIAAddress("testHost:7777");
			quavoriaMessage.SetToAddress(expAddress);
			AssertEquals(expAddress.ToString(), quavoriaMessage.GetToAddress().ToString());
			try
			{
				expAddress = null;
				quavoriaMessage.SetToAddress(expAddress);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// Replaces the fixture with a message built by the parameterless constructor.
		/// </summary>
		public void testQUAVORIAMessage()
		{
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage();
			AssertNotNull(quavoriaMessage);
		}
		
		/// <summary>
		/// The content is built with the one-argument constructor. The message built from it must
		/// report that content's ID as present.
		/// </summary>
		public void testQUAVORIAMessage1()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAContent content = new com.valmeza.rms.rma.quavoria.QUAVORIAContent("1");
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(content);
			AssertEquals(true, quavoriaMessage.HasContent(content.GetID()));
			try
			{
				content = null;
				quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(content);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// The new message is built from the fixture message and must report the same count, 3.
		/// </summary>
		public void testQUAVORIAMessage2()
		{
			com.valmeza.rms.rma.quavoria.QUAVORIAMessage outQUAVORIAMessage = quavoriaMessage;
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(outQUAVORIAMessage);
			AssertEquals(outQUAVORIAMessage.GetContentCount(), quavoriaMessage.GetContentCount());
			try
			{
				outQUAVORIAMessage = null;
				quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(outQUAVORIAMessage);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		/// <summary>
		/// An empty envelope string is accepted, while a null one is not.
		/// </summary>
		public void testQUAVORIAMessage3()
		{
			//Normal
			string quavoriaEnvelope = "";
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(quavoriaEnvelope);
			AssertNotNull(quavoriaMessage);

			//ArgumentExcpetion
			try
			{
				quavoriaEnvelope = null;
				quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(quavoriaEnvelope);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}			
		
		}
		
		/// <summary>
		/// A newly allocated 128-byte array is accepted, while a null array is not.
		/// </summary>
		public void testQUAVORIAMessage4()
		{
			//Normal CONDITION
			byte[] byteArray = new byte[128];
			quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(byteArray);
			AssertNotNull(quavoriaMessage);

			//ArgumentExcpetion
			try
			{
				byteArray = null;
				quavoriaMessage = new com.valmeza.rms.rma.quavoria.QUAVORIAMessage(byteArray);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}			
		}
		
		/// <summary>
		/// Renames content "1" to "2" through the object that GetContent returns. Before the rename
		/// the IDs are {1, 2, 3}; afterwards the expected count is 2, "1" is gone and "2" remains.
		/// So the message must key its contents by their current ID, and the renamed content takes
		/// the place of the earlier "2".
		/// </summary>
		public void testSetContentIDinMessage()
		{
			quavoriaMessage.GetContent("1").SetID("2");
			AssertEquals(2, quavoriaMessage.GetContentCount());
			AssertEquals(false, quavoriaMessage.HasContent("1"));
			AssertEquals(true, quavoriaMessage.HasContent("2"));
			// The entry now stored under "2" is expected to return "1" from GetType, which marks
			// it as the renamed content built from ("1","1","1") and not the original content "2".
			AssertEquals("1", quavoriaMessage.GetContent("2").GetType());
		}
	}
}
