/*
 * Runs the app's pages through Program.Run with the choices a user would make (page, option index,
 * text, ratio) and compares each result with the encoder library called directly with the same
 * settings. Text results are compared as strings. Image results are written to a file, and the
 * returned text names that file, so Shown reads it back.
 */
using MidaDex.NetStandard.DotCode.FontEncoder;
using MidaDex.NetStandard.MaxiCode.FontEncoder;
using XamarinHost;
using ZXing;

namespace MidaDex.Tests
{
	/// <summary>
	/// The app's pages, started through App on the stand-in platform as a user would use them.
	/// </summary>
	public class AppTests
	{
		/// <summary>
		/// The path is everything before the last ": " in the output, so a path that itself
		/// contains ": " still splits in the right place.
		/// </summary>
		static byte[] Shown(string output) => File.ReadAllBytes(output.Substring(0, output.LastIndexOf(": ")));

		[Fact]
		public void DotCodePageShowsTheSymbol()
		{
			Assert.Equal(new DotCode().EncodeDotCode("~1234", 0, true, NetStandard.DotCode.FontEncoder.EncodingModes.Auto, 21, 0, 0, "", 0, 1), Program.Run(new[] { "DotCode", "0", "~1234", "21" }));
			Assert.Equal(new DotCode().EncodeDotCode("ABC12", 3, true, NetStandard.DotCode.FontEncoder.EncodingModes.Auto, 31, 0, 0, "", 0, 1), Program.Run(new[] { "DotCode", "3", "ABC12", "31" }));
			// Option 5 writes a BMP file instead of returning text, so the file's bytes are
			// compared with what the image overload returns.
			Assert.Equal(new DotCode().EncodeDotCode("~1234", true, NetStandard.DotCode.FontEncoder.EncodingModes.Auto, 21, 0, 0, 0, 1, 3), Shown(Program.Run(new[] { "DotCode", "5", "~1234", "21" })));
		}

		[Fact]
		public void RatioThatDoesNotParseTakesTheDefault()
		{
			string expected = new DotCode().EncodeDotCode("123", 0, true, NetStandard.DotCode.FontEncoder.EncodingModes.Auto, 21, 0, 0, "", 0, 1);
			Assert.Equal(expected, Program.Run(new[] { "DotCode", "0", "123", "" }));
			Assert.Equal(expected, Program.Run(new[] { "DotCode", "0", "123", "abc" }));
		}

		[Fact]
		public void MaxiCodePageShowsTheSymbol()
		{
			const string typed = "152382802~d029840~d029001~d029Hello";
			Assert.Equal(new MaxiCode().EncodeMaxiCode(typed, true, NetStandard.MaxiCode.FontEncoder.EncodingModes.Mode2, null), Program.Run(new[] { "MaxiCode", "0", typed }));
			// Once ZXing reads the image, the ~d029 sequences come back as GS characters (code
			// 29).
			Assert.Equal("152382802\u001D840\u001D001\u001DHello", Symbols.Text(Shown(Program.Run(new[] { "MaxiCode", "1", typed })), BarcodeFormat.MAXICODE));
		}

		[Fact]
		public void FontsPageOpensWithItsLabels()
		{
			string shown = Program.Run(new[] { "Fonts" });
			Assert.StartsWith("Hello Forms with XAML" + Environment.NewLine + "Italics" + Environment.NewLine, shown);
			Assert.Contains("Red,  blue,  and green! ", shown);
		}
	}
}
