namespace MidaDex.NetStandard.Aztec.FontEncoder
{
	/// <summary>
	/// Specifies the various modes of encoding for Aztec barcodes.
	/// </summary>
	public enum EncodingModes
	{
		/// <summary>
		/// Specifies Auto encoding mode, which switches between the character sets automatically.
		/// </summary>
		Auto,
		/// <summary>
		/// Specifies that only byte (binary) encoding will be used.
		/// </summary>
		Byte,
		/// <summary>
		/// Specifies that only digits will be encoded; other characters are dropped.
		/// </summary>
		Numeric,
		/// <summary>
		/// Specifies that only text will be encoded, without binary; other characters are dropped.
		/// </summary>
		Text
	}

	/// <summary>
	/// Specifies the output file type to be written to a file.
	/// </summary>
	public enum VectorTypes
	{
		/// <summary>
		/// SVG image writer.
		/// </summary>
		VecSVG,

		/// <summary>
		/// EPS image writer.
		/// </summary>
		VecEPS,

		/// <summary>
		/// HTML web page writer.
		/// </summary>
		VecHTML
	}
}
