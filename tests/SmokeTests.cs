using Xunit;
using Telsano.Utility;

namespace Tests
{
	public class SmokeTests
	{
		[Fact]
		public void BoolCount()
		{
			var c = new AwBoolCount();
			c.AddValue(true);
			Assert.Equal(1, c.TrueCount);
		}
	}
}
