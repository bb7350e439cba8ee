/*
 * Encodes a text string as a DotCode dot grid and renders that grid as a 1-bit BMP, as SVG, EPS or
 * HTML markup, or as font characters. Every public entry point first runs _encode, which filters
 * and tilde-expands the text, turns it into codewords in data through ProcessData and PutData,
 * sizes the grid with CalcSize, pads, and then masks. ApplyMask copies masked codewords into
 * final, AddReedSolomon appends check codewords mod 113, and FillMatrix lays each codeword out as
 * nine dots in aMatrix. The renderers read aMatrix together with NROW, NCOL and iQZ. All of this
 * lives in instance fields that each call overwrites, so a renderer reads whatever grid the last
 * completed build on the same object left.
 */
using System;
using System.Text;

namespace MidaDex.NetStandard.DotCode.FontEncoder
{
	/// <summary>
	/// Class that encodes any string of ASCII characters with a valid length as a DotCode symbol.
	/// </summary>
	public class DotCode
	{
		#region Variables...
		/// <summary>
		/// Data has been encoded and written to this array
		/// </summary>
		int[] data = new int[5001];

		/// <summary>
		/// Final Data after ReedSalomons is added in DotCode structure
		/// </summary>
		int[] final = new int[5001];

		/// <summary>
		/// Count of Elements in Data Array
		/// </summary>
		int dataCount;

		/// <summary>
		/// Flag indicating that the first character of the data part has been written.
		/// </summary>
		int pastFirst;

		/// <summary>
		/// Number of Binaries processed
		/// </summary>
		int binCnt;

		/// <summary>
		/// Base 103
		/// </summary>
		int[] Base103 = new int[6];

		/// <summary>
		/// Generated Matrix to be Printed
		/// </summary>
		int[,] aMatrix;

		/// <summary>
		/// Number of Columns in Writing Matrix
		/// </summary>
		int NCOL;

		/// <summary>
		/// Number of Rows in Writing Matrix
		/// </summary>
		int NROW;

		/// <summary>
		/// Size of Quiet Zone
		/// </summary>
		int iQZ;

		/// <summary>
		/// String Data to Encode
		/// </summary>
		string strData;

		/// <summary>
		/// Number of Total Data
		/// </summary>
		int TotalData;

		/// <summary>
		/// Number of Total RS
		/// </summary>
		int TotalRS;
		#endregion


		#region Public Methods

		/// <summary>
		/// Encodes the DataToEncode to a bitmap byte array.
		/// </summary>
		/// <param name="DataToEncode">The data that will be used to encode the DotCode.</param>
		/// <param name="ApplyTilde">If set to true the tilde codes of the data will be converted to their correct ASCII.</param>
		/// <param name="EncodingMode">The desired EncodingMode of the barcode.</param>
		/// <param name="Ratio">Ratio of columns to rows (a ratio between 1 and 9).</param>
		/// <param name="Columns">Number of columns (it must be bigger than 2)</param>
		/// <param name="Rows">Number of rows (it must be bigger than 2)</param>
		/// <param name="Mask">Set the bit mask that will be used to write the barcode centered.</param>
		/// <param name="QuietZone">Quiet Zone in data modules.</param>
		/// <param name="ModuleSize">The width of the black modules in pixels.</param>
		/// <returns>The bitmap in byte array format</returns>
		public byte[] EncodeDotCode(string DataToEncode, bool ApplyTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int Ratio = 21, int Columns = 0, int Rows = 0, int Mask = 0, int QuietZone = 1, int ModuleSize = 1)
        {
			// Builds aMatrix, NROW, NCOL and iQZ. Everything below only reads that state and
			// writes a bottom-up, one-bit-per-pixel BMP in which a set bit is a dot.
			this._encode(DataToEncode,ApplyTilde,EncodingMode,Ratio,Columns,Rows,Mask,QuietZone);

			byte[] bytImage = null;
			int i;
			int PaddingBytes = 0;

			// An odd pixel count per module leaves a single centre pixel for every dot: an input
			// of 1 gives 3 pixels per module, and 2 gives 5.
			ModuleSize = ModuleSize * 2 + 1;

			// The quiet zone is added on both sides. Example: NCOL 26, iQZ 1 and 3 pixels per
			// module give (26 + 2) * 3 = 84 pixels across.
			int HorizSize = (NCOL + (2 * iQZ)) * ModuleSize;
			int VertSize = (NROW + (2 * iQZ)) * ModuleSize;

			// Bytes per pixel row at one bit per pixel, rounded up: 84 pixels give 84 / 8 = 10,
			// plus 1 for the remaining 4 bits, so 11 bytes.
			int CompressedSize = HorizSize / 8 + (HorizSize % 8 > 0 ? 1 : 0);

			// BMP rows must be a multiple of four bytes long. With 11 data bytes m is 3, so one
			// padding byte is added and each stored row takes 12 bytes.
			int m = CompressedSize % 4;
			if (m != 0) {
				PaddingBytes = 4 - m;
			}

			// The header and the two-entry palette occupy the bytes before offset 62. The buffer
			// holds 64 header bytes plus one padded row for every pixel row.
			bytImage = new Byte[64 + VertSize * (CompressedSize + PaddingBytes)];

			// The file begins with the BMP signature. The file size and reserved fields that
			// follow are left zero.
			bytImage[0] = 66;
			bytImage[1] = 77;

			for (i = 0; i <= 7; i++) {
				bytImage[2 + i] = 0;
			}

			// Pixel data offset: a 14-byte file header, a 40-byte info header and two 4-byte
			// palette entries give 62, the value CurPos starts from below.
			bytImage[10] = 62;

			for (i = 0; i <= 2; i++) {
				bytImage[11 + i] = 0;
			}

			// Size of the info header, 40 bytes.
			bytImage[14] = 40;

			for (i = 0; i <= 2; i++) {
				bytImage[15 + i] = 0;
			}

			// Width and height are written little-endian, low byte first. For example, 84 is
			// stored as 84 followed by 0.
			bytImage[18] = (byte)(HorizSize % 256);
			bytImage[19] = (byte)Math.Floor((Double)(HorizSize / 256));
			bytImage[20] = 0;
			bytImage[21] = 0;
			bytImage[22] = (byte)(VertSize % 256);
			bytImage[23] = (byte)Math.Floor((Double)(VertSize / 256));
			bytImage[24] = 0;
			bytImage[25] = 0;
			// One colour plane and one bit per pixel. The compression and image size fields that
			// follow stay zero.
			bytImage[26] = 1;
			bytImage[27] = 0;
			bytImage[28] = 1;
			bytImage[29] = 0;

			for (i = 0; i <= 7; i++) {
				bytImage[30 + i] = 0;
			}

			// Horizontal and vertical resolution fields, each written little-endian.
			bytImage[38] = 37;
			bytImage[39] = 14;
			bytImage[40] = 0;
			bytImage[41] = 0;
			bytImage[42] = 37;
			bytImage[43] = 14;
			bytImage[44] = 0;
			bytImage[45] = 0;

			for (i = 0; i <= 7; i++) {
				bytImage[46 + i] = 0;
			}

			// Palette entry 0 is white (255, 255, 255) and entry 1 stays black. A cleared bit is
			// therefore background and a set bit is part of a dot.
			for (i = 0; i <= 2; i++) {
				bytImage[54 + i] = 255;
			}

			for (i = 0; i <= 4; i++) {
				bytImage[57 + i] = 0;
			}

			int CurPos = 62;
			int j;
			int k;
			int ByteVal;
			int l;

			// BMP stores pixel rows bottom-up, so pixel row VertSize - 1 is written first.
			for (k = VertSize - 1; k >= 0; k--) {
				ByteVal = 0;
				l = 8;
				for (j = 0; j <= HorizSize-1; j++) {
					bool bBlack;
					
					// Each pixel maps back to its module by integer division. aMatrix already
					// includes the quiet-zone rows and columns, so no offset is applied here.
					bBlack = this.aMatrix[k / ModuleSize, j / ModuleSize] != 0;
					
					if (bBlack) {
						int iCenterX;
						int iCenterY;
						
						// Centre pixel of the module's cell. With 5 pixels per module and j = 7,
						// the cell starts at 5 and its centre is 7.
						iCenterX = (j / ModuleSize) * ModuleSize + ModuleSize / 2;
						iCenterY = (k / ModuleSize) * ModuleSize + ModuleSize / 2;
						
						if (ModuleSize==3)												//For speed
						{
							// At three pixels per module a dot is a plus shape: the centre row and
							// centre column of the 3x3 cell, five pixels in all.
							bBlack = iCenterX==j || iCenterY==k;						//For speed
						}																//For speed
						else															//For speed
						{																//For speed
							// Larger dots are discs. A pixel is black when its squared distance
							// from the centre is at most (ModuleSize / 2)^2, which is 6.25 for 5
							// pixels.
							bBlack &= Math.Pow((k - iCenterY),2) + Math.Pow((j - iCenterX),2) <= Math.Pow(((double)ModuleSize / 2),2);
						}																//For speed
					}
					
					// l counts the bit positions left in the current byte and is decremented
					// before use, so the first pixel lands in bit 7. The leftmost pixel is
					// therefore the most significant bit. A full byte is stored and the
					// accumulator restarts.
					if (bBlack) {
						l -= 1;
						ByteVal += (int)Math.Pow(2, l);
						if (l == 0) {
							bytImage[CurPos] = (byte)ByteVal;
							CurPos += 1;
							l = 8;
							ByteVal = 0;
						}
					} else {
						l -= 1;
						if (l == 0) {
							bytImage[CurPos] = (byte)ByteVal;
							CurPos += 1;
							l = 8;
							ByteVal = 0;
						}
					}
				}
				// A partly filled last byte is stored with its low bits zero. The row is then
				// padded to a four-byte boundary by skipping bytes that were zero-initialised.
				if (l != 8) {
					bytImage[CurPos] = (byte)ByteVal;
					CurPos += 1;
				}
				CurPos += PaddingBytes;
			}
			
			return bytImage;
		}

		/// <summary>
		/// Encodes the DataToEncode to any vector type available. 
		/// </summary>
		/// <param name="DataToEncode">The data that will be used to encode the DotCode.</param>
		/// <param name="ApplyTilde">If is true the tilde codes of the data will be converted to their correct ASCII.</param>
		/// <param name="EncodingMode">Set the barcode experimental encoding mode.</param>
		/// <param name="Ratio">Ratio of columns to rows (a ratio between 1 and 9).</param>
		/// <param name="Columns">Number of columns (it must be bigger than 2)</param>
		/// <param name="Rows">Number of rows (it must be bigger than 2)</param>
		/// <param name="Mask">Set the bit mask that will be used to write the barcode centered.</param>
		/// <param name="VectorType">The desired vector type (EPS, HTML or SVG).</param>
		/// <param name="NewLine">String. All new lines in the string will be changed to this value.</param>
		/// <param name="QuietZone">Quiet Zone in data modules.</param>
		/// <param name="ModuleSize">Barcode Vector Module Size</param>
		/// <returns>The vector in string format.</returns>
		public string EncodeDotCode(string DataToEncode, bool ApplyTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int Ratio = 21, int Columns = 0, int Rows = 0, int Mask = 0, VectorTypes VectorType = VectorTypes.VecEPS, string NewLine = "", int QuietZone = 1,int ModuleSize = 1)
        {
			// Vector output reads only aMatrix, NROW, NCOL and iQZ as left by _encode. An empty
			// NewLine falls back to the platform line break.
			this._encode(DataToEncode,ApplyTilde,EncodingMode,Ratio,Columns,Rows,Mask,QuietZone);

			if (string.IsNullOrEmpty(NewLine))
				NewLine = Environment.NewLine;

			StringBuilder strWriter = new StringBuilder("");

			string sWidthStr;
			string sHeightStr;
			int x;
			int y;
			int horizSize = this.NCOL + (2 * iQZ);
			int vertSize = this.NROW + (2 * iQZ);

			// Each module becomes 4 drawing units times the requested size. With NCOL 26, iQZ 1
			// and ModuleSize 1 the width is 28 * 4 = 112.
			ModuleSize *= 4;

			sWidthStr = Convert.ToString(horizSize * ModuleSize);
			sHeightStr = Convert.ToString(vertSize * ModuleSize);

			if (VectorType == VectorTypes.VecSVG)
            {
				//start SVG
				strWriter.Append("<?xml version='1.0' standalone='no'?>" + NewLine);
				strWriter.Append("<!DOCTYPE svg PUBLIC '-//W3C//DTD SVG 1.1//EN' 'http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd'>" + NewLine);
				strWriter.Append("<svg width='" + sWidthStr + "' height='" + sHeightStr + "' version='1.1' xmlns='http://www.w3.org/2000/svg'>" + NewLine);
				strWriter.Append("  <g id='dotcode'>" + NewLine);

				strWriter.Append("    <g id='background' fill='#ffffff' stroke='#ffffff'>" + NewLine);
				strWriter.Append("      <rect x='0' y='0' width='" + sWidthStr + "' height='" + sHeightStr + "' />" + NewLine);
				strWriter.Append("    </g>" + NewLine);

				strWriter.Append("    <g id='pattern' fill='#000000' stroke='#000000'>" + NewLine);

				// The matrix indices already include the quiet zone, so x and y map straight to
				// drawing positions without an offset.
				for (y = 0; y <= vertSize - 1; y++)
                {
					for (x = 0; x <= horizSize - 1; x++)
                    {
						if (this.aMatrix[y,x] != 0)
                        {
							strWriter.Append("    <g id='R"+y.ToString()+"C"+x.ToString()+"' >" + NewLine);
							// Each dot is a circle centred in its module with a radius of 98% of
							// half a module. A culture may format decimals with a comma, which
							// Replace turns into the point that SVG requires.
							strWriter.Append(("      <circle cx='" +  Convert.ToString((x+0.5) * ModuleSize) + "' cy='" + Convert.ToString((y+0.5) * ModuleSize) + "' r='" + Convert.ToString((0.98 * ModuleSize)/2,System.Globalization.CultureInfo.CurrentCulture) +  "' />").Replace(",","."));
							strWriter.Append(NewLine);
							strWriter.Append("    </g>" + NewLine);
						}
					}
				}

				strWriter.Append("    </g>" + NewLine);
				
				strWriter.Append("  </g>" + NewLine);
				strWriter.Append("</svg>" + NewLine);
				//end SVG
			}
			else if (VectorType == VectorTypes.VecEPS)
            {
				//start EPS
		
				strWriter.Append("%!PS-Adobe-3.0 EPSF-3.0" + NewLine);
				strWriter.Append("%%Creator: MidaDex.com" + NewLine);
				strWriter.Append("%%Title: dotcode" + NewLine);
				strWriter.Append("%%CreationDate: " + DateTime.Now.ToString("ddd MMM d hh:mm:ss yyyy") +NewLine);
				strWriter.Append("%%BoundingBox: 0 0 " + sWidthStr + " " + sHeightStr + NewLine);
				strWriter.Append("%%DocumentData: Clean7Bit" + NewLine);
				strWriter.Append("%%EndComments" + NewLine);
				strWriter.Append("%%BeginProlog" + NewLine);
				strWriter.Append("/bd { bind def } bind def" + NewLine);
				strWriter.Append("/incompound false def" + NewLine);
				strWriter.Append("/m { moveto } bd" + NewLine);
				strWriter.Append("/l { lineto } bd" + NewLine);
				strWriter.Append("/*U { /incompound false def f} bd" + NewLine);
				strWriter.Append("/k { setcmykcolor } bd" + NewLine);
				strWriter.Append("/c { curveto } bd" + NewLine);
				strWriter.Append("/F { incompound not {fill} if } bd" + NewLine);
				strWriter.Append("/f { closepath F } bd" + NewLine);
				strWriter.Append("/S { stroke } bd" + NewLine);
				strWriter.Append("/*u { /incompound true def } bd" + NewLine);
				strWriter.Append("/K { k } bd" + NewLine);
				strWriter.Append("%%EndProlog" + NewLine);
				strWriter.Append("%%BeginSetup" + NewLine);
				strWriter.Append("%%EndSetup" + NewLine);

				// Background: a closed path over the whole bounding box, filled with CMYK white.
				// The dots that follow are filled with CMYK black.
				strWriter.Append("0.000 0.000 0.000 0.000 k" + NewLine);
				strWriter.Append("0 0 m" + NewLine);
				strWriter.Append("0 0 l" + NewLine);
				strWriter.Append(sWidthStr + " 0 l" + NewLine);
				strWriter.Append(sWidthStr + " " + sHeightStr + " l" + NewLine);
				strWriter.Append("0 " + sHeightStr + " l" + NewLine);
				strWriter.Append("f" + NewLine);
				//end background

				// draw bars
				strWriter.Append("*U" + NewLine);

				// 4/3 * (sqrt(2) - 1) * r, about 0.5523 * r, is the control-point offset that lets
				// four cubic Bezier curves approximate a circle of radius r = ModuleSize / 2.
				// cDelta is the same value, used along the y axis.
				float cFactor = (float)(1.33333333333333 * (Math.Sqrt(2.0) - 1) * ((double)ModuleSize / 2));
				float cDelta = (float)(1.33333333333333 * (Math.Sqrt(2.0) - 1) * ((double)ModuleSize / 2));

				strWriter.Append("0.000 0.000 0.000 1.000 k" + NewLine);
				// PostScript's origin is at the bottom left, so grid row y is mirrored as vertSize
				// - y.
				for (y = 0; y <= vertSize - 1; y++)
                {
					for (x = 0; x <= horizSize - 1; x++)
                    {
						if (this.aMatrix[y,x] != 0)
                        {
							// Each dot starts at its rightmost point and is drawn as four curves,
							// through the top, left and bottom points and back to the start. f
							// then closes and fills it. Replace turns decimal commas into points.
							strWriter.Append((Convert.ToString((x+1)*ModuleSize) + " " + Convert.ToString((vertSize-y-0.5)*ModuleSize) + " m").Replace(",","."));
							strWriter.Append(NewLine);

							strWriter.Append((Convert.ToString((x+1)*ModuleSize) + " " + Convert.ToString((vertSize*ModuleSize)-((y+0.5)*ModuleSize-cDelta)) + " " + Convert.ToString((x+0.5)*ModuleSize+cFactor) + " " + Convert.ToString((vertSize-y)*ModuleSize) + " " + Convert.ToString((x+0.5)*ModuleSize) + " " + Convert.ToString((vertSize-y)*ModuleSize) + " c").Replace(",","."));
							strWriter.Append(NewLine);

							strWriter.Append((Convert.ToString((x+0.5)*ModuleSize-cFactor) + " " + Convert.ToString((vertSize-y)*ModuleSize) + " " + Convert.ToString(x*ModuleSize) + " " + Convert.ToString((vertSize*ModuleSize)-((y+0.5)*ModuleSize-cDelta)) + " " + Convert.ToString(x*ModuleSize) + " " + Convert.ToString((vertSize-y-0.5)*ModuleSize) + " c").Replace(",","."));
							strWriter.Append(NewLine);

							strWriter.Append((Convert.ToString(x*ModuleSize) + " " + Convert.ToString((vertSize*ModuleSize)-((y+0.5)*ModuleSize+cDelta)) + " " + Convert.ToString((x+0.5)*ModuleSize-cFactor) + " " + Convert.ToString((vertSize-y-1)*ModuleSize) + " " + Convert.ToString((x+0.5)*ModuleSize) + " " + Convert.ToString((vertSize-y-1)*ModuleSize) + " c").Replace(",","."));
							strWriter.Append(NewLine);

							strWriter.Append((Convert.ToString((x+0.5)*ModuleSize+cFactor) + " " + Convert.ToString((vertSize-y-1)*ModuleSize) + " " + Convert.ToString((x+1)*ModuleSize) + " " + Convert.ToString((vertSize*ModuleSize)-((y+0.5)*ModuleSize+cDelta)) + " " + Convert.ToString((x+1)*ModuleSize) + " " + Convert.ToString((vertSize-y-0.5)*ModuleSize) + " c").Replace(",","."));
							strWriter.Append(NewLine);

							strWriter.Append("f" + NewLine);
						}
					}
				}

				//end bars

				strWriter.Append("*U" + NewLine);

				strWriter.Append("%%Trailer" + NewLine);
				strWriter.Append("%%EOF" + NewLine);

				//end EPS
			}
			else if (VectorType == VectorTypes.VecHTML)
            {
				//Begin Background
				strWriter.Append("<meta http-equiv='X-UA-Compatible' content='IE=10' />");

				// HTML uses a relatively positioned container with font-size 0. Each dot is an
				// absolutely positioned div one module square, made round by border-radius 50%.
				strWriter.Append("<div style='font-size:0;background-color:#ffffff;position:relative;width:" + sWidthStr + "px;height:" + sHeightStr + "px;'>" + NewLine);


				//Start layout
				for (y = 0; y <= vertSize - 1; y++)
                {
					for (x = 0; x <= horizSize - 1; x++)
                    {
						if (this.aMatrix[y,x] != 0)
                        {
							strWriter.Append("<div style='-webkit-border-radius:50%; -moz-border-radius:50%; border-radius:50%; background:#000000;width:" + Convert.ToString(ModuleSize) + "px;height:" + Convert.ToString(ModuleSize) + "px;position:absolute;left:" + Convert.ToString(x * ModuleSize) + "px;top:" + Convert.ToString(y * ModuleSize) + "px;'>&nbsp</div>" + NewLine);
						}
					}
				}

				strWriter.Append("</div>" + NewLine);
			}
    
			// A VectorType that matches none of the three branches returns an empty string.
			return strWriter.ToString();
		}

		/// <summary>
		/// Encodes the DataToEncode to any font type available.
		/// </summary>
		/// <param name="DataToEncode">The data that will be used to encode the DotCode.</param>
		/// <param name="ReturnType">The type of return value. Must be specified with int values from 0 to 7 as defined in FontReturnTypes enum</param>
		/// <param name="ApplyTilde">If is true the tilde codes of the data will be converted to their correct ASCII.</param>
		/// <param name="EncodingMode">Set the barcode experimental encoding mode.</param>
		/// <param name="Ratio">Ratio of columns to rows (a ratio between 1 and 9).</param>
		/// <param name="Columns">Number of columns (it must be bigger than 2)</param>
		/// <param name="Rows">Number of rows (it must be bigger than 2)</param>
		/// <param name="Mask">Set the bit mask that will be used to write the barcode centered.</param>
		/// <param name="NewLine">String. All new lines in the string will be changed to this value.</param>
		/// <param name="QuietZone">Quiet Zone in data modules.</param>
		/// <returns>The string representation using the defined character set from ReturnType.</returns>
		public string EncodeDotCode(string DataToEncode, int ReturnType = 0, bool ApplyTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int Ratio = 21, int Columns = 0, int Rows = 0, string NewLine = "", int Mask = 0,int QuietZone = 1)
        {
			// Stays empty unless encoding and rendering both finish. An empty DataToEncode also
			// returns it unchanged.
			string strOutputString = "";
			
			try
			{
				
				if (DataToEncode.Length > 0 & ((int)EncodingMode>=-1|(int)EncodingMode<=3) )
				{
					
					// Any exception thrown while encoding or rendering, including a null
					// DataToEncode, is caught below, written to the console, and gives the empty
					// result.
					this._encode(DataToEncode,ApplyTilde,EncodingMode,Ratio,Columns,Rows,Mask,QuietZone);
					
					if (string.IsNullOrEmpty(NewLine)) { NewLine = Environment.NewLine; }
					
					// ReturnType chooses the character mapping in Matrix2Font. Values outside 0 to
					// 4 produce an empty string.
					strOutputString = this.Matrix2Font(ReturnType, NewLine);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return strOutputString;
		}
		#endregion
		
		/// <summary>
		/// Normalises the options, builds the codeword list and sizes the grid, then masks, adds
		/// check codewords and fills aMatrix. The order matters. CalcSize needs the codeword count
		/// from ProcessData, and TotalData and TotalRS must be set before Padding, BestMask and
		/// ApplyMask use them.
		/// </summary>
		private void _encode(string DataToEncode, bool ProcessTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int Ratio = 21, int Columns = 0, int Rows = 0, int Mask = 0, int QuietZone = 1)
        {
			int sizeData;
			
			// Ratio is read as two digits, the column weight then the row weight, so 21 asks for
			// about twice as many columns as rows. Values outside 11 to 99, or with a zero second
			// digit, fall back to 21.
			if (Ratio < 11 | Ratio > 99 | Ratio % 10 == 0)
            {
				Ratio = 21;
			}

			// A nonzero column or row count is clamped to 5..200. Zero leaves the size to CalcSize
			// and the ratio.
			if (Columns != 0 & Columns > 200)
            {
				Columns = 200;
			}
			
			if (Columns != 0 & Columns < 5)
            {
				Columns = 5;
			}

			if (Rows != 0 & Rows > 200)
            {
				Rows = 200;
			}
			
			if (Rows != 0 & Rows < 5)
            {
				Rows = 5;
			}
			
			// Public mask numbers are remapped. 0 becomes 5, the full automatic search, and 1
			// becomes 4, the faster search. 2 to 5 become fixed masks 0 to 3, applied without
			// corner dots.
			if (Mask < 0 | Mask > 5)
            {
				Mask = 0;
			}

			if (Mask == 0)
            {
				Mask = 5;
			}
			else if (Mask == 1)
				Mask = 4;
			else
				Mask -= 2;
			
			this.iQZ = QuietZone;
			
			// Characters above code 259 are dropped before tilde expansion, so the 256 to 258
			// markers that ApplyTilde produces survive into strData.
			DataToEncode = ClearUTF8(DataToEncode);

			if (ProcessTilde)
            {
				DataToEncode = this.ApplyTilde(DataToEncode);
			}

			this.strData = DataToEncode;

			// sizeData is the number of codewords without the trailing code-set codeword that
			// ProcessData appends.
			sizeData = this.ProcessData(EncodingMode);

			CalcSize(sizeData,Rows,Columns,Ratio);
			
			double da;
			
			// Capacity check. With sizeData 10 the data needs (10 + 5 + 3) * 9 + 1 = 163
			// positions, and a 13x26 grid offers 169, so encoding goes on. A grid that is too
			// small makes the method return without rebuilding aMatrix.
			da = (sizeData + sizeData / 2 + 3) * 9 + 1;
			if (da > (int)((double)NROW * NCOL / 2))
            {
				return;
			}
			
			int n;
			
			// Each codeword takes 9 dots, only half the grid positions carry dots, and 2 positions
			// hold the mask bits. For 13x26 that is (169 - 2) / 9 = 18 codewords. A count that
			// leaves remainder 2 when divided by 3 is reduced by one.
			n = (int)((((double)NROW * NCOL / 2) - 2) / 9);
			if (n % 3 == 2)
            {
				n -= 1;
			}
			
			// One third of the codewords plus two are check codewords. For 18 this gives TotalRS 8
			// and TotalData 10.
			this.TotalRS = n / 3 + 2;
			this.TotalData = n - this.TotalRS;

			// Padding replaces the trailing code-set codeword with filler codewords until there
			// are exactly TotalData data codewords.
			if (this.TotalData > sizeData)
            {
				Padding(sizeData);
			}

			// In the automatic modes BestMask returns 0..7, where 4..7 mean mask 0..3 plus the
			// corner dots. ApplyMask then rebuilds the grid for that choice, because BestMask
			// leaves its last candidate in aMatrix.
			if (Mask > 3)
            {
				Mask = this.BestMask(Mask,Mask == 4);
			}

			ApplyMask(Mask, Mask >= 4);
		}
		
		#region Private Method
		/// <summary>
		/// Expands tilde escapes in one left-to-right pass into a new string. Function codes become
		/// the characters 256 to 258, which ProcessData handles as markers. The check-digit escapes
		/// work only on characters already written to the output, so they see the results of
		/// earlier escapes but never later text.
		/// </summary>
		private string ApplyTilde(string Code)
        {
			
			int i;
			int j;
			int c;
			string ecc_src;
			char nextChar;
			int length;
			
			string seg = "";
			int last_digit = 0;
			int seg_len = 0;
			
			ecc_src = "";
			
			length = Code.Length;
			// Branches that consume an escape advance i themselves, and the loop's own increment
			// then skips the last character of the escape.
			for (i = 0; i <= length - 1; i++)
            {
				c = Code[i];
				if (c == '~')
                {
					// A tilde that begins no sequence is copied as it is, wherever it stands, the
					// last character included.
					if (i < length - 1)
                    {
						
						nextChar = Code[i + 1];
						if (nextChar == '~')
                        {
							ecc_src += "~";
							i += 1;
						}
						else if (nextChar == '1' & i == 0)
                        {
							//function code 1 - ISO 16022
							ecc_src += "Ā";
							i += 1;
						}
						else if (nextChar == '2')
                        {
							//function code 2 - ISO 16022
							ecc_src += "ā";
							i += 1;
						}
						else if (nextChar == '3')
                        {
							//function code 3 - ISO 16022
							ecc_src += "Ă";
							i += 1;
						}
						else if (nextChar == '1' & i > 0)
                        {
							//special case, if function 1 (append) appears halfway through the symbol
							if (i == 2 & char.IsDigit(Code[0]) & char.IsDigit(Code[1]))
                            {
								// Right after two leading digits, as in "12~1", or after one
								// leading capital letter, FNC1 still becomes the 256 marker. In
								// any other later position it becomes GS (29).
								ecc_src += "Ā";
								i += 1;
								
							}
							else if (i == 1 & Code[0] >= 'A' & Code[0] <= 'Z')
                            {
								ecc_src += "Ā";
								i += 1;
							}
							else
                            {
								//all other cases to which function 1 is appropriate
								ecc_src += "\u001d"; //FNC1 == GS
								i += 1;
							}
						}
						else if (i < length - 3 && Code[i + 1] == 'm' && char.IsDigit(Code[i + 2]) && char.IsDigit(Code[i + 3]))
                        {
							//special case mod10 check digit
							seg = "";
							seg_len = 0;
							
							// NN says how many digits to use. The backward scan over the output
							// collects the last NN digit characters and skips anything else.
							// Example: "12345~m05" gives seg 12345, a weighted sum of 33, and
							// appends 7.
							last_digit = System.Convert.ToInt32(Code.Substring(i + 2, 2));
							for (j = ecc_src.Length; j >= 1; j--)
                            {
								if (char.IsDigit(ecc_src[j - 1]))
                                {
									seg = ecc_src.Substring(j - 1, 1) + seg;
									seg_len += 1;
								}
								if (seg_len == last_digit)
                                {
									break;
								}
							}
							ecc_src += ((char)(MODU10(seg) + '0')).ToString();
							i += 3;
						}
						else if (i < length - 3 && Code[i + 1] == 'f' && char.IsDigit(Code[i + 2]) && char.IsDigit(Code[i + 3]))
                        {
							//special case mod43 check digit
							seg = "";
							seg_len = 0;
							
							// Same backward scan, but it keeps characters found in the
							// 43-character table. The check character is the table entry at the
							// sum of their table positions mod 43: seg "AB" gives 10 + 11 = 21 and
							// appends L.
							last_digit = System.Convert.ToInt32(Code.Substring(i + 2, 2));
							for (j = ecc_src.Length; j >= 1; j--)
                            {
								if ("0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%".IndexOf(ecc_src.Substring(j - 1, 1)) != -1)
                                {
									seg = ecc_src.Substring(j - 1, 1) + seg;
									seg_len += 1;
								}
								if (seg_len == last_digit)
                                {
									break;
								}
							}
							last_digit = 0;
							for (j = 1; j <= seg.Length; j++)
                            {
								last_digit += "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%".IndexOf(seg.Substring(j - 1, 1));
							}
							last_digit = last_digit % 43;
							ecc_src += "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%".Substring(last_digit, 1);
							i += 3;
						}
						else if (i < length - 3 && Code[i + 1] == 'i' && char.IsDigit(Code[i + 2]) && char.IsDigit(Code[i + 3]))
                        {
							//special case luhn check digit
							int charCode = 0;
							int charValue = 0;
							int checkSum = 0;
							int checkDigit = 0;
							seg = "";
							seg_len = 0;
							
							// The scan keeps only digits and capital letters. Each adds its value
							// (0 to 9, then A = 10 up to Z = 35) to a running sum that is doubled
							// mod 37 after every character.
							last_digit = System.Convert.ToInt32(Code.Substring(i + 2, 2));
							for (j = ecc_src.Length; j >= 1; j--)
                            {
								charCode = ecc_src[j - 1];
								if ((charCode > '/' & charCode < ':') | (charCode > '@' & charCode < '['))
                                {
									seg = ecc_src[j - 1] + "" + seg;
									seg_len += 1;
								}
								if (seg_len == last_digit)
                                {
									break;
								}
							}
							for (j = 1; j <= seg.Length; j++)
                            {
								charCode = seg[j - 1];
								if (charCode > '/' & charCode < ':') {
									charValue = charCode - '0';
								}
								else if (charCode > '@' & charCode < '[') {
									charValue = charCode - '7';
								}
								
								checkSum = (checkSum + charValue) * 2 % 37;
							}
							// Example: seg "A" gives (0 + 10) * 2 % 37 = 20, so checkDigit is (38
							// - 20) % 37 = 18, appended as 'I'. The value 36 is written as '*'.
							checkDigit = (38 - checkSum) % 37;
							if (checkDigit < 10) {
								ecc_src += ((char)(checkDigit + '0')).ToString();
							}
							else if (checkDigit < 36 & checkDigit > 9) {
								ecc_src += ((char)(checkDigit + '7')).ToString();
							}
							else if (checkDigit == 36) {
								ecc_src += "*";
							}
							i += 3;
						}
						else if (nextChar == 'd' && i < length - 4 && char.IsDigit(Code[i + 2]) && char.IsDigit(Code[i + 3]) && char.IsDigit(Code[i + 4]))
                        {
							//function code d (decimal) - ISO/IEC 15420:2009
							if (i < length - 3)
                            {
								// Three decimal digits give one character code, capped at 255.
								// "~d065" adds 'A', and "~d300" adds the character with code 255.
								j = System.Convert.ToInt32(Code.Substring(i + 2, 3));
								if (j > 255)
                                {
									j = 255;
								}
								ecc_src += ((char)j).ToString();
								i += 4;
							}
						}
						else
                        {
							// A tilde that starts no known escape is copied alone. The character
							// after it is handled by the next iteration.
							ecc_src += ((char)c).ToString();
						}
					}
					else
                    {
						ecc_src += ((char)c).ToString();
					}
				}
				else
                {
					ecc_src += ((char)c).ToString();
				}
			}
			
			return ecc_src;
			
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Scores candidate masks by rebuilding the grid for each one and keeping the highest
		/// PenaltyScore. Masks are tried from 3 down to 0, and a later candidate wins only with a
		/// strictly higher score. The grid left in aMatrix is the last candidate built, not
		/// necessarily the winner.
		/// </summary>
		private int BestMask(int Mask, bool Fast)
        {
			int BlackModules;
			long Score;
			long BestScore;
			int i;
			// A score above half the grid area counts as good enough. It stops the fast search
			// early and makes the full search skip the corner variants.
			BlackModules = NROW * NCOL / 2;
			
			BestScore = -1000000;
			for (i = 3; i >= 0; i--)
            {
				ApplyMask(i);
				Score = PenaltyScore();
				
				if (Score > BestScore)
                {
					BestScore = Score;
					Mask = i;
					if (Fast & BestScore > BlackModules)
                    {
						break;
					}
				}
				// Fast mode adds the corner dots to the grid just scored, scores that as well, and
				// records it as mask i + 4.
				if (Fast)
                {
					SetCorners();
					Score = PenaltyScore();
					if (Score > BestScore)
                    {
						BestScore = Score;
						Mask = i + 4;
						if (BestScore > BlackModules)
                        {
							break;
						}
					}
				}
			}
			// The full search tries the corner variants only when no plain mask passed the
			// threshold, building each one from scratch.
			if (!Fast & BestScore <= BlackModules)
            {
				for (i = 3; i >= 0; i--)
                {
					ApplyMask(i,true);
					Score = PenaltyScore();
					if (Score > BestScore)
                    {
						BestScore = Score;
						Mask = i + 4;
					}
				}
			}
			return Mask;
		}
		
		/// <summary>
		/// Turns strData into codewords with a state machine over code sets: CharSet 0 and 1 are
		/// sets A and B, 2 is set C (digit pairs, and the start state), and 3 is binary. Each pass
		/// either codes the character at 1-based position i and advances i, or writes a shift or
		/// latch. A shift or latch sets last_char_processed and leaves i unchanged, so that
		/// character is coded again in the new set. A shift saves the set to return to in
		/// RepCharSet and its length in RepCount.
		/// </summary>
		private int ProcessData(EncodingModes EncodingMode)
        {
			int indxData = 0;
			int CharSet;
			bool bProcessed;
			bool gs1;
			int nRDigs;
			int setCDigits;
			int setACount;
			int setBCount;
			int headerNumber;
			int i;
			int next_char;
			int next_next_char;
			int dataLength;
			int c;
			bool last_char_processed;
			long RepCount;
			int RepCharSet;
			int saveSet;
			long ECI = 0;
			long binECI = 0;
			
			CharSet = 2;
			if (EncodingMode == EncodingModes.CodeSetA) {
				CharSet = 0;
			}
			else if (EncodingMode == EncodingModes.CodeSetB) {
				CharSet = 1;
			}
			else if (EncodingMode == EncodingModes.Binary) {
				CharSet = 3;
			}
			
			dataLength = strData.Length;
			
			dataCount = 0;

			// Readers start in Code Set C, so a forced code set begins with its latch.
			if (CharSet == 0) {
				// 101, 106 and 112 are the set C codewords that latch to A, B and binary. The set
				// C branch below uses them the same way.
				PutData(101);
			}
			else if (CharSet == 1) {
				PutData(106);
			}
			else if (CharSet == 3) {
				PutData(112);
			}
			
			RepCount = 0;
			RepCharSet = 0;
			binCnt = 0;
			pastFirst = 0;
			saveSet = 0;
			
			// i is 1-based throughout: strData[i - 1] is the current character and strData[i] the
			// next one.
			i = 1;
			
			while (i <= dataLength)
			{
				last_char_processed = false;
				if (i <= dataLength - 2)
                {
					// After a macro header, saveSet makes the loop skip the trailing RS and EOT
					// (saveSet 1), or only the EOT (saveSet 2), so they are not coded as data. The
					// closing 258 or 259 marker is left in place.
					if (saveSet == 1 & strData[i - 1] == 30 & strData[i] == 4 & (strData[i + 1] == 258 | strData[i + 1] == 259))
                    {
						i += 2;
						saveSet = 0;
					}
				}
				else if (i <= dataLength - 1 && saveSet == 2 & strData[i - 1] == 4 & (strData[i] == 258 | strData[i] == 259))
                {
					i += 1;
					saveSet = 0;
				}
				
				if (i > dataLength)
                {
					break;
				}
				
				c = strData[i - 1];
				// A character with code 259, which ClearUTF8 lets through, ends encoding, and
				// anything after it is ignored.
				if (c >= 259)
                {
					break;
				}
				switch (CharSet)
                {
					case 0:
						bProcessed = false;
						
						nRDigs = 0;
						// Digits switch to set C only when a set C run starting here is longer
						// than one starting at the next character. Example "12345": at '1' both
						// runs count 2, so '1' is coded in this set. At '2', 2 beats 1, so pairs
						// 23 and 45 go to set C.
						if (char.IsDigit(strData[i - 1]) & i < strData.Length)
                        {
							setCDigits = TestSetC(i);
							if (setCDigits > TestSetC(i + 1))
                            {
								nRDigs = setCDigits;
							}
						}
						
						if (nRDigs >= 2)
                        {
							bProcessed = true;
							if (nRDigs <= 4)
                            {
								// Up to four set C codewords use a shift, 101 + count (103 to
								// 105), and RepCount counts them down. Longer runs latch with 106.
								PutData(101 + nRDigs);
								RepCharSet = CharSet;
								RepCount = nRDigs;
							}
							else
                            {
								PutData(106);
							}
							CharSet = 2;
							last_char_processed = true;
						}
						else if (c <= 95)
                        {
							// Set A value: space to '_' map to 0..63 and control codes 0..31 to
							// 64..95. For example, 'A' (65) gives 33 and NUL gives 64.
							PutData((c + 64) % 96);
							pastFirst = 1;
							i += 1;
						}
						else if (c == 256)
                        {
							//FNC1
							PutData(107);
							i += 1;
						}
						else if (c == 257)
                        {
							//ECI
							PutData(108);
							if (IsECI(i,ref ECI))
                            {
								// An ECI is a 257 marker followed by six digits. Values below 40
								// take one codeword. Larger ones are reduced by 40 and split into
								// three: 40 + v / 113^2, then v / 113 % 113, then v % 113. Example
								// 899: 859 gives 40, 7, 68. RepCount also drops by the extra
								// codewords.
								if (ECI < 40)
                                {
									PutData((int)ECI);
									if (RepCount > 0)
                                    {
										RepCount -= 1;
									}
								}
								else
                                {
									ECI -= 40;
									PutData((int)(ECI / 12769) + 40);
									PutData((int)(ECI / 113 % 113));
									PutData((int)(ECI % 113));
									if (RepCount > 0)
                                    {
										RepCount -= 3;
									}
								}
								i += 7;
							}
							else
                            {
								i += 1;
							}
						}
						else if (c == 258)
                        {
							//structured append
							PutData(109);
							i += 1;
							// Structured append after data has begun also returns to set C.
							if (pastFirst > 0)
                            {
								CharSet = 2;
							}
						}
						else if (c > 127)
                        {
							// A character in 128..255 is shifted only when the next character fits
							// set A or is a marker. 128..159 use 110 with c - 64, and 160..255 use
							// 111 with c - 160, so 200 gives 111, 40. Otherwise the encoder
							// latches to binary with 112.
							if (i + 1 <= dataLength)
                            {
								next_char = strData[i];
								if (next_char >= 0 & next_char <= 95 | next_char >= 256 & next_char <= 258)
                                {
									if (c < 160)
                                    {
										PutData(110);
										PutData(c - 64);
									}
									else
                                    {
										PutData(111);
										PutData(c - 160);
									}
									pastFirst = 1;
									i += 1;
									bProcessed = true;
								}
							}
							if (! bProcessed)
                            {
								PutData(112);
								CharSet = 3;
								last_char_processed = true;
							}
						}
						else
                        {
							// Anything else goes to set B: up to six characters with shift
							// codeword 95 + count, more with latch 102.
							setBCount = TestSetB(i);
							if (setBCount <= 6)
                            {
								PutData(95 + setBCount);
								RepCharSet = CharSet;
								RepCount = setBCount;
							}
							else
                            {
								PutData(102);
							}
							CharSet = 1;
							last_char_processed = true;
						}
						break;
						
					case 1:
						bProcessed = false;
						nRDigs = 0;
						if (char.IsDigit(strData[i - 1]) & i < strData.Length)
                        {
							setCDigits = TestSetC(i);
							if (setCDigits > TestSetC(i + 1))
                            {
								nRDigs = setCDigits;
							}
						}
						
						if (nRDigs >= 2)
                        {
							if (nRDigs <= 4)
                            {
								PutData(101 + nRDigs);
								RepCharSet = CharSet;
								RepCount = nRDigs;
							}
							else
                            {
								PutData(106);
							}
							CharSet = 2;
							last_char_processed = true;
							bProcessed = true;
						}
						if (! bProcessed)
                        {
							if (c >= 32 & c <= 127)
                            {
								// Set B value is c - 32, so space is 0 and 'A' is 33.
								PutData(c - 32);
								pastFirst = 1;
								i += 1;
								bProcessed = true;
							}
							if (! bProcessed & i + 1 <= dataLength)
                            {
								next_char = strData[i];
								// CR LF is a single codeword, 96, that consumes both characters.
								if (c == 13 & next_char == 10)
                                {
									//CR LF
									PutData(96);
									pastFirst = 1;
									i += 2;
									bProcessed = true;
								}
							}
						}
						// Tab and codes 28..30 are coded in set B only once a data character has
						// been written. Before that they fall through to a switch to set A.
						if (! bProcessed & pastFirst > 0)
                        {
							if (c == 9)
                            {
								PutData(97);
								pastFirst = 1;
								i += 1;
								bProcessed = true;
							}
							else if (c >= 28 & c <= 30)
                            {
								PutData(98 + c - 28);
								pastFirst = 1;
								i += 1;
								bProcessed = true;
							}
						}
						if (! bProcessed)
                        {
							if (c == 256)
                            {
								//FNC1
								PutData(107);
								i += 1;
								bProcessed = true;
							}
							else if (c == 257)
                            {
								//ECI
								PutData(108);
								if (IsECI(i,ref ECI))
                                {
									if (ECI < 40)
                                    {
										PutData((int)ECI);
										if (RepCount > 0)
                                        {
											RepCount -= 1;
										}
									}
									else
                                    {
										ECI -= 40;
										PutData((int)(ECI / 12769) + 40);
										PutData((int)(ECI / 113 % 113));
										PutData((int)(ECI % 113));
										if (RepCount > 0)
                                        {
											RepCount -= 3;
										}
									}
									i += 7;
								}
								else
                                {
									i += 1;
								}
								bProcessed = true;
								
							}
							else if (c == 258)
                            {
								//structured append
								PutData(109);
								i += 1;
								if (pastFirst > 0)
                                {
									CharSet = 2;
								}
								bProcessed = true;
							}
							else if (c > 127)
                            {
								if (i + 1 <= dataLength)
                                {
									next_char = strData[i];
									if (next_char >= 32 & next_char <= 127 | pastFirst == 1 & (next_char == 9 | next_char >= 28 & next_char <= 30) | next_char >= 256 & next_char <= 258)
                                    {
										// Same upper shift as in set A, but the next character
										// must fit set B (tab and 28..30 only after first data) or
										// be a marker.
										if (c < 160)
                                        {
											PutData(110);
											PutData(c - 64);
										}
										else
                                        {
											PutData(111);
											PutData(c - 160);
										}
										pastFirst = 1;
										i += 1;
										bProcessed = true;
									}
								}
								if (! bProcessed)
                                {
									PutData(112);
									CharSet = 3;
									last_char_processed = true;
								}
								bProcessed = true;
							}
						}
						
						if (!bProcessed)
                        {
							setACount = TestSetA(i);
							
							// A single set A character uses shift 101. More than one latch to set
							// A with 102.
							if (setACount == 1)
                            {
								//shift A
								PutData(101);
								RepCharSet = CharSet;
								RepCount = 1;
							}
							else
                            {
								PutData(102);
							}
							
							CharSet = 0;
							last_char_processed = true;
						}
						
						break;

					case 3:
						bProcessed = false;
						nRDigs = 0;
						if (char.IsDigit(strData[i - 1]) & i < strData.Length)
                        {
							setCDigits = TestSetC(i);
							if (setCDigits > TestSetC(i + 1))
                            {
								nRDigs = setCDigits;
							}
						}
						
						if (nRDigs >= 2)
                        {
							// Pending binary values must be written out before any other codeword,
							// so the base-103 group stays contiguous. Up to seven set C codewords
							// shift with 101 + count (103 to 108), and more latch with 111.
							FlushBinary();
							if (nRDigs <= 7)
                            {
								PutData(101 + nRDigs);
								RepCharSet = CharSet;
								RepCount = nRDigs;
							}
							else
                            {
								PutData(111);
							}
							CharSet = 2;
							last_char_processed = true;
							bProcessed = true;
						}
						else if (i + 7 <= dataLength && IsECI(i, ref binECI) & (IsBinary(strData[i + 6]) | strData[i + 6] == 259))
                        {
							// An ECI followed by a binary character or 259 is packed into the
							// binary stream itself. A prefix value of 256, 257 or 258 says whether
							// one, two or three bytes of the ECI number follow.
							if (binECI < 256)
                            {
								PutBinary(256);
								PutBinary(binECI);
							}
							else if (binECI <= 65535)
                            {
								PutBinary(257);
								PutBinary(binECI >> 8);
								PutBinary(binECI & 255);
							}
							else
                            {
								PutBinary(258);
								PutBinary(binECI >> 16);
								PutBinary((binECI >> 8) & 255);
								PutBinary(binECI & 255);
							}
							i += 7;
							bProcessed = true;
						}
						if (! bProcessed & i <= dataLength)
                        {
							// A character stays in binary when it is not a 256..258 marker and
							// either it or one of the next three characters is in 128..255, or
							// when an ECI followed by such a character comes next.
							bool is2char;
							bool is7char = false;
							bool not_fnc = !(c >= 256 & c <= 258);
							is2char = IsBinary(c);
							if (i + 1 <= dataLength)
                            {
								is2char |= IsBinary(strData[i]);
							}
							if (i + 2 <= dataLength)
                            {
								is2char |= IsBinary(strData[i + 1]);
							}
							if (i + 3 <= dataLength)
                            {
								is2char |= IsBinary(strData[i + 2]);
							}
							if (i + 8 <= dataLength)
                            {
								is7char = IsECI(i + 1, ref binECI) & IsBinary(strData[i + 7]);
							}
							if (not_fnc && ((is2char) || (is7char)))
                            {
								PutBinary(c);
								i += 1;
								bProcessed = true;
							}
							if (! bProcessed)
                            {
								FlushBinary();
							}
							// Leaving binary: a structured-append marker latches to set C with 112
							// and is then coded there. Otherwise the set that covers more of what
							// follows is latched, A with 109 or B with 110; ties go to B.
							if (! bProcessed & !(c == 259))
                            {
								if (c == 258)
                                {
									PutData(112);
									CharSet = 2;
									last_char_processed = true;
									bProcessed = true;
								}
								else
                                {
									if (TestSetA(i) > TestSetB(i))
                                    {
										PutData(109);
										CharSet = 0;
									}
									else
                                    {
										PutData(110);
										CharSet = 1;
									}
									last_char_processed = true;
								}
							}
						}
						
						break;
					default:
						bProcessed = false;
						
						// A macro header is detected only before any data: "[)>", RS, then a digit
						// pair. It is used only when GS follows the digits, and the data ends in
						// RS, EOT and a 258 or 259 marker.
						if (i <= dataLength - 4 && pastFirst == 0 & strData[i - 1] == '[' & strData[i] == ')' & strData[i + 1] == '>' & strData[i + 2] == 30 & IsDigitPair(i + 4))
                        {
							next_next_char = i + 7;
                            
							// The scan looks for the 258 or 259 that ends the header's data;
							// without one the header is coded as plain data.
							while (next_next_char <= dataLength && ((strData[next_next_char - 1] != 258) & (strData[next_next_char - 1] != 259)))
                            {
								next_next_char += 1;
							}
							
							if (next_next_char <= dataLength && strData[next_next_char - 2] == 4)
                            {
								PutData(106);
								CharSet = 1;
								last_char_processed = true;
								
								// Headers 05, 06 and 12 become a single macro codeword in set B
								// (97, 98 or 99). Any other number is written as 100 plus its two
								// digits as set B values, and later only the EOT before the marker
								// is skipped.
								headerNumber = System.Convert.ToInt32(strData.Substring(i + 3, 2));
								if (strData[i + 5] == 29 & strData[next_next_char - 3] == 30)
                                {
									switch (headerNumber)
                                    {
										case 5:
											PutData(97);
											pastFirst = 1;
											break;
										case 6:
											PutData(98);
											pastFirst = 1;
											break;
										case 12:
											PutData(99);
											pastFirst = 1;
											break;
									}
									if (pastFirst == 0)
                                    {
										PutData(100);
										pastFirst = 1;
										PutData(strData[i + 3] - 32);
										PutData(strData[i + 4] - 32);
										saveSet = 2;
										i += 6;
									}
									else
                                    {
										saveSet = 1;
										i += 7;
									}
								}
							}
							
							if (saveSet > 0)
                            {
								bProcessed = true;
							}
						}
						
						if (! bProcessed && i <= dataLength)
                        {
							nRDigs = nDigits(i);
							if (nRDigs >= 2)
                            {
								gs1 = false;
								// GS1 pattern: ten digits that start with "17" and have "10" as
								// digits 9 and 10 become 100 plus the three pairs after the 17.
								// Ten characters take four codewords: "1725123110" gives 100, 25,
								// 12, 31.
								if (nRDigs == 10 && strData.Substring(i - 1, 2) == "17" & strData.Substring(i + 7, 2) == "10")
                                {
									PutData(100);
									pastFirst = 1;
									PutData(System.Convert.ToInt32(strData.Substring(i + 1, 2)));
									PutData(System.Convert.ToInt32(strData.Substring(i + 3, 2)));
									PutData(System.Convert.ToInt32(strData.Substring(i + 5, 2)));
									i += 10;
									gs1 = true;
								}
								if (! gs1)
                                {
									// Otherwise a digit pair becomes one codeword with its decimal
									// value, so "42" gives 42.
									PutData(System.Convert.ToInt32(strData.Substring(i - 1, 2)));
									i += 2;
								}
								bProcessed = true;
							}
							else if (c == 256)
                            {
								//FNC1
								PutData(107);
								i += 1;
								bProcessed = true;
							}
							else if (c == 257)
                            {
								//ECI
								PutData(108);
								if (IsECI(i,ref ECI))
                                {
									if (ECI < 40)
                                    {
										PutData((int)ECI);
                                        
										if (RepCount > 0)
                                        {
											RepCount -= 1;
										}
									}
									else
                                    {
										ECI -= 40;
										PutData((int)(ECI / 12769) + 40);
										PutData((int)(ECI / 113 % 113));
										PutData((int)(ECI % 113));
										if (RepCount > 0)
                                        {
											RepCount -= 3;
										}
									}
									i += 7;
								}
								else
                                {
									i += 1;
								}
								bProcessed = true;
							}
							else if (c == 258)
                            {
								//structured append
								PutData(109);
								i += 1;
								bProcessed = true;
							}
							else if (c > 127)
                            {
								// In set C a character in 128..255 is shifted only when a digit
								// pair follows. Otherwise binary is latched with 112.
								if (i + 1 <= dataLength && IsDigitPair(i + 1))
                                {
									if (c < 160)
                                    {
										PutData(110);
										PutData(c - 64);
									}
									else
                                    {
										PutData(111);
										PutData(c - 160);
									}
									pastFirst = 1;
									i += 1;
									bProcessed = true;
								}
								if (!bProcessed)
                                {
									PutData(112);
									CharSet = 3;
									last_char_processed = true;
								}
								bProcessed = true;
							}
						}
						
						
						if (!bProcessed)
                        {
							setACount = TestSetA(i);
							setBCount = TestSetB(i);
							
							// No digits and no markers here: latch set A with 101 if A covers more
							// characters than B. Otherwise use set B, with a shift 101 + count for
							// up to four characters or latch 106 for more.
							if (setACount > setBCount)
                            {
								PutData(101);
								CharSet = 0;
								last_char_processed = true;
							}
							else
                            {
								if (setBCount <= 4)
                                {
									PutData(101 + setBCount);
									RepCharSet = CharSet;
									RepCount = setBCount;
								}
								else
                                {
									PutData(106);
								}
								CharSet = 1;
								last_char_processed = true;
							}
						}
						
						
						break;
				}

				// A pass that coded a character under a shift uses up one of RepCount. When it
				// reaches zero, the set saved in RepCharSet is restored. Passes that only wrote a
				// shift or latch do not count.
				if (! last_char_processed && RepCount > 0)
                {
					RepCount -= 1;
					
					if (RepCount == 0)
                    {
						CharSet = RepCharSet;
					}
				}
				
			}

			// Remaining binary values are written out, then the current set number is appended as
			// one more codeword. The returned count leaves it out, and Padding overwrites it when
			// filler is needed.
			if (CharSet == 3)
            {
				FlushBinary();
			}

			PutData(CharSet);

			indxData = dataCount - 1;

			return indxData;
		}
		
		/// <summary>
		/// Bytes 128..255, the values that keep or put the encoder in binary.
		/// </summary>
		private bool IsBinary(int c)
        {
			return c >= 128 & c <= 255;
		}
		
		
		/// <summary>
		/// True when the characters at 1-based positions m and m + 1 are CR then LF. Returns false
		/// when m is the last position.
		/// </summary>
		private bool IsCrLf(int m)
        {
			bool result;
			
			result = false;
			if (m < strData.Length)
            {
				result = strData[m - 1] == '\r' & strData[m] == '\n';
			}
			
			return result;
		}
		
		/// <summary>
		/// True when 1-based positions m and m + 1 both exist and hold digits.
		/// </summary>
		private bool IsDigitPair(int m)
        {
			bool result;
			
			result = false;
			if (strData.Length >= m + 1)
            {
				result = char.IsDigit(strData[m - 1]) & char.IsDigit(strData[m]);
			}
			
			return result;
		}

		/// <summary>
		/// Recognises an ECI at 1-based position m: the 257 marker followed by at least six digits.
		/// The first six are returned through v, so 257 then "000899" gives 899. Any further digits
		/// are left as data.
		/// </summary>
		private bool IsECI(int m, ref long v)
        {
			bool result;
			
			result = false;
			if (m < strData.Length && strData[m - 1] == 257 & nDigits(m + 1) >= 6)
            {
				v = System.Convert.ToInt32(strData.Substring(m, 6));
				result = true;
			}
			
			return result;
		}

		/// <summary>
		/// Renders aMatrix as text, quiet zone included. Types 0 and 1 pack four rows of one column
		/// into a single letter from a 16-letter alphabet. Types 2 to 4 print one character per
		/// module, with spacer characters between symbol columns.
		/// </summary>
		private string Matrix2Font(int ReturnType, string NewLineCharacter)
		{
			int y;
			int x;
			string strOutputString;
			string[] strOutCode = new string[5];
			
			strOutCode[0] = "abcdefghijklmnop";
			strOutCode[1] = "ABCDEFGHIJKLMNOP";
			strOutCode[2] = " ●";
			strOutCode[3] = " ♦";
			strOutCode[4] = "∙●";
			
			strOutputString = "";
			if (ReturnType >= 0 & ReturnType <= 1)
            {
				// The alphabet index is 15 minus a 4-bit value with row y as the high bit. An
				// empty column group gives the 16th letter and four dots give the first. Example:
				// dots in rows y and y + 2 give 1010 = 10, index 5, 'f' for type 0.
				for (y = 0; y <= this.NROW + (2 * this.iQZ) - 1; y += 4)
                {
					for (x = 0; x <= this.NCOL + (2 * this.iQZ) - 1; x++)
                    {
						if (this.aMatrix[y, x] == 0)
                        {
							if (this.aMatrix[y + 1, x] == 0)
                            {
								if (this.aMatrix[y + 2, x] == 0)
                                {
									if (this.aMatrix[y + 3, x] == 0)
                                    {
										strOutputString += strOutCode[ReturnType][15].ToString();
									}
									else
                                    {
										strOutputString += strOutCode[ReturnType][14].ToString();
									}
								}
								else if (this.aMatrix[y + 3, x] == 0)
                                {
									strOutputString += strOutCode[ReturnType][13].ToString();
								}
								else
                                {
									strOutputString += strOutCode[ReturnType][12].ToString();
								}
							}
							else if (this.aMatrix[y + 2, x] == 0)
                            {
								if (this.aMatrix[y + 3, x] == 0)
                                {
									strOutputString += strOutCode[ReturnType][11].ToString();
								}
								else
                                {
									strOutputString += strOutCode[ReturnType][10].ToString();
								}
							}
							else if (this.aMatrix[y + 3, x] == 0)
                            {
								strOutputString += strOutCode[ReturnType][9].ToString();
							}
							else
                            {
								strOutputString += strOutCode[ReturnType][8].ToString();
							}
						}
						else if (this.aMatrix[y + 1, x] == 0)
                        {
							if (this.aMatrix[y + 2, x] == 0)
                            {
								if (this.aMatrix[y + 3, x] == 0)
                                {
									strOutputString += strOutCode[ReturnType][7].ToString();
								}
								else
                                {
									strOutputString += strOutCode[ReturnType][6].ToString();
								}
							}
							else if (this.aMatrix[y + 3, x] == 0)
                            {
								strOutputString += strOutCode[ReturnType][5].ToString();
							}
							else
                            {
								strOutputString += strOutCode[ReturnType][4].ToString();
							}
						}
						else if (this.aMatrix[y + 2, x] == 0)
                        {
							if (this.aMatrix[y + 3, x] == 0)
                            {
								strOutputString += strOutCode[ReturnType][3].ToString();
							}
							else
                            {
								strOutputString += strOutCode[ReturnType][2].ToString();
							}
						}
						else if (this.aMatrix[y + 3, x] == 0)
                        {
							strOutputString += strOutCode[ReturnType][1].ToString();
						}
						else
                        {
							strOutputString += strOutCode[ReturnType][0].ToString();
						}
					}
					strOutputString += NewLineCharacter;
				}
			}
			else if (ReturnType > 1 & ReturnType <= 4)
            {
				for (y = 0; y <= this.NROW + (2 * this.iQZ) - 1; y++)
                {
					for (x = 0; x <= this.NCOL + (2 * this.iQZ) - 1; x++)
                    {
						if (this.aMatrix[y, x] == 0)
                        {
							strOutputString += strOutCode[ReturnType][0].ToString();
						}
						else
                        {
							strOutputString += strOutCode[ReturnType][1].ToString();
						}
						
						// Within the symbol, a spacer (the first character of the pair) follows
						// every column except the last symbol column. Quiet-zone columns get no
						// spacer.
						if (x >= iQZ & x < (NCOL + iQZ - 1))
                        {
							strOutputString += strOutCode[ReturnType][0].ToString();
						}
					}
					
					strOutputString += NewLineCharacter;
				}
			}
			
			return strOutputString;
		}
		
		/// <summary>
		/// Weights the digits 3, 1, 3, ... starting from the rightmost, and returns the amount that
		/// brings the sum up to a multiple of 10. Example "123": 3*3 + 2*1 + 1*3 = 14, result 6. An
		/// empty string gives 0.
		/// </summary>
		private int MODU10(string M10NumberData)
        {
			int j;
			int zWeight;
			int zWeightSum;
			int iRtn;
			int i;
			zWeight = 3;
			zWeightSum = 0;
			for (i = M10NumberData.Length; i >= 1; i--)
            {
				zWeightSum += System.Convert.ToInt32(M10NumberData.Substring(i - 1, 1)) * zWeight;
				zWeight = 4 - zWeight;
			}
			
			j = zWeightSum % 10;
			
			if (j != 0)
            {
				iRtn = 10 - j;
			}
			else
            {
				iRtn = 0;
			}
			
			return iRtn;
		}
		
		/// <summary>
		/// Counts consecutive digits from 1-based position m. The character at m is read
		/// unconditionally, so m must not exceed the length. Returns 0 when that character is not a
		/// digit.
		/// </summary>
		private int nDigits(int m)
        {
			int n;
			int length = strData.Length;
			
			n = m;
			while (char.IsDigit(strData[n - 1]))
            {
				n += 1;
				if (n > length)
                {
					break;
				}
			}
			return n - m;
		}
		
		/// <summary>
		/// Scores the current aMatrix, where higher is better. It starts from the weakest edge
		/// (seg_top), subtracts the square of the count of isolated dots or gaps (hilite), and
		/// subtracts a cost for empty rows and columns that grows as a power of the run length.
		/// -99999 means some edge has no dot on its dot positions.
		/// </summary>
		private long PenaltyScore()
        {
			
			int hilite;
			int dot_cnt;
			int first_dot;
			int last_dot;
			int i;
			int j;
			int bar_count;
			int seg_top;
			int X_Sum;
			int Y_Sum;
			int VX_Sum;
			int VY_Sum;
			bool line_ok;
			
			X_Sum = 0;
			bar_count = 0;

			// A row from index 1 on is empty when none of its dot positions, the columns with the
			// row's parity, holds a dot. A run of k empty rows costs NCOL^k, so two in a row with
			// NCOL 26 add 676.
			for (i = 1; i <= NROW - 1; i++)
            {
				line_ok = true;
				for (j = i & 1; j <= NCOL - 1; j += 2)
                {
					if (this.aMatrix[i + this.iQZ, j + this.iQZ] != 0)
                    {
						line_ok = false;
						break;
					}
				}
				if (line_ok)
                {
					if (bar_count == 0)
                    {
						bar_count = NCOL;
					}
					else
                    {
						bar_count *= NCOL;
					}
				}
				else if (bar_count != 0)
                {
					X_Sum += bar_count;
					bar_count = 0;
				}
			}
			
			VX_Sum = X_Sum + bar_count;
			
			X_Sum = 0;
			bar_count = 0;

			// The same count for empty columns, with NROW as the base.
			for (j = 1; j <= NCOL - 1; j++)
            {
				line_ok = true;
				for (i = j & 1; i <= NROW - 1; i += 2)
                {
					if (this.aMatrix[i + this.iQZ, j + this.iQZ] != 0)
                    {
						line_ok = false;
						break;
					}
				}
				if (line_ok)
                {
					if (bar_count == 0)
                    {
						bar_count = NROW;
					}
					else
                    {
						bar_count *= NROW;
					}
				}
				else if (bar_count != 0)
                {
					X_Sum += bar_count;
					bar_count = 0;
				}
			}
			
			Y_Sum = X_Sum + bar_count;
			
			VY_Sum = VX_Sum + Y_Sum;

			hilite = 0;
			first_dot = -1;
			last_dot = -1;
			dot_cnt = 0;

			// For each edge, the number of dots on its dot positions plus the span from first to
			// last dot, scaled by the other dimension; seg_top keeps the minimum. Top-edge dots at
			// columns 0, 4 and 10 give (3 + 10) * NROW.
			for (j = 0; j <= NCOL - 1; j += 2)
            {
				if (this.aMatrix[this.iQZ, j + this.iQZ] != 0)
                {
					if (first_dot < 0)
                    {
						first_dot = j;
					}
					last_dot = j;
					dot_cnt += 1;
				}
			}
			
			if (dot_cnt == 0)
            {
				return -99999;
			}
			seg_top = dot_cnt + last_dot - first_dot;
			seg_top *= NROW;
			
			dot_cnt = 0;
			first_dot = -1;
			last_dot = -1;
			// Because NROW + NCOL is odd, NCOL & 1 equals the parity of row NROW - 1, so the scan
			// starts at the bottom row's first dot column. NROW & 1 plays the same role for the
			// last column below.
			for (j = NCOL & 1; j <= NCOL - 1; j += 2)
            {
				if (this.aMatrix[NROW - 1 + this.iQZ, j + this.iQZ] != 0)
                {
					if (first_dot < 0)
                    {
						first_dot = j;
					}
					last_dot = j;
					dot_cnt += 1;
				}
			}
			
			if (dot_cnt == 0)
            {
				return -99999;
			}
			dot_cnt = dot_cnt + last_dot - first_dot;
			dot_cnt *= NROW;
			if (dot_cnt < seg_top)
            {
				seg_top = dot_cnt;
			}
			
			dot_cnt = 0;
			first_dot = -1;
			last_dot = -1;
			for (i = 0; i <= NROW - 1; i += 2)
            {
				if (this.aMatrix[i + this.iQZ, this.iQZ] != 0)
                {
					if (first_dot < 0)
                    {
						first_dot = i;
					}
					last_dot = i;
					dot_cnt += 1;
				}
			}
			
			if (dot_cnt == 0)
            {
				return -99999;
			}
			dot_cnt = dot_cnt + last_dot - first_dot;
			dot_cnt *= NCOL;
			if (dot_cnt < seg_top)
            {
				seg_top = dot_cnt;
			}
			
			dot_cnt = 0;
			first_dot = -1;
			last_dot = -1;
			for (i = NROW & 1; i <= NROW - 1; i += 2)
            {
				if (this.aMatrix[i + this.iQZ, NCOL - 1 + this.iQZ] != 0)
                {
					if (first_dot < 0)
                    {
						first_dot = i;
					}
					last_dot = i;
					dot_cnt += 1;
				}
			}
			
			if (dot_cnt == 0)
            {
				return -99999;
			}
			dot_cnt = dot_cnt + last_dot - first_dot;
			dot_cnt *= NCOL;
			if (dot_cnt < seg_top)
            {
				seg_top = dot_cnt;
			}
			
			
			hilite = 0;

			// A dot position counts when its four diagonal neighbours are empty, and either it is
			// empty itself or the four cells two steps away along its row and column are empty.
			// Neighbours beyond row 0 or column 0 count as empty.
			for (i = 0; i <= NROW - 1; i++)
            {
				for (j = i & 1; j <= NCOL - 1; j += 2)
                {
					
					bool up_left;
					bool up_right;
					bool down_right;
					bool down_left;
					bool centre;
					bool left;
					bool up;
					bool right;
					bool down;
					int row = i + iQZ;
					int col = j + iQZ;

					up_left = true;
					if (j > 0 & i > 0)
						up_left = this.aMatrix[row - 1, col - 1] == 0;
					up_right = true;
					if (i > 0)
						up_right = this.aMatrix[row - 1, col + 1] == 0;
					down_left = true;
					if (j > 0)
						down_left = this.aMatrix[row + 1, col - 1] == 0;
					down_right = aMatrix[row + 1, col + 1] == 0;
					centre = aMatrix[row, col] == 0;
					left = true;
					if (j > 1)
						left = aMatrix[row, col - 2] == 0;
					up = true;
					if (i > 1)
						up = aMatrix[row - 2, col] == 0;
					right = true;
					if (j + 2 <= NCOL - 1)
						right = aMatrix[row, col + 2] == 0;
					down = true;
					if (i + 2 <= NROW - 1)
						down = aMatrix[row + 2, col] == 0;
					
					if (up_left & up_right & down_left & down_right & (centre | (left & up & right & down)))
					{
						hilite += 1;
					}
				}
			}

			return seg_top - (hilite * hilite) - VY_Sum;
		}
		
		/// <summary>
		/// Counts the codewords set A could produce from 1-based m, stopping at a character it
		/// cannot code or at the start of a set C run of at least two pairs. An ECI counts 2 up to
		/// 49, otherwise 4. Example "AB12345": A, B and '1' count, then '2' starts a run, so the
		/// result is 3.
		/// </summary>
		private int TestSetA(int m)
        {
			int num_bytes = 0;
			int last_num_bytes;
			long ecinum = 0;
			int last_digit;
			int c;
			int ptrstring_length;

			ptrstring_length = strData.Length;
			do {
				last_num_bytes = num_bytes;
				
				c = strData[m - 1];
				
				if (char.IsDigit(strData[m - 1]) & m < strData.Length)
                {
					last_digit = TestSetC(m);
					if (last_digit > TestSetC(m + 1))
                    {
						if (last_digit >= 2)
                        {
							break;
						}
					}
				}
				if (IsECI(m, ref ecinum))
                {
					m += 7;
					
					num_bytes += ecinum <= 49 ? 2 : 4;
					
				}
				else
                {
					if (c >= 0 & c <= 95 | c >= 256 & c <= 258)
					{
						m += 1;
						num_bytes += 1;
					}
				}
			} while (num_bytes > last_num_bytes & m <= ptrstring_length);
			
			return num_bytes;
		}
		
		/// <summary>
		/// The same count for set B: 32..127, CR LF as one, markers 256..258, and tab or 28..30
		/// only once data has started.
		/// </summary>
		private int TestSetB(int m)
        {
			int num_bytes = 0;
			int last_num_bytes;
			int last_digit;
			int c;
			long ecinum = 0;
			int ptrstring_length;

			ptrstring_length = strData.Length;
			do {
				last_num_bytes = num_bytes;
				
				c = strData[m - 1];
				if (char.IsDigit(strData[m - 1]) & m < strData.Length)
                {
					last_digit = TestSetC(m);
					if (last_digit > TestSetC(m + 1))
                    {
						if (last_digit >= 2)
                        {
							break;
						}
					}
				}
				if (IsECI(m,ref ecinum))
                {
					m += 7;
					num_bytes += ecinum <= 49 ? 2 : 4;
				}
				else if (IsCrLf(m))
                {
					m += 2;
					num_bytes += 1;
				}
				else if (c >= 32 & c <= 127 | pastFirst == 1 & (c == 9 | c >= 28 & c <= 30) | c >= 256 & c <= 258)
                {
					m += 1;
					num_bytes += 1;
				}
			} while (num_bytes > last_num_bytes & m <= ptrstring_length);
			return num_bytes;
		}
		
		/// <summary>
		/// Counts set C codewords from m: a GS1 17/10 group counts 4 for ten characters, a digit
		/// pair 1, and a 256..258 marker 1. "1234X" gives 2.
		/// </summary>
		private int TestSetC(int m)
        {
			int num_digits = 0;
			int last_num_digits;
			int ptrstring_length;
			ptrstring_length = this.strData.Length;
			
			do {
				last_num_digits = num_digits;
				
				bool gs1 = false;
				if (nDigits(m) == 10 && strData.Substring(m - 1, 2) == "17" & strData.Substring(m + 7, 2) == "10")
                {
					m += 10;
					num_digits += 4;
					gs1 = true;
				}
				if (!gs1 && IsDigitPair(m))
                {
					m += 2;
					num_digits += 1;
				}
				else if (this.strData[m - 1] >= 256 & this.strData[m - 1] <= 258)
                {
					m += 1;
					num_digits += 1;
				}
			} while (num_digits > last_num_digits & m <= ptrstring_length);
			
			return num_digits;
		}
		
		/// <summary>
		/// Keeps only characters with codes 0 to 259 and drops everything above.
		/// </summary>
		private string ClearUTF8(string sStr)
        {
			
			int ic;
			long icL;
			
			string result = "";
			for (ic = 1; ic <= sStr.Length; ic++)
            {
				icL = sStr[ic - 1];
				if (icL <= 259L & icL >= 0L)
                {
					result += sStr.Substring(ic - 1, 1);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Adds TotalRS check codewords over the integers mod 113 to the TotalData + 1 codewords in
		/// final, the mask word included. The codewords are split into NBlk interleaved blocks,
		/// where block e uses indexes e, e + NBlk, e + 2*NBlk, and so on.
		/// </summary>
		private void AddReedSolomon()
        {
			
			int i;
			int j;
			int reedsolomon;
			int element;
			int br;
			int blk_size;
			int n_sym;
			int[] bc = new int[114];
			int[] pow3 = new int[]{1,3,9,27,81,17,51,40,7,21,63,76,2,6,18,54,49,34,102,80,14,42,13,39,4,12,36,108,98,68,91,47,28,84,26,78,8,24,72,103,83,23,69,94,56,55,52,43,16,48,31,93,53,46,25,75,112,110,104,86,32,96,62,73,106,92,50,37,111,107,95,59,64,79,11,33,99,71,100,74,109,101,77,5,15,45,22,66,85,29,87,35,105,89,41,10,30,90,44,19,57,58,61,70,97,65,82,20,60,67,88,38};
			
			// Example: TotalData 10 and TotalRS 8 give NRS 19 and a single block, since (19 + 111)
			// / 112 = 1. That block has br 11, blk_size 19 and n_sym 8.
			int NRS = TotalData + 1 + TotalRS;
			int NBlk = (NRS + 113 - 2) / 112;
			for (element = 0; element <= NBlk - 1; element++)
            {
				// Block sizes are rounded so that earlier blocks take the extra codeword when the
				// counts do not divide evenly. br is the block's data count, blk_size its total,
				// and n_sym its check count.
				br = (TotalData + 1 - element + NBlk - 1) / NBlk;
				blk_size = (NRS - element + NBlk - 1) / NBlk;
				n_sym = blk_size - br;
				Array.Clear(bc, 0, bc.Length);
				bc[0] = 1;
				// Builds the generator coefficients in bc by multiplying in a factor (x - pow3[i])
				// for i = 1..n_sym, all mod 113. bc[0] stays 1.
				for (i = 1; i <= n_sym; i++)
                {
					for (reedsolomon = n_sym; reedsolomon >= 1; reedsolomon--)
                    {
						bc[reedsolomon] = (113 + bc[reedsolomon] - pow3[i] * bc[reedsolomon - 1] % 113) % 113;
					}
				}

				// The check positions start at zero and serve as the division remainder register.
				for (i = br; i <= blk_size-1; i++)
                {
					final[element + i * NBlk] = 0;
				}

				// Long division: each data codeword plus the leading register value gives j, and
				// the register shifts one place while subtracting j times the generator. The
				// remainder is negated afterwards to give the check codewords.
				for (i = 0; i <= br - 1; i++)
                {
					j = (final[element + i * NBlk] + final[element + br * NBlk]) % 113;
					for (reedsolomon = 0; reedsolomon <= n_sym; reedsolomon++)
                    {
						final[element + (br + reedsolomon) * NBlk] = (113 - bc[reedsolomon + 1] * j % 113 + final[element + (br + reedsolomon + 1) * NBlk]) % 113;
					}
					final[element + (br + n_sym - 1) * NBlk] = (113 - bc[n_sym] * j % 113) % 113;
				}
				for (i = br; i <= blk_size-1; i++)
                {
					final[element + i * NBlk] = (113 - final[element + i * NBlk]) % 113;
				}
			}
		}
		
		/// <summary>
		/// Adds one value (0..258) to a base-259 number held as six base-103 digits, with the least
		/// significant digit in Base103[5]. Each digit's carry feeds the next. Five values fit
		/// because 259^5 is below 103^6, so the group is written out after five.
		/// </summary>
		private void PutBinary(long Value)
        {
			int digit_number;
			
			for (digit_number = 5; digit_number >= 0; digit_number--)
            {
				Base103[digit_number] = Base103[digit_number] * 259 + (int)Value;
				Value = Base103[digit_number] / 103;
				Base103[digit_number] = Base103[digit_number] % 103;
			}
			binCnt += 1;
			
			if (binCnt >= 5)
            {
				binCnt = 5;
				FlushBinary();
			}
		}

		/// <summary>
		/// Writes binCnt + 1 base-103 digits, most significant first: two pending values give three
		/// codewords, and five give six. It then clears the accumulator.
		/// </summary>
		private void FlushBinary()
        {
			int i;
			if (binCnt > 0)
            {
				for (i = 5 - binCnt; i <= 5; i++)
                {
					PutData(this.Base103[i]);
				}
				pastFirst = 1;
				Base103 = new int[6];
				binCnt = 0;
			}
		}
		
		/// <summary>
		/// Sets NROW and NCOL, quiet zone excluded, so that the grid covers at least l positions
		/// and NROW + NCOL is odd. l is twice the dots needed: NumberOfData 10 gives 2 * (2 + 9 *
		/// 18) = 328.
		/// </summary>
		private void CalcSize(int NumberOfData, int height, int width, int Ratio)
        {
			
			int r = Ratio / 10;
			int rc = Ratio % 10;
			int c = r;
			
			// A given row or column count replaces the ratio digits. When both are given and
			// positive they only set the proportion. A negative pair is taken as an exact size
			// when its sum is odd.
			if (height != 0 | width != 0)
            {
				rc = height;
				c = width;
			}
			
			int l = (2 + 9 * (NumberOfData + NumberOfData / 2 + 3)) * 2;
			if (rc != 0)
            {
				if (c == 0)
                {
					// Rows fixed: columns are the ceiling of l / NROW, raised until the sum is
					// odd, then by twos to at least 7.
					NROW = rc;
					NCOL = (l + NROW - 1) / NROW;
					while ((NCOL + NROW & 1) == 0)
                    {
						NCOL += 1;
					}
					while (NCOL < 7)
                    {
						NCOL += 2;
					}
				}
				else if (rc * c >= 0)
                {
					if (rc < 0)
                    {
						if ((rc + c & 1) != 0)
                        {
							NROW = -rc;
							NCOL = -c;
						}
					}
					else
                    {
						float rowSize;
						float colSize;
						// Rows and columns are scaled so their product is about l in the
						// proportion rc:c. Ratio 21 with l 328 gives 12.8 and 25.6, truncated to
						// 12 and 25. The sum is odd but 300 < 328, so both grow to 13 and 26.
						rowSize = (float)Math.Sqrt(l * rc / (double)c);
						colSize = (float)Math.Sqrt(l * c / (double)rc);
						
						NROW = (int)rowSize;
						NCOL = (int)colSize;
						if ((NCOL + NROW & 1) != 0)
                        {
							if (NROW * NCOL < l)
                            {
								NROW += 1;
								NCOL += 1;
							}
						}
						else if (rowSize * NCOL < colSize * NROW)
                        {
							NCOL += 1;
							if (NROW * NCOL < l)
                            {
								NCOL -= 1;
								NROW += 1;
							}
							if (NROW * NCOL < l)
                            {
								NCOL += 2;
							}
						}
						else
                        {
							NROW += 1;
							if (NROW * NCOL < l)
                            {
								NROW -= 1;
								NCOL += 1;
							}
							
							if (NROW * NCOL < l)
                            {
								NROW += 2;
							}
						}
						// Growing both sides by one keeps the sum odd while reaching the minimum
						// of 7.
						while (NROW < 7 | NCOL < 7)
                        {
							NROW += 1;
							NCOL += 1;
						}
					}
				}
			}
			else
            {
				// Only columns given: rows are the ceiling of l / NCOL, grown until the sum is
				// odd, then by twos to at least 7.
				NCOL = c;
				NROW = (l + NCOL - 1) / NCOL;
				while ((NCOL + NROW & 1) == 0)
                {
					NROW += 1;
				}
				while (NROW < 7)
                {
					NROW += 2;
				}
			}
		}
		
		/// <summary>
		/// Places one bit of the current pattern, held in final[0], at grid position (x, y) and
		/// shifts msk right. When msk runs out, pd moves to the next codeword, whose dotPatterns
		/// entry becomes final[0] with msk back at 256 for nine bits. NW counts down, and once it
		/// reaches zero final[0] is set to 511, all nine bits, so the remaining positions get dots.
		/// </summary>
		private void DotOn(ref int NW, int x, int y, ref int msk, ref int pd)
        {
			int[] dotPatterns = new int[]{341,171,173,181,213,342,346,362,426,174,182,186,214,218,234,299,301,309,331,333,339,345,357,361,405,421,425,87,91,93,107,109,117,151,155,157,167,179,185,203,205,211,217,229,233,302,310,314,334,348,358,364,370,372,406,410,422,428,434,436,458,466,468,94,110,118,122,158,188,206,220,230,236,242,244,279,283,285,295,307,313,327,355,369,395,397,403,409,419,433,453,457,465,47,55,59,61,79,103,115,121,143,199,227,241,286,316,376,398,412,440,454,460};
			
			if ((final[0] & msk) != 0)
            {
				aMatrix[y + iQZ, x + iQZ] = 1;
			}
			
			msk = msk / 2;
			if (msk == 0)
            {
				msk = 256;
				pd = pd + 1;
				
				final[0] = dotPatterns[final[pd]];
				NW = NW - 1;
				if (NW <= 0)
                {
					final[0] = 511;
				}
			}
		}
		
		/// <summary>
		/// Allocates a fresh aMatrix, so earlier dots are discarded, and hands each dot position
		/// (row + column even) to DotOn in placement order.
		/// </summary>
		private void FillMatrix()
        {
			
			int y;
			int x;
			int j;
			int k;
			
			// k comes out as TotalData + TotalRS + 1, the count that DotOn's NW runs down.
			k = (NROW * NCOL / 2 - 2) / 9;
			if (k % 3 == 2)
            {
				k -= 1;
			}
			k += 1;
			int c;
			// Extra rows beyond the bottom quiet zone, plus one more row and column, are allocated
			// and left at zero.
			int extraRows = 4 - ((NCOL + (2 * iQZ)) % 4);
			
			this.aMatrix = new int[NROW + (2 * iQZ) + extraRows + 1,NCOL + (2 * iQZ) + 1];

			c = 0;
			// msk starts at 2, so the first two positions take the two bits of the mask number in
			// final[0] before the first codeword is loaded.
			j = 2;
			
			// With an odd row count the fill runs along rows from the bottom row up, left to
			// right. With an even count it runs down columns from the left. Corner positions that
			// the condition skips are filled last, in the listed order.
			if ((NROW & 1) > 0)
            {
				
				x = 0;
				y = NROW - 1;
				do {
					if (((y > 0 & y < NROW - 1 | x > 0 & x < NCOL - 2)) & ((y > 1 & y < NROW - 2 | x < NCOL - 1)))
                    {
						DotOn(ref k, x, y, ref j, ref c);
					}
					
					x += 2;
					if (x >= NCOL)
                    {
						y -= 1;
						x = y & 1;
					}
				} while (y >= 0);
				
				DotOn(ref k, NCOL - 2, 0, ref j, ref c);
				DotOn(ref k, NCOL - 2, NROW - 1, ref j, ref c);
				DotOn(ref k, NCOL - 1, 1, ref j, ref c);
				DotOn(ref k, NCOL - 1, NROW - 2, ref j, ref c);
				DotOn(ref k, 0, 0, ref j, ref c);
				DotOn(ref k, 0, NROW - 1, ref j, ref c);
			}
			else
            {
				
				x = 0;
				y = 0;
				do {
					if (((x > 0 & x < NCOL - 1 | y > 0 & y < NROW - 2)) & ((x > 1 & x < NCOL - 2 | y < NROW - 1)))
                    {
						DotOn(ref k, x, y, ref j, ref c);
					}
					
					y += 2;
					if (y >= NROW)
                    {
						x += 1;
						y = x & 1;
					}
				} while (x < NCOL);
				
				DotOn(ref k, NCOL - 1, NROW - 2, ref j, ref c);
				DotOn(ref k, 0, NROW - 2, ref j, ref c);
				DotOn(ref k, NCOL - 2, NROW - 1, ref j, ref c);
				DotOn(ref k, 1, NROW - 1, ref j, ref c);
				DotOn(ref k, NCOL - 1, 0, ref j, ref c);
				DotOn(ref k, 0, 0, ref j, ref c);
			}
		}
		
		/// <summary>
		/// Fills the codeword list up to TotalData. dataCount is stepped back first, so the
		/// trailing code-set codeword is overwritten. If that codeword was 3, meaning the data
		/// ended in binary, the first filler is 109; 106 fills the rest. 8 codewords with TotalData
		/// 10 get two fillers.
		/// </summary>
		private void Padding(int NumberOfData)
        {
			int rnd;
			
			rnd = TotalData - NumberOfData;
			if (rnd > 0)
            {
				dataCount--;
				if (data[NumberOfData + 1] == 3)
                {
					PutData(109);
					rnd--;
				}
				while (rnd > 0)
                {
					PutData(106);
					rnd--;
				}
			}
		}
		
		/// <summary>
		/// data is 1-based: the first codeword goes to data[1], so final[i] lines up with data[i].
		/// </summary>
		private void PutData(int Value)
        {
			dataCount++;
			data[dataCount] = Value;
		}
		
		/// <summary>
		/// Forces dots onto the six corner positions that FillMatrix fills last for the same row
		/// parity. This is the corner variant of a mask.
		/// </summary>
		private void SetCorners()
        {
			aMatrix[0 + iQZ, 0 + iQZ] = 1;
			aMatrix[NROW - 1 + iQZ, NCOL - 2 + iQZ] = 1;
			aMatrix[NROW - 2 + iQZ, NCOL - 1 + iQZ] = 1;
			if ((NROW & 1) > 0)
            {
				aMatrix[0 + iQZ, NCOL - 2 + iQZ] = 1;
				aMatrix[1 + iQZ, NCOL - 1 + iQZ] = 1;
				aMatrix[NROW - 1 + iQZ, 0 + iQZ] = 1;
			}
			else
            {
				aMatrix[NROW - 2 + iQZ, 0 + iQZ] = 1;
				aMatrix[NROW - 1 + iQZ, 1 + iQZ] = 1;
				aMatrix[0 + iQZ, NCOL - 1 + iQZ] = 1;
			}
		}
		
		/// <summary>
		/// Stores the mask number in final[0] and adds (i - 1) times the mask's factor to each data
		/// codeword mod 113, then adds check codewords and refills the grid. Mask 2, i 4 and data
		/// 100 give (100 + 3 * 7) % 113 = 8.
		/// </summary>
		private void ApplyMask(int Mask, bool WithCorner = false)
        {
			int i;
			
			int[] maskFactors = new int[]{0,3,7,17};
			
			final[0] = Mask % 4;
			for (i = 1; i <= TotalData; i++)
            {
				final[i] = (data[i] + (i - 1) * maskFactors[final[0]]) % 113;
			}
			AddReedSolomon();
			FillMatrix();
			if (WithCorner)
            {
				SetCorners();
			}
		}
		#endregion
	}
}
