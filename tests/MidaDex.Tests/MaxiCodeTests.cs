/*
 * Encodes MaxiCode in Mode 2 and checks the image by having ZXing read it back. It checks the font
 * text by matching each character with the pixel at its hexagon's centre. Tilde sequences, data
 * past capacity and empty input are covered as well, the last with an encoder that was already
 * used.
 */
using MidaDex.NetStandard.MaxiCode.FontEncoder;
using ZXing;

namespace MidaDex.Tests
{
	public class MaxiCodeTests
	{
		static string Read(string typed) =>
			Symbols.Text(new MaxiCode().EncodeMaxiCode(typed, true, EncodingModes.Mode2, OutputMode.Image, 16), BarcodeFormat.MAXICODE);

		[Theory]
		[InlineData("[)>\u001E01\u001D96152382802\u001D840\u001D001\u001D1Z00004951\u001DUPSN\u001D06X610\u001D159\u001D1234567\u001D1/1\u001D\u001DY\u001D634 ALPHA DR\u001DPITTSBURGH\u001DPA\u001E\u0004")]
		[InlineData("12345\u001D276\u001D123\u001DShip to: Berlin 123456789")]
		[InlineData("MidaDex .Net Standard 2")]
		[InlineData("café ñ¿ x\u0001y ÀÉ àbc")]
		public void ImageReadsBackToTypedData(string typed)
		{
			Assert.Equal(typed, Read(typed));
		}

		[Fact]
		public void DataPastTheCapacityIsLeftOut()
		{
			string typed = string.Concat(Enumerable.Repeat("Lorem ipsum DOLOR 123456789 ", 8));
			string read = Read(typed);
			// 224 characters do not fit, so only a prefix of more than 80 characters must come
			// back.
			Assert.True(read.Length > 80);
			Assert.StartsWith(read, typed);
		}

		[Fact]
		public void FontTextHoldsTheImageModules()
		{
			const string typed = "12345\u001D276\u001D123\u001Dfont";
			var maxiCode = new MaxiCode();
			string[] lines = maxiCode.EncodeMaxiCode(typed, true, EncodingModes.Mode2, "\n").Split('\n');
			bool[,] pixels = Symbols.Pixels(maxiCode.EncodeMaxiCode(typed, true, EncodingModes.Mode2, OutputMode.Image, 20));
			// There are 33 rows of 30 characters, each ending in the separator, so splitting
			// leaves an empty last entry.
			Assert.Equal(34, lines.Length);
			Assert.Equal("", lines[33]);
			Assert.Equal('e', lines[16][14]);
			// Each module is a hexagon 20 pixels wide with corner radius 20/√3. Rows are 1.5r
			// apart and odd rows shift by half a module, so row 1, column 0 is centred at x = 40,
			// y ≈ 48.9.
			double r = 20 / Math.Sqrt(3);
			for (int row = 0; row < 33; row++)
			{
				Assert.Equal(30, lines[row].Length);
				for (int col = 0; col < 30; col++)
				{
					char c = lines[row][col];
					Assert.Contains(c, row % 2 == 0 ? "abe" : "cd");
					double x = 20 * (1.5 + col + row % 2 * 0.5), y = 20 + r + row * 1.5 * r;
					// Within 5 rows and columns of the centre character 'e', light characters are
					// not checked against the image; only dark ones are.
					bool finder = Math.Abs(col - 14) < 6 && Math.Abs(row - 16) < 6;
					if (!finder || c == 'b' || c == 'd')
						Assert.Equal(c == 'b' || c == 'd', pixels[(int)y, (int)x]);
				}
			}
		}

		[Fact]
		public void TildeSequencesGiveTheirCharacters()
		{
			// ~dNNN gives the character with that decimal code and ~~ gives one ~, while ~b and ~c
			// stay as typed.
			Assert.Equal("[)>\u001E01\u001D9612345\u001D840\u001D001\u001Da~b~c\u001E\u0004", Read("[)>~d03001~d0299612345~d029840~d029001~d029a~~b~c~d030~d004"));
		}

		[Fact]
		public void EmptyDataGivesNoSymbol()
		{
			var maxiCode = new MaxiCode();
			maxiCode.EncodeMaxiCode("ABC", true, EncodingModes.Mode2, null);
			Assert.Equal("", maxiCode.EncodeMaxiCode("", true, EncodingModes.Mode2, null));
			byte[] bmp = maxiCode.EncodeMaxiCode("", true, EncodingModes.Mode2, OutputMode.Image, 16);
			Assert.Empty(Symbols.Pixels(bmp));
		}
	}
}
