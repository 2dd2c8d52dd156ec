using System;

using com.valmeza.rms.lib;
using com.valmeza.rms.lib.security;

namespace test.rms.rma.quavoria.validator
{
	/// <summary>
	/// Summary description for Sha1Validator.
	/// </summary>
	public class Sha1Validator:QUAVORIATestCase
	{
		private Sha1 sha1 = null;
		
		public Sha1Validator()
		{
		}



		protected void setUp()
		{
			sha1 = new Sha1();
		}

		protected void tearDown()
		{
			sha1 = null;
		}

		/// <summary>
		/// Each check gets its own fresh Sha1 instance through setUp and tearDown.
		/// </summary>
		public void test()
		{
			setUp();
			testComputeHash();
			tearDown();

			setUp();
			testSha1();
			tearDown();
		}

		/// <summary>
		/// ComputeHash is static, so this check does not use the instance made by setUp.
		/// </summary>
		public void testComputeHash()
		{
			/* Sample 1 - Message Digest = a9993e364706816aba3e25717850c26c9cd0d89d */
			// Preparing the byteArray related to "abc"
			byte[] byteArray = GetBytes("abc");
			// Calling the ComputeHash --> result To be passed to Assert.AssertEquals 
			byte[] hashArray = Sha1.ComputeHash(byteArray);
			// Take the actual result, Hashcode --> need to Convert it to string for assert.
			string messageDigest = "a9993e364706816aba3e25717850c26c9cd0d89d".ToUpper();		
			string actualMessageDigest = "";
			for(int i=0; i<hashArray.Length; i++)
			{
				actualMessageDigest += Hex.Encode(hashArray[i],false); 
			}
			// Assert equals 
			AssertEquals(messageDigest, actualMessageDigest); 

			/* Sample 2 - Message Digest = 84983e441c3bd26ebaae4aa1f95129e5e54670f1 */
			// Preparing the byteArray related to "abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"
			byteArray = GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
			// Calling the ComputeHash --> result To be passed to Assert.AssertEquals 
			hashArray = Sha1.ComputeHash(byteArray);
			// Take the actual result, Hashcode --> need to Convert it to string for assert.
			messageDigest = "84983e441c3bd26ebaae4aa1f95129e5e54670f1".ToUpper();		
			// The string has to be reset here, or the second digest would be appended after the
			// first.
			actualMessageDigest = "";
			for(int i=0; i<hashArray.Length; i++)
			{
				actualMessageDigest += Hex.Encode(hashArray[i],false); 
			}
			// Assert equals 
			AssertEquals(messageDigest, actualMessageDigest); 

			//Exception --> Given array is NULL 
			try
			{
				byteArray = null;
				hashArray = Sha1.ComputeHash(byteArray);
				Fail("ArgumentException expected");
			}
			catch(System.ArgumentException)
			{
			}
		}
		
		public void testSha1()
		{
			sha1 = new Sha1();
			AssertNotNull(sha1);
		}
	}
}
