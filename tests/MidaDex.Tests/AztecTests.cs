/*
 * Encodes Aztec symbols as BMP, vector and font output and checks them in two ways. ZXing must
 * read a BMP back to the typed text, and every other output must mark the same set of (row,
 * column) modules as the BMP. Further cases cover forced modes, large data and tilde sequences.
 * Empty or oversized input is also covered: there, an encoder that was already used must give the
 * same result as a new one.
 */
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
			// SVG names each module by its row and column. HTML gives pixel offsets, 8 to a module
			// at these sizes.
			Assert.Equal(modules, Symbols.Matches(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecSVG, null, 2, 2), "id='R(?<r>\\d+)C(?<c>\\d+)'"));
			Assert.Equal(modules, Symbols.Matches(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecHTML, null, 2, 2), "left:(?<c>\\d+)px;top:(?<r>\\d+)px", 8));
			string eps = aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, VectorTypes.VecEPS, "\n", 2, 1);
			// EPS measures y upward from the bottom, so the row comes from the bounding-box height
			// less y, at 4 units per module. For example, with height 100, "8 96 m" gives row (100
			// - 96) / 4 = 1 and column 8 / 4 = 2.
			int height = int.Parse(System.Text.RegularExpressions.Regex.Match(eps, "BoundingBox: 0 0 \\d+ (\\d+)").Groups[1].Value);
			// Matching starts at the "*U" line, so nothing before it is taken as a module corner.
			var corners = Symbols.Matches(eps.Substring(eps.IndexOf("\n*U\n")), "\n(?<c>\\d+) (?<r>\\d+) m\n");
			Assert.Equal(modules, corners.Select(m => ((height - m.Item1) / 4, m.Item2 / 4)).ToHashSet());
		}

		[Fact]
		public void FontTextHoldsTheBmpModules()
		{
			var aztec = new Aztec();
			var modules = Symbols.Modules(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, 0, 1), 1);
			Assert.Equal(modules, Symbols.Font(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, OutputTypes.IDA2DFont), "PONMLKJIHGFEDCBA", 4, 1));
			// The monospace font packs two stacked modules into each character: a space, a lower
			// half block, an upper half block or a full block covers the four on/off pairs.
			Assert.Equal(modules, Symbols.Font(aztec.EncodeAztec(Typed, true, EncodingModes.Auto, 0, OutputTypes.IDAMonospaceFont), " ▄▀█", 2));
		}

		[Fact]
		public void ForcedModesApply()
		{
			var aztec = new Aztec();
			// Numeric mode keeps only the digits, so the letters are dropped rather than making
			// the encode fail.
			Assert.Equal("1234", Symbols.Text(aztec.EncodeAztec("AB12CD34", true, EncodingModes.Numeric, 0, 1, 3), BarcodeFormat.AZTEC));
			byte[] bytes = aztec.EncodeAztec("HELLO", true, EncodingModes.Byte, 0, 1, 3);
			Assert.Equal("HELLO", Symbols.Text(bytes, BarcodeFormat.AZTEC));
			// Byte mode reads back the same text, but it must give a different symbol from Auto,
			// which shows the mode was applied.
			Assert.NotEqual(aztec.EncodeAztec("HELLO", true, EncodingModes.Auto, 0, 1, 3), bytes);
		}

		static string Read(string typed, int errCorrection, EncodingModes mode = EncodingModes.Auto) =>
			Symbols.Text(new Aztec().EncodeAztec(typed, true, mode, errCorrection, 1, 2), BarcodeFormat.AZTEC);

		[Theory]
		[InlineData("Hello World", 99, EncodingModes.Auto)]
		[InlineData("x1880", 0, EncodingModes.Byte)]
		[InlineData("\u00E91050", 10, EncodingModes.Auto)]
		[InlineData("\u000054", 10, EncodingModes.Auto)]
		public void LargeSymbolsHoldTheirData(string typed, int errCorrection, EncodingModes mode)
		{
			// Entries shorter than 6 characters are shorthand: the first character repeated the
			// number of times that follows. For example, "x1880" becomes 1880 'x's, and é1050
			// becomes 1050 é's, which UTF-8 turns into 2100 bytes, each é reading back as the
			// Latin-1 pair Ã©. "Hello World" is long enough to pass through unchanged.
			if (typed.Length < 6)
				typed = new string(typed[0], int.Parse(typed.Substring(1)));
			// The reader gives the symbol's bytes, which hold the text as UTF-8.
			Assert.Equal(System.Text.Encoding.Latin1.GetString(System.Text.Encoding.UTF8.GetBytes(typed)), Read(typed, errCorrection, mode));
		}

		[Theory]
		[InlineData("a~b", "a~b")]
		[InlineData("A~~", "A~")]
		[InlineData("~", "~")]
		[InlineData("A~1BCD", "A\u001DBCD")]
		[InlineData("AB~d65", "AB~d65")]
		[InlineData("X~m1", "X~m1")]
		[InlineData("ab~f02", "ab0")]
		[InlineData("12~m02~m02", "1239")]
		[InlineData("AB~f02CD~f02", "ABLCDP")]
		[InlineData("A1~i02B2~i02", "A1XB2R")]
		public void TildeSequencesGiveTheirText(string typed, string expected)
		{
			// Incomplete sequences stay as typed: ~d with two digits, ~m with one digit, or ~
			// before a letter. ~~ gives a single ~ and ~1 gives GS. Each two-digit ~f, ~m and ~i
			// sequence is replaced by one character, as the expected text shows.
			Assert.Equal(expected, Read(typed, 0));
		}

		[Fact]
		public void EmptyOrOversizedDataGivesNoSymbol()
		{
			var aztec = new Aztec();
			aztec.EncodeAztec("ABC", true, EncodingModes.Auto, 0, 1, 1);
			// An encoder that already made a symbol must give the same empty-input result as a new
			// one, so nothing from an earlier call carries into the next.
			Assert.Equal(new Aztec().EncodeAztec("", true, EncodingModes.Auto, 0, 1, 1), aztec.EncodeAztec("", true, EncodingModes.Auto, 0, 1, 1));
			aztec.EncodeAztec("ABC", true, EncodingModes.Auto, 0, VectorTypes.VecSVG);
			Assert.Equal(new Aztec().EncodeAztec("", true, EncodingModes.Auto, 0, VectorTypes.VecSVG), aztec.EncodeAztec("", true, EncodingModes.Auto, 0, VectorTypes.VecSVG));
			aztec.EncodeAztec("ABC", true, EncodingModes.Auto, 0, OutputTypes.IDA2DFont);
			Assert.Equal("", aztec.EncodeAztec("", true, EncodingModes.Auto, 0, OutputTypes.IDA2DFont));
			// 2,000 bytes do not fit at the default error correction: only the quiet zone is left.
			bool[,] pixels = Symbols.Pixels(aztec.EncodeAztec(new string('\u00E9', 1000), true, EncodingModes.Auto, 0, 1, 1));
			Assert.Equal(2, pixels.GetLength(1));
			Assert.DoesNotContain(true, pixels.Cast<bool>());
		}
	}
}
