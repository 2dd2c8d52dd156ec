using System;
using Xunit;

namespace test.rms.rma.quavoria.validator
{
	/// <summary>
	/// Base class of the validators. Failures go through xunit's Assert.
	/// </summary>
	public class QUAVORIATestCase
	{
		protected byte[] GetBytes(string s)
		{
			return com.valmeza.rms.lib.Convert.ToByteArray(s);
		}

		protected byte[] RandomBytes(int count)
		{
			byte[] bytes = new byte[count];
			new Random().NextBytes(bytes);
			return bytes;
		}

		/// <summary>
		/// Byte arrays are compared element by element, everything else by Equals.
		/// </summary>
		protected void AssertEquals(object expected, object actual)
		{
			if(expected is byte[] && actual is byte[])
				Assert.Equal((byte[])expected, (byte[])actual);
			else
				Assert.True(Equals(expected, actual), "expected: " + expected + ", actual: " + actual);
		}

		protected void AssertNotNull(object o)
		{
			Assert.NotNull(o);
		}

		protected void Fail(string message)
		{
			Assert.Fail(message);
		}
	}
}
