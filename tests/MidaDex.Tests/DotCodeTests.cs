/*
 * Checks DotCode output by reading the dots straight off the BMP. One helper turns them back into
 * codeword values in the order they were placed, and another prints the whole dot map as hex rows.
 * The codeword cases fix the encoding of each mode and tilde form, and the hex case fixes
 * placement across blocks. The rest check that vector and font outputs carry the same dots, that a
 * reused encoder matches a new one, and how ratio and mask choices fall back.
 */
using System.Text;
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
			// Requiring more than 20 dots stops an empty result from passing every equality check
			// below.
			Assert.True(modules.Count > 20);
			Assert.Equal(modules, Symbols.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecSVG), "id='R(?<r>\\d+)C(?<c>\\d+)'"));
			// HTML places dots 4 pixels apart at these settings.
			Assert.Equal(modules, Symbols.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecHTML), "left:(?<c>\\d+)px;top:(?<r>\\d+)px", 4));
			// EPS draws each dot as a curve followed by a fill, so only the number of dots is
			// compared.
			Assert.Equal(modules.Count, System.Text.RegularExpressions.Regex.Matches(dotCode.EncodeDotCode(Typed, true, EncodingModes.Auto, 21, 0, 0, 0, VectorTypes.VecEPS), " c\r?\nf\r?\n").Count);
			Assert.Equal(modules, Symbols.Font(dotCode.EncodeDotCode(Typed, 0), "ponmlkjihgfedcba", 4));
			Assert.Equal(modules, Symbols.Font(dotCode.EncodeDotCode(Typed, 1), "PONMLKJIHGFEDCBA", 4));
			// Output mode 4 draws each dot as one ● character.
			string circles = dotCode.EncodeDotCode(Typed, 4);
			Assert.Equal(modules.Count, circles.Count(c => c == '●'));
		}

		/// <summary>
		/// Codeword values 0 to 112 as the nine dots that show them.
		/// </summary>
		static readonly int[] Patterns = { 341, 171, 173, 181, 213, 342, 346, 362, 426, 174, 182, 186, 214, 218, 234, 299, 301, 309, 331, 333, 339, 345, 357, 361, 405, 421, 425, 87, 91, 93, 107, 109, 117, 151, 155, 157, 167, 179, 185, 203, 205, 211, 217, 229, 233, 302, 310, 314, 334, 348, 358, 364, 370, 372, 406, 410, 422, 428, 434, 436, 458, 466, 468, 94, 110, 118, 122, 158, 188, 206, 220, 230, 236, 242, 244, 279, 283, 285, 295, 307, 313, 327, 355, 369, 395, 397, 403, 409, 419, 433, 453, 457, 465, 47, 55, 59, 61, 79, 103, 115, 121, 143, 199, 227, 241, 286, 316, 376, 398, 412, 440, 454, 460 };

		/// <summary>
		/// The data codewords of a symbol made with a fixed mask (2 to 5), QuietZone 0 and
		/// ModuleSize 1: the dots are read in the order they are placed, nine to a codeword after
		/// the two dots of the mask, and the mask is taken off the data words.
		/// </summary>
		static int[] Codewords(byte[] bmp)
		{
			var dots = Symbols.Modules(bmp, 3, 1);
			// Offsets 18 and 22 of a BMP hold its width and height, and the low two bytes are read
			// here. Each dot takes 3 pixels, so dividing gives the dot grid.
			int rows = (bmp[22] | bmp[23] << 8) / 3, cols = (bmp[18] | bmp[19] << 8) / 3;
			var order = new List<bool>();
			// Dots sit only where row and column parity match. With an odd row count, the grid is
			// walked row by row from the bottom; otherwise it is walked column by column from the
			// left. The conditions leave out certain corner positions.
			if (rows % 2 == 1)
			{
				for (int y = rows - 1; y >= 0; y--)
					for (int x = y & 1; x < cols; x += 2)
						if ((y > 0 && y < rows - 1 || x > 0 && x < cols - 2) && (y > 1 && y < rows - 2 || x < cols - 1))
							order.Add(dots.Contains((y, x)));
			}
			else
			{
				for (int x = 0; x < cols; x++)
					for (int y = x & 1; y < rows; y += 2)
						if ((x > 0 && x < cols - 1 || y > 0 && y < rows - 2) && (x > 1 && x < cols - 2 || y < rows - 1))
							order.Add(dots.Contains((y, x)));
			}
			// n is the number of nine-dot words that fit after the two mask dots. For example, 11
			// rows by 16 columns give (88 - 2) / 9 = 9. A count leaving remainder 2 on division by
			// 3 is cut by one, and n - n/3 - 2 words are read, which is 4 here.
			int n = (rows * cols / 2 - 2) / 9;
			if (n % 3 == 2)
				n--;
			// The first two dots give the mask number 0 to 3, which picks the step: word i has i
			// times this step taken off.
			int factor = new[] { 0, 3, 7, 17 }[(order[0] ? 2 : 0) + (order[1] ? 1 : 0)];
			var words = new int[n - n / 3 - 2];
			for (int i = 0; i < words.Length; i++)
			{
				int pattern = 0;
				for (int bit = 0; bit < 9; bit++)
					pattern = pattern << 1 | (order[2 + 9 * i + bit] ? 1 : 0);
				// IndexOf maps the nine-dot pattern back to its value, or -1 if the pattern is not
				// in the table. Adding 113 before the second modulo keeps the result within 0 to
				// 112, because C#'s % can return a negative value. For example, value 5, i = 2 and
				// step 3 give (5 - 6) % 113 = -1, which becomes 112.
				words[i] = ((Array.IndexOf(Patterns, pattern) - i * factor) % 113 + 113) % 113;
			}
			return words;
		}

		/// <summary>
		/// Quiet zone 0 and module size 1 are the settings Codewords and Rows depend on. The
		/// default fixed mask 2 lets the words be unmasked.
		/// </summary>
		static byte[] Bmp(string typed, EncodingModes mode = EncodingModes.Auto, bool tilde = true, int columns = 0, int mask = 2, DotCode dotCode = null) =>
			(dotCode ?? new DotCode()).EncodeDotCode(typed, tilde, mode, 21, columns, 0, mask, 0, 1);

		/// <summary>
		/// The symbol's dot rows in hexadecimal, eight columns to a byte, as zint dumps them.
		/// </summary>
		static string Rows(byte[] bmp)
		{
			var dots = Symbols.Modules(bmp, 3, 1);
			int rows = (bmp[22] | bmp[23] << 8) / 3, cols = (bmp[18] | bmp[19] << 8) / 3;
			var text = new StringBuilder();
			for (int y = 0; y < rows; y++)
			{
				text.Append(y > 0 ? " " : "");
				// Columns past the edge count as blank, so the last byte of a row is padded with
				// zero bits. The leftmost column is the top bit, so dots at columns 0, 2, 4 and 6
				// give AA.
				for (int x = 0; x < cols; x += 8)
				{
					int b = 0;
					for (int bit = 0; bit < 8; bit++)
						b = b << 1 | (dots.Contains((y, x + bit)) ? 1 : 0);
					text.Append(b.ToString("X2"));
				}
			}
			return text.ToString();
		}

		[Theory]
		[InlineData("~d001~d002ABC1234XY~d004Z", EncodingModes.Auto, new[] { 101, 65, 66, 33, 34, 35, 103, 12, 34, 56, 57, 68, 58 })]
		[InlineData("12345678", EncodingModes.CodeSetB, new[] { 106, 105, 12, 34, 56, 78 })]
		[InlineData("AB", EncodingModes.CodeSetA, new[] { 101, 33, 34 })]
		[InlineData("AB", EncodingModes.Binary, new[] { 112, 110, 33, 34 })]
		[InlineData("~2012345ABC", EncodingModes.Auto, new[] { 108, 40, 108, 101, 104, 33, 34, 35 })]
		[InlineData("~d200~2000899~d201", EncodingModes.Auto, new[] { 112, 78, 1, 83, 41, 0, 31 })]
		[InlineData("[)>~d03005~d029ABC~d030~d004\u0103", EncodingModes.Auto, new[] { 106, 97, 33, 34, 35 })]
		[InlineData("[)>~d03001~d029ABC~d030~d004\u0103", EncodingModes.Auto, new[] { 106, 100, 16, 17, 99, 33, 34, 35, 100 })]
		[InlineData("[)>~d03005~d029ABC", EncodingModes.Auto, new[] { 101, 59, 9, 30, 94, 16, 21, 93, 33, 34, 35 })]
		public void DataGivesItsCodewords(string typed, EncodingModes mode, int[] expected)
		{
			int[] words = Codewords(Bmp(typed, mode));
			Assert.Equal(expected, words.Take(expected.Length));
			// Every data word after the expected ones must be 106, the value that fills the unused
			// data words.
			Assert.All(words.Skip(expected.Length), word => Assert.Equal(106, word));
		}

		[Fact]
		public void EmptyDataGivesASymbolWithNoData()
		{
			var dotCode = new DotCode();
			Bmp("123456", dotCode: dotCode);
			// After encoding "123456", the same encoder must give a fresh encoder's symbol for
			// empty input, with every data word 106.
			Assert.All(Codewords(Bmp("", dotCode: dotCode)), word => Assert.Equal(106, word));
			Assert.Equal(Bmp(""), Bmp("", dotCode: dotCode));
		}

		[Fact]
		public void BlocksPastTheFirstGetTheirOwnCheckWords()
		{
			// 101 data words, more than one block holds; the rows are zint's for the same mask and
			// columns.
			const string rows = "A8AA2A8AAA8AA8 41505415051410 0280A02822AA88 11545515500150 08822088202008 54050140545450 AA2A8AA28080A0 44110441050150 2AAAAAAA8A0A08 15555555554000 000000002808A8 40000000044410 AAAAAAAA88A208 15555555404140 822088220AA228 10441104511000 A0882208A22088 44010040145540 A82A0A82A288A0 55154551511410 2A2A8AA2A888A0 40501405155140 0280A028220208 01104411050050 0882208808AA88 55455154401510 AAAAAAAA822A20 15555555554550 00000000228A88 40000000001500 2AAAAAAA882820 15555555450110 A2088220AA8A88 50441104454550 008020082AA008 04110441155450 8AA2A8AA082028 15054150551040 A80A0280A08AA8 55455154504500 88220882288AA8 40501405105050 22A8AA2A822028 41104411014400 AAAAAAAA822288 15555555541150 00000000000A08 40000000554040 2AAAAAAAA2A288 15555555115040 A20882208AA828 44411044001540 8882208820AA88 40100401544510";
			// The data is ten copies of A to J, 100 characters, so the expected map checks
			// placement and every block's check words together.
			Assert.Equal(rows, Rows(Bmp(string.Concat(Enumerable.Repeat("ABCDEFGHIJ", 10)), columns: 53)));
		}

		[Theory]
		[InlineData("Price ~500", "Price ~500")]
		[InlineData("AB~CDE", "AB~CDE")]
		[InlineData("~d12", "~d12")]
		[InlineData("A~", "A~")]
		[InlineData("x~y", "x~y")]
		[InlineData("A~1BCD", "A\u0100BCD")]
		public void TildeSequencesGiveTheirCharacters(string typed, string expected)
		{
			// Each case is compared with its expected text encoded with tilde handling off.
			// Unrecognised forms such as ~5, ~C, ~d with two digits or a trailing ~ must therefore
			// stay as typed.
			Assert.Equal(Bmp(expected, tilde: false), Bmp(typed));
		}

		[Fact]
		public void RatioWithAZeroDigitTakesTheDefault()
		{
			var dotCode = new DotCode();
			// Ratio 30 has a zero digit, so it must give exactly the symbol that ratio 21 gives.
			Assert.Equal(dotCode.EncodeDotCode("123456789", true, EncodingModes.Auto, 21, 0, 0, 0, 1, 1), dotCode.EncodeDotCode("123456789", true, EncodingModes.Auto, 30, 0, 0, 0, 1, 1));
		}

		[Fact]
		public void FullMaskSearchTakesTheBestMaskAndFastTheFirstGoodOne()
		{
			// Masks 2 to 5 are fixed, while 0 and 1 choose a mask themselves. For this data, 0 and
			// 1 must land on 4 and 5 respectively.
			Assert.Equal(Bmp("~1234", mask: 4), Bmp("~1234", mask: 0));
			Assert.Equal(Bmp("~1234", mask: 5), Bmp("~1234", mask: 1));
		}
	}
}
