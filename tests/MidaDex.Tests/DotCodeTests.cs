using MidaDex.NetStandard.DotCode.FontEncoder;

namespace MidaDex.Tests
{
	public class DotCodeTests
	{
		const string Typed = "DotCode 2024~d0291234";

		[Fact]
		public void BmpVectorsAndFontsHoldTheSameModules()
		{
			var dotCode = new DotCode();
			var modules = Symbols.Modules(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, 1, 1), 3, 1);
			Assert.True(modules.Count > 20);
			Assert.Equal(modules, Symbols.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecSVG), "id='R(?<r>\\d+)C(?<c>\\d+)'"));
			Assert.Equal(modules, Symbols.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecHTML), "left:(?<c>\\d+)px;top:(?<r>\\d+)px", 4));
			Assert.Equal(modules.Count, System.Text.RegularExpressions.Regex.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecEPS), " c\r?\nf\r?\n").Count);
			Assert.Equal(modules, Symbols.Font(dotCode.EncodeDotCode(Typed, 0), "ponmlkjihgfedcba", 4));
			Assert.Equal(modules, Symbols.Font(dotCode.EncodeDotCode(Typed, 1), "PONMLKJIHGFEDCBA", 4));
			string circles = dotCode.EncodeDotCode(Typed, 4);
			Assert.Equal(modules.Count, circles.Count(c => c == '●'));
		}
	}
}
