using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;

namespace MidaDex.Tests
{
	/// <summary>
	/// Test helper: reads the encoders' 1-bit BMP files into module grids and back through ZXing.
	/// </summary>
	static class Symbols
	{
		/// <summary>
		/// Pixels of a 1-bit bottom-up BMP with palette 0 white and 1 black; true is dark.
		/// </summary>
		public static bool[,] Pixels(byte[] bmp)
		{
			Assert.Equal((byte)'B', bmp[0]);
			Assert.Equal((byte)'M', bmp[1]);
			int width = bmp[18] | bmp[19] << 8, height = bmp[22] | bmp[23] << 8;
			int offset = bmp[10], stride = (width + 31) / 32 * 4;
			var pixels = new bool[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					pixels[height - 1 - y, x] = (bmp[offset + y * stride + x / 8] >> (7 - x % 8) & 1) == 1;
			return pixels;
		}

		/// <summary>
		/// What ZXing reads from the image, or null.
		/// </summary>
		public static Result Read(byte[] bmp, BarcodeFormat format, int border = 8)
		{
			bool[,] pixels = Pixels(bmp);
			int height = pixels.GetLength(0), width = pixels.GetLength(1);
			int w = width + 2 * border, h = height + 2 * border;
			var gray = new byte[w * h];
			for (int i = 0; i < gray.Length; i++)
				gray[i] = 255;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					if (pixels[y, x])
						gray[(y + border) * w + x + border] = 0;
			var reader = new BarcodeReaderGeneric { Options = new DecodingOptions { PureBarcode = true, TryHarder = true, PossibleFormats = new[] { format } } };
			return reader.Decode(new RGBLuminanceSource(gray, w, h, RGBLuminanceSource.BitmapFormat.Gray8));
		}

		/// <summary>
		/// The text ZXing reads from the image, or null.
		/// </summary>
		public static string Text(byte[] bmp, BarcodeFormat format) => Read(bmp, format)?.Text;
	
		/// <summary>
		/// Dark modules of an image whose modules are size pixels wide, sampled at offset pixels
		/// into each module.
		/// </summary>
		public static HashSet<(int, int)> Modules(byte[] bmp, int size, int offset = 0)
		{
			bool[,] pixels = Pixels(bmp);
			var dark = new HashSet<(int, int)>();
			for (int y = offset; y < pixels.GetLength(0); y += size)
				for (int x = offset; x < pixels.GetLength(1); x += size)
					if (pixels[y, x])
						dark.Add((y / size, x / size));
			return dark;
		}

		/// <summary>
		/// Dark modules named by a pattern whose groups r and c are the row and the column, each
		/// divided by size.
		/// </summary>
		public static HashSet<(int, int)> Matches(string text, string pattern, int size = 1) =>
			Regex.Matches(text, pattern).Select(m => (int.Parse(m.Groups["r"].Value) / size, int.Parse(m.Groups["c"].Value) / size)).ToHashSet();

		/// <summary>
		/// Dark modules of font text whose characters each stand for a strip of rowsPerLine rows:
		/// the index of a character in alphabet has a bit set for each dark row, top row first.
		/// Characters not in alphabet are skipped.
		/// </summary>
		public static HashSet<(int, int)> Font(string text, string alphabet, int rowsPerLine, int skip = 0)
		{
			var dark = new HashSet<(int, int)>();
			string[] lines = text.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
			for (int line = 0; line < lines.Length; line++)
				for (int x = skip; x < lines[line].Length; x++)
				{
					int value = alphabet.IndexOf(lines[line][x]);
					if (value < 0)
						continue;
					for (int bit = 0; bit < rowsPerLine; bit++)
						if ((value >> (rowsPerLine - 1 - bit) & 1) == 1)
							dark.Add((line * rowsPerLine + bit, x - skip));
				}
			return dark;
		}
	}
}
