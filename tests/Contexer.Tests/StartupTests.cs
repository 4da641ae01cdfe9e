/*
 * Checks that the strong-name public key check throws for the assembly that holds StringUtils.
 */
using System;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	public class StartupTests
	{
		[Fact]
		public void StrongNameCheckRefusesABuildNotSignedWithTheMakersKey()
		{
			Assert.ThrowsAny<Exception>(() => StrongNameChecker.VerifyPublicKey(typeof(StringUtils).Assembly));
		}
	}
}
