namespace MidaDex.NetStandard.DotCode.FontEncoder
{
	/// <summary>
	/// Specifies the various modes of encoding for DotCode barcodes.
	/// </summary>
	public enum EncodingModes
	{
		/// <summary>
		/// Specifies Auto encoding mode, which switches between Code sets automatically.
		/// </summary>
		Auto,
		/// <summary>
		/// Specifies that only Code set A will be used.
		/// </summary>
		CodeSetA,
		/// <summary>
		/// Specifies that only Code set B will be used.
		/// </summary>
		CodeSetB,
		/// <summary>
		/// Specifies that only Code set C will be used.
		/// </summary>
		CodeSetC,
		/// <summary>
		/// Specifies that byte encoding will be used.
		/// </summary>
		Binary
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
