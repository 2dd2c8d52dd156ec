/*
 * Runs each validator as its own xunit fact, so a failed Assert inside one validator's test method
 * fails only the fact of the same name here.
 */
using Xunit;

namespace test.rms.rma.quavoria.validator
{
	/// <summary>
	/// Runs each validator of the project.
	/// </summary>
	public class ValidatorTests
	{
		[Fact]
		public void Sha1()
		{
			new Sha1Validator().test();
		}

		[Fact]
		public void QUAVORIAMessage()
		{
			new QUAVORIAMessageValidator().test();
		}

		[Fact]
		public void QUAVORIAContent()
		{
			new QUAVORIAContentValidator().test();
		}

		[Fact]
		public void QUAVORIADecoder()
		{
			new QUAVORIADecoderValidator().test();
		}

		[Fact]
		public void QUAVORIAEncoder()
		{
			new QUAVORIAEncoderValidator().test();
		}
	}
}
