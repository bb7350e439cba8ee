using System;
using System.IO;
using Aztec = MidaDex.NetStandard.Aztec.FontEncoder;
using DotCode = MidaDex.NetStandard.DotCode.FontEncoder;
using MaxiCode = MidaDex.NetStandard.MaxiCode.FontEncoder;

namespace Encode
{
	/// <summary>
	/// Example caller of the library: encodes its last argument as one symbol.
	/// Encode dotcode|aztec|maxicode bmp FILE DATA      writes a BMP image to FILE
	/// Encode dotcode|aztec svg|eps|html DATA           prints the vector image
	/// Encode dotcode|aztec font TYPE DATA              prints font text (DotCode 0 to 4, Aztec 0 or 1)
	/// Encode maxicode font DATA                        prints MaxiCode font text
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: Encode dotcode|aztec|maxicode bmp FILE DATA | svg|eps|html DATA | font [TYPE] DATA");
				return 2;
			}
			string symbology = args[0].ToLowerInvariant(), output = args[1].ToLowerInvariant(), data = args[args.Length - 1];

			if (output == "bmp")
			{
				byte[] image;
				if (symbology == "dotcode")
					image = new DotCode.DotCode().EncodeDotCode(data, true, DotCode.EncodingModes.Auto, 21, 0, 0, 0, 1, 3);
				else if (symbology == "aztec")
					image = new Aztec.Aztec().EncodeAztec(data, true, Aztec.EncodingModes.Auto, 0, 1, 4);
				else
					image = new MaxiCode.MaxiCode().EncodeMaxiCode(data, true, MaxiCode.EncodingModes.Mode2, MaxiCode.OutputMode.Image, 16);
				File.WriteAllBytes(args[2], image);
				Console.WriteLine(args[2] + ": " + image.Length + " bytes");
			}
			else if (output == "font")
			{
				if (symbology == "dotcode")
					Console.Write(new DotCode.DotCode().EncodeDotCode(data, int.Parse(args[2])));
				else if (symbology == "aztec")
					Console.Write(new Aztec.Aztec().EncodeAztec(data, true, Aztec.EncodingModes.Auto, 0, (Aztec.OutputTypes)int.Parse(args[2])));
				else
					Console.Write(new MaxiCode.MaxiCode().EncodeMaxiCode(data));
			}
			else
			{
				int vector = Array.IndexOf(new[] { "svg", "eps", "html" }, output);
				if (symbology == "dotcode")
					Console.Write(new DotCode.DotCode().EncodeDotCode(data, true, DotCode.EncodingModes.Auto, 21, 0, 0, 0, (DotCode.VectorTypes)vector));
				else
					Console.Write(new Aztec.Aztec().EncodeAztec(data, true, Aztec.EncodingModes.Auto, 0, (Aztec.VectorTypes)vector));
			}
			return 0;
		}
	}
}
