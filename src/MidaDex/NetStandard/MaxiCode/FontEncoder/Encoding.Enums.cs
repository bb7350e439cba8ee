namespace MidaDex.NetStandard.MaxiCode.FontEncoder
{
	/// <summary>
	/// Specifies the various modes of encoding for MaxiCode barcodes.
	/// </summary>
	public enum EncodingModes
	{
		/// <summary>
		/// Specifies Mode 2, a structured carrier message with a numeric postal code. Data that
		/// holds no such message is encoded in Mode 4 (standard symbol).
		/// </summary>
		Mode2
	}

	/// <summary>
	/// Specifies the output of the byte array encoder.
	/// </summary>
	public enum OutputMode
	{
		/// <summary>
		/// 1-bit BMP image.
		/// </summary>
		Image
	}
}
