using Xunit;

namespace Cribbage.Tests
{
	public class BuildTests
	{
		[Fact]
		public void StartEndsOnQuit()
		{
			System.Console.SetIn(new System.IO.StringReader("quit\n"));
			Assert.Equal(0, Start.Program.Main(new[] { System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cribbage-test-data") }));
		}
	}
}
