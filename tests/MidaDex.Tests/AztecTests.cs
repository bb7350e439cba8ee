using MidaDex.NetStandard.Aztec.FontEncoder;
using ZXing;

namespace MidaDex.Tests
{
	public class AztecTests
	{
		const string Typed = "Hello World 12345";

		[Fact]
		public void BmpReadsBackToTypedText()
		{
			byte[] bmp = new Aztec().EncodeAztec(Typed, true, EncodingModes.Auto, 0, 1, 3);
			Assert.Equal(Typed, Symbols.Text(bmp, BarcodeFormat.AZTEC));
		}

		[Fact]
		public void VectorsDrawTheBmpModules()
		{
			var aztec = new Aztec();
			var modules = Symbols.Modules(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, 2, 1), 1);
			Assert.NotEmpty(modules);
			Assert.Equal(modules, Symbols.Matches(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecSVG, null, 2, 2), "id='R(?<r>\\d+)C(?<c>\\d+)'"));
			Assert.Equal(modules, Symbols.Matches(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecHTML, null, 2, 2), "left:(?<c>\\d+)px;top:(?<r>\\d+)px", 8));
			string eps = aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecEPS, "\n", 2, 1);
			int height = int.Parse(System.Text.RegularExpressions.Regex.Match(eps, "BoundingBox: 0 0 \\d+ (\\d+)").Groups[1].Value);
			var corners = Symbols.Matches(eps.Substring(eps.IndexOf("\n*U\n")), "\n(?<c>\\d+) (?<r>\\d+) m\n");
			Assert.Equal(modules, corners.Select(m => ((height - m.Item1) / 4, m.Item2 / 4)).ToHashSet());
		}

		[Fact]
		public void FontTextHoldsTheBmpModules()
		{
			var aztec = new Aztec();
			var modules = Symbols.Modules(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, 0, 1), 1);
			Assert.Equal(modules, Symbols.Font(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, OutputTypes.IDA2DFont), "PONMLKJIHGFEDCBA", 4, 1));
			Assert.Equal(modules, Symbols.Font(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, OutputTypes.IDAMonospaceFont), " ▄▀█", 2));
		}

		[Fact]
		public void ForcedModesApply()
		{
			var aztec = new Aztec();
			Assert.Equal("1234", Symbols.Text(aztec.EncodeAztec("AB12CD34", true, EncodingModes.Numeric, 0, 1, 3), BarcodeFormat.AZTEC));
			byte[] bytes = aztec.EncodeAztec("HELLO", true, EncodingModes.Byte, 0, 1, 3);
			Assert.Equal("HELLO", Symbols.Text(bytes, BarcodeFormat.AZTEC));
			Assert.NotEqual(aztec.EncodeAztec("HELLO", true, EncodingModes.Auto, 0, 1, 3), bytes);
		}
	}
}
