/*
 * Encodes text as an Aztec 2D symbol and renders it as a one-bit BMP byte array, as SVG, EPS or
 * HTML text, or as letters for a barcode font that packs four module rows into each character.
 * Each public EncodeAztec overload first calls _encode, which rewrites the input (UTF-8 bytes,
 * tilde escapes, mode filters) and runs Encoding. Encoding picks a character-set pattern with
 * BestPattern, a symbol size with FindSize, turns the pattern into codewords with HLEncode, adds
 * Reed-Solomon check words and draws a packed bitmap with CreateBitMap. PlotSymbol unpacks that
 * bitmap into Matrix with a quiet zone, and the overloads then read rows, cols and Matrix. Every
 * step shares instance fields, so one instance must finish one encode and its output before
 * starting another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MidaDex.NetStandard.Aztec.FontEncoder
{
    /// <summary>
    /// Aztec 2D Symbol Generator
    /// </summary>
    public class Aztec
    {
        #region Variables
        internal string UserData = "MidaDex.com, Inc.";


        /// <summary>
        /// Input after all rewriting, cut to at most 2750 characters; NextC reads it through xin.
        /// </summary>
        private string dataToEncode = "";
        /// <summary>
        /// When nonzero, NextC treats the escape character 27 as the start of a flag sequence
        /// instead of an ordinary byte.
        /// </summary>
        private int flags;
        /// <summary>
        /// Error correction level: 0 lets FindSize use its default sizing, 1 to 99 is the
        /// percentage of the symbol given to check bits, and values from 100 up select an explicit
        /// size in FindSize. Encoding may raise it while searching and restores it before
        /// returning.
        /// </summary>
        private int ecLevel;
        /// <summary>
        /// Number of symbols placed side by side; above 1, each symbol starts with a header held in
        /// sah and takes at most symmax bits of pattern.
        /// </summary>
        private int numOfSymbols = 1;
        /// <summary>
        /// Message text copied, between spaces, into the header of every symbol when numOfSymbols
        /// is above 1.
        /// </summary>
        internal string msgApp = "";
        /// <summary>
        /// Limits the sizes FindSize may choose and sets a flag bit in the mode message.
        /// </summary>
        internal bool readerIni;
        internal bool applyTilde = true;
        /// <summary>
        /// Copied from the effective mode in _encode; Member uses it to bar the sets that mode
        /// cannot use.
        /// </summary>
        internal EncodingModes encodingMode;
        /// <summary>
        /// Pattern chosen by BestPattern: latch and shift letters with decimal counts between them,
        /// ended by a null character. HLEncode reads it with NextZ, and BestPattern gives up once a
        /// pattern passes 2044 characters so the terminator still fits.
        /// </summary>
        private char[] bpat = new char[2048];
        /// <summary>
        /// Codewords of the current symbol. While HLEncode runs, the word being filled carries a
        /// leading 1 above its bits, so its value reaches gfield exactly when it is full;
        /// ReedSolomon then writes the check words after the data words.
        /// </summary>
        private int[] word = new int[1665];
        /// <summary>
        /// Header text that NextC hands out before the input itself, so the header is costed and
        /// encoded like any other characters; the first null character ends it.
        /// </summary>
        private char[] sah = new char[50];
        /// <summary>
        /// Cost in bits of the cheapest encoding found so far that ends in each of the six sets: 0
        /// upper, 1 lower, 2 mixed, 3 punctuation, 4 digit, 5 byte. 30000 stands for a set not yet
        /// reachable.
        /// </summary>
        private int[] len = new int[6];
        /// <summary>
        /// Costs for the next step, built while one character is weighed and then copied into len.
        /// </summary>
        private int[] flen = new int[6];
        /// <summary>
        /// Codes taken in each set since its last latch or shift that are not yet written into pat
        /// as a count.
        /// </summary>
        private int[] ndat = new int[6];
        /// <summary>
        /// Pending counts for the next step, paired with flen.
        /// </summary>
        private int[] fndat = new int[6];
        /// <summary>
        /// Pattern text behind each entry of len.
        /// </summary>
        private string[] pat = new string[6];
        /// <summary>
        /// Patterns for the next step, paired with flen.
        /// </summary>
        private string[] fpat = new string[6];
        /// <summary>
        /// Log and antilog tables of the current Galois field, rebuilt by each ReedSolomon call;
        /// 5000 entries cover the largest field, 4096 elements.
        /// </summary>
        private int[] log = new int[5000];
        private int[] alog = new int[5000];
        /// <summary>
        /// Line break placed between output lines by the text overloads.
        /// </summary>
        private string _newline = "";
        /// <summary>
        /// 1 for the full form with the larger finder and reference grid, 0 for the compact form.
        /// </summary>
        private int core;
        /// <summary>
        /// Center module of the current symbol; SetBit places every module relative to it, and
        /// Encoding moves centerx one symbol width to the right for each following symbol.
        /// </summary>
        private int centery;
        private int centerx;
        /// <summary>
        /// Number of data layers around the core. 0 together with a nonzero nwords is the 11 by 11
        /// form FindSize picks for level 300, whose mode message carries the data.
        /// </summary>
        private int nlayers;
        /// <summary>
        /// Capacity: bits after FindSize, divided into codewords of the chosen size while Encoding
        /// runs HLEncode, and set back to bits between passes.
        /// </summary>
        private int nwords;
        /// <summary>
        /// Bit count of the best pattern after BestPattern, number of finished data codewords after
        /// HLEncode, and the mode message data length after CreateBitMap.
        /// </summary>
        private int ndata;
        /// <summary>
        /// Number of check words: the capacity left over after the data words.
        /// </summary>
        private int ncheck;
        /// <summary>
        /// Field size, 2 to the power of the codeword size, and its reducing polynomial; both must
        /// change together.
        /// </summary>
        private int gfield;
        private int ppoly;
        /// <summary>
        /// Read position in dataToEncode; BestPattern rewinds it so HLEncode reads the same
        /// characters again.
        /// </summary>
        private int xin;
        /// <summary>
        /// Read position in sah.
        /// </summary>
        private int xsa;
        /// <summary>
        /// Bit budget per symbol when the message is split over several symbols.
        /// </summary>
        private int symmax;
        /// <summary>
        /// Symbol size in modules; after _encode both include the quiet zone on each side.
        /// </summary>
        internal int cols;
        internal int rows;
        /// <summary>
        /// Set that a byte run returns to, as tracked by BestPattern.
        /// </summary>
        private int backto;
        /// <summary>
        /// Codeword index used by NextDat and NextMM while modules are placed; bmsk is the bit
        /// within that word.
        /// </summary>
        private int idx;
        private int bmsk;
        /// <summary>
        /// Read position in bpat.
        /// </summary>
        private int pix;
        /// <summary>
        /// Modules after _encode, 1 for dark, indexed [row][column], with one extra all-zero row at
        /// the end.
        /// </summary>
        private int[][] Matrix;
        #endregion

        #region Functions

        /// <summary>
        /// Find the cordinates and draw the barcode in Matrix
        /// </summary>
        /// <param name="DataToEncode"></param>
        /// <param name="ApplyTilde"></param>
        /// <param name="EncodingMode"></param>
        /// <param name="ErrCorrection"></param>
        /// <param name="QuietZone"></param>
        public byte[]  EncodeAztec(string DataToEncode, bool ApplyTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int ErrCorrection = 0, int QuietZone = 1, int ModuleSize = 1)
        {

            // Fills rows, cols and Matrix, quiet zone included, before the image is built.
            _encode(DataToEncode, ApplyTilde, EncodingMode, ErrCorrection, QuietZone);
            byte[] ms = null;
            int i;
            int a = 0, b = 0, d;
            // Bytes needed per image row at one bit per pixel, rounded up. For example cols 23 and
            // ModuleSize 1 give 2 full bytes plus 1, so d is 3.
            d = cols * ModuleSize / 8 + (cols * ModuleSize % 8 > 0 ? 1 : 0);
            // BMP rows must be a multiple of four bytes long; a is the padding. With d 3, a is 1
            // and each row takes 4 bytes.
            int reminder = d % 4;
            if (reminder != 0)
            { a = 4 - reminder; }

            // 62 header and palette bytes plus two spare, then rows times ModuleSize image rows of
            // d plus a bytes each. Padding bytes are skipped, not written, so they stay zero.
            ms = new byte[64 + rows * (ModuleSize * (d + a))];


            // 'BM' signature; the file size and reserved fields after it stay zero.
            ms[0] = 0x42;
            ms[1] = 0x4D;
            for (i = 0; i < 8; i++) ms[2 + i] = 0x00;
            // Pixel data starts at offset 62: the 14-byte file header, the 40-byte info header and
            // two 4-byte palette entries.
            ms[10] = 0x3E;
            for (i = 0; i < 3; i++) ms[11 + i] = 0x00;
            // Info header size, 40 bytes.
            ms[14] = 0x28;
            for (i = 0; i < 3; i++) ms[15 + i] = 0x00;
            // Width and height in pixels as little-endian 32-bit values; only the two low bytes
            // are filled, so width and height must stay below 65536 pixels.
            ms[18] = (byte)(cols * ModuleSize % 256);
            ms[19] = (byte)(Math.Floor(cols * ModuleSize / (double)256));
            ms[20] = 0x00;
            ms[21] = 0x00;
            ms[22] = (byte)(rows * ModuleSize % 256);
            ms[23] = (byte)(Math.Floor(rows * ModuleSize / (double)256));
            ms[24] = 0x00;
            ms[25] = 0x00;
            // One plane and one bit per pixel, then zero for the compression and image size
            // fields.
            ms[26] = 0x01;
            ms[27] = 0x00;
            ms[28] = 0x01;
            ms[29] = 0x00;
            for (i = 0; i < 8; i++) ms[30 + i] = 0x00;
            // Horizontal and vertical resolution fields, both set to the same value.
            ms[38] = 0x25;
            ms[39] = 0x0E;
            ms[40] = 0x00;
            ms[41] = 0x00;
            ms[42] = 0x25;
            ms[43] = 0x0E;
            ms[44] = 0x00;
            ms[45] = 0x00;
            // Colors-used and important-colors fields stay zero.
            for (i = 0; i < 8; i++) ms[46 + i] = 0x00;
            // Palette entry 0 is white (blue, green, red, reserved) and entry 1, bytes 58 to 61,
            // stays black, so a set bit draws a dark module.
            for (i = 0; i < 3; i++) ms[54 + i] = 0xFF;
            for (i = 0; i < 5; i++) ms[57 + i] = 0x00;




            int j;
            int k = 0;
            // Write cursor, starting at the pixel data offset.
            int pixelcount = 62;


            // BMP stores rows bottom-up, so the last Matrix row is written first.
            for (i = rows - 1; i >= 0; i--)
            {
                // Each module row is repeated ModuleSize times to scale the image vertically.
                for (int p = 0; p < ModuleSize; p++)
                {
                    // k is the number of bits still free in the byte b being built; it counts down
                    // from 8 so the first pixel lands in the most significant bit.
                    b = 0;
                    k = 8;
                    for (j = 0; j < cols; j++)
                    {
                        if (Matrix[i][j] != 0)
                        {
                            // A dark module sets ModuleSize consecutive bits, scaling it
                            // horizontally; a byte is flushed as soon as its lowest bit is used.
                            for (int m = 0; m < ModuleSize; m++)
                            {
                                k--;

                                b += (int)Math.Pow(2, k);
                                if (k == 0)
                                {
                                    ms[pixelcount] = (byte)b;
                                    pixelcount++;
                                    k = 8;
                                    b = 0;
                                }

                            }

                        }
                        else
                        {
                            // A light module only advances the bit position, leaving zeros.
                            for (int m = 0; m < ModuleSize; m++)
                            {
                                k--;
                                if (k == 0)
                                {
                                    ms[pixelcount] = (byte)b;
                                    pixelcount++;
                                    k = 8;
                                    b = 0;
                                }
                            }
                        }
                    }
                    // Flushes a partly filled last byte, whose unused low bits stay zero.
                    if (k != 8)
                    {
                        ms[pixelcount] = (byte)b;
                        pixelcount++;
                    }

                    // Skips the row padding, already zero from the array allocation.
                    pixelcount += a;
                }

            }
            return ms;
        }
        /// <summary>
        /// Find the cordinates and draw the barcode in Matrix
        /// </summary>
        /// <param name="DataToEncode"></param>
        /// <param name="ApplyTilde"></param>
        /// <param name="EncodingMode"></param>
        /// <param name="ErrCorrection"></param>
        /// <param name="VectorType"></param>
        /// <param name="NewLine"></param>
        /// <param name="QuietZone"></param>
        public string EncodeAztec(string DataToEncode, bool ApplyTilde = true, EncodingModes EncodingMode = EncodingModes.Auto, int ErrCorrection = 0, VectorTypes VectorType = VectorTypes.VecEPS, string NewLine = null, int QuietZone = 2, int ModuleSize = 2)
        {
            // Null selects the platform line break.
            if (NewLine == null)
                NewLine = System.Environment.NewLine;
            _newline = NewLine;
            
            // Matrix gets QuietZone light modules on each side.
            _encode(DataToEncode, ApplyTilde, EncodingMode, ErrCorrection, QuietZone);

            System.Text.StringBuilder sb = new System.Text.StringBuilder("");
            string Src = "", Des = "";

            // Each module is drawn as a square of 4 times ModuleSize units, so the default 2 gives
            // 8-unit squares.
            ModuleSize *= 4;

            // Overall width and height in output units.
            Src = (cols * ModuleSize).ToString();
            Des = (rows * ModuleSize).ToString();

            // SVG: a white background rectangle, then one black rectangle per dark module, with y
            // growing downward like the row index.
            if (VectorType == VectorTypes.VecSVG)
            {
                sb.Append("<?xml version='1.0' standalone='no'?>" + _newline);
                sb.Append("<!DOCTYPE svg PUBLIC '-//W3C//DTD SVG 1.1//EN' 'http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd'>" + _newline);
                sb.Append("<svg width='" + Src + "' height='" + Des + "' version='1.1' xmlns='http://www.w3.org/2000/svg'>" + _newline);
                sb.Append("  <g id='aztec'>" + _newline);
                sb.Append("    <g id='background' fill='#ffffff' stroke='#ffffff'>" + _newline);
                sb.Append("      <rect x='0' y='0' width='" + Src + "' height='" + Des + "' />" + _newline);
                sb.Append("    </g>" + _newline);
                sb.Append("    <g id='pattern' fill='#000000' stroke='#000000'>" + _newline);

                for (int Row = 0; Row < rows; Row++)
                {
                    for (int Col = 0; Col < cols; Col++)
                    {
                        if (Matrix[Row][Col] != 0)
                        {
                            // Each dark module gets its own group named by its row and column.
                            sb.Append("    <g id='R" + Row.ToString() + "C" + Col.ToString() + "' >" + _newline);
                            sb.Append("      <rect x='" + (Col * ModuleSize).ToString() + "' y='" + (Row * ModuleSize).ToString() + "' width='" + ModuleSize.ToString() + "' height='" + ModuleSize.ToString() + "' />" + _newline);
                            sb.Append("    </g>" + _newline);
                        }
                    }
                }
                sb.Append("    </g>" + _newline);
                sb.Append("  </g>" + _newline);
                sb.Append("</svg>" + _newline);

            }
            else if (VectorType == VectorTypes.VecEPS)
            {
                // EPS: a prolog defines short operators, a white rectangle covers the bounding
                // box, then each dark module is filled in black.
                sb.Append("%!PS-Adobe-3.0 EPSF-3.0" + _newline);
                sb.Append("%%Creator: MidaDex.com" + _newline);
                sb.Append("%%Title: aztec" + _newline);
                // The creation date comes from the local clock, so identical input gives different
                // text on each run.
                sb.Append("%%CreationDate: " + System.DateTime.Now.ToString("ddd MMM d hh:mm:ss yyyy") + _newline);
                sb.Append("%%BoundingBox: 0 0 " + Src + " " + Des + _newline);
                sb.Append("%%DocumentData: Clean7Bit" + _newline);
                sb.Append("%%EndComments" + _newline);
                sb.Append("%%BeginProlog" + _newline);
                sb.Append("/bd { bind def } bind def" + _newline);
                sb.Append("/incompound false def" + _newline);
                sb.Append("/m { moveto } bd" + _newline);
                sb.Append("/l { lineto } bd" + _newline);
                sb.Append("/*U { /incompound false def f} bd" + _newline);
                sb.Append("/k { setcmykcolor } bd" + _newline);
                sb.Append("/c { curveto } bd" + _newline);
                sb.Append("/F { incompound not {fill} if } bd" + _newline);
                sb.Append("/f { closepath F } bd" + _newline);
                sb.Append("/S { stroke } bd" + _newline);
                sb.Append("/*u { /incompound true def } bd" + _newline);
                sb.Append("/K { k } bd" + _newline);
                sb.Append("%%EndProlog" + _newline);
                sb.Append("%%BeginSetup" + _newline);
                sb.Append("%%EndSetup" + _newline);
                // CMYK with no ink, white, fills the background; m, l and f are the moveto, lineto
                // and close-and-fill operators defined in the prolog.
                sb.Append("0.000 0.000 0.000 0.000 k" + _newline);
                sb.Append("0 0 m" + _newline);
                sb.Append("0 0 l" + _newline);
                sb.Append(Src + " 0 l" + _newline);
                sb.Append(Src + " " + Des + " l" + _newline);
                sb.Append("0 " + Des + " l" + _newline);
                sb.Append("f" + _newline);
                sb.Append("*U" + _newline);
                // PostScript puts the origin at the bottom left, so each module's y is measured
                // down from the top edge y. With 21 rows and ModuleSize 8, y is 168 and row 0
                // spans 168 down to 160.
                int y = rows * ModuleSize;
                sb.Append("0.000 0.000 0.000 1.000 k" + _newline);
                for (int Row = 0; Row < rows; Row++)
                {
                    for (int Col = 0; Col < cols; Col++)
                    {
                        if (Matrix[Row][Col] != 0)
                        {
                            // A square path: start at the top-left corner, then top-right,
                            // bottom-right and bottom-left; f closes and fills it.
                            sb.Append((Col * ModuleSize).ToString() + " " + (y - Row * ModuleSize).ToString() + " m" + _newline);
                            sb.Append((Col * ModuleSize).ToString() + " " + (y - Row * ModuleSize).ToString() + " l" + _newline);
                            sb.Append((Col + 1) * ModuleSize + " " + (y - Row * ModuleSize).ToString() + " l" + _newline);
                            sb.Append((Col + 1) * ModuleSize + " " + (y - (Row + 1) * ModuleSize).ToString() + " l" + _newline);
                            sb.Append((Col * ModuleSize).ToString() + " " + (y - (Row + 1) * ModuleSize).ToString() + " l" + _newline);
                            sb.Append("f" + _newline);
                        }
                    }
                }
                sb.Append("*U" + _newline);
                sb.Append("%%Trailer" + _newline);
                sb.Append("%%EOF" + _newline);
            }
            else if (VectorType == VectorTypes.VecHTML)
            {
                // HTML: a relatively positioned container with zero font size holds one absolutely
                // positioned black div per dark module.
                sb.Append("<div style='font-size:0;background-color:#ffffff;position:relative;width:" + Src + "px;height:" + Des + "px;'>" + _newline);
                for (int Row = 0; Row < rows; Row++)
                {
                    for (int Col = 0; Col < cols; Col++)
                    {
                        if (Matrix[Row][Col] != 0)
                        {
                            sb.Append("<div style='background-color:#000000;width:" + ModuleSize.ToString() + "px;height:" + ModuleSize.ToString() + "px;position:absolute;left:" + (Col * ModuleSize).ToString() + "px;top:" + (Row * ModuleSize).ToString() + "px;'>&nbsp;</div>" + _newline);
                        }
                    }
                }
                sb.Append("</div>" + _newline);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Find the cordinates and draw the barcode in Matrix
        /// </summary>
        /// <param name="DataToEncode"></param>
        /// <param name="ApplyTilde"></param>
        /// <param name="EncMode"></param>
        /// <param name="ErrCorrection"></param>
        /// <param name="OutputType"></param>
        /// <param name="NewLine"></param>
        public string EncodeAztec(string DataToEncode, bool ApplyTilde = true, EncodingModes EncMode = EncodingModes.Auto, int ErrCorrection = 0, OutputTypes OutputType = OutputTypes.IDA2DFont, string NewLine = null)
        {
            if (NewLine == null)
                NewLine = System.Environment.NewLine;
            _newline = NewLine;
            // No quiet zone, so the letters cover only the symbol itself.
            _encode(DataToEncode, ApplyTilde, EncMode, ErrCorrection, 0);

            // Empty input or a failed encode leaves no modules to output.
            if (rows == 0 && cols == 0)
                return "";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Each output line stands for four module rows. Per column the four modules form a
            // number, top row weighted 8 down to the bottom row 1, and the letter is 'A' plus 15
            // minus that number: all dark gives A, all light P. For example dark, light, dark,
            // light is 10, giving F.
            for (int row = 0; row < rows; row += 4)
            {
                // Each line is framed by a space at both ends.
                sb.Append(" ");
                for (int col = 0; col < cols; col++)
                {
                    // Rows past the symbol count as light: when row + 2 reaches rows only the
                    // first two rows are tested. Row + 1 and row + 3 can equal rows, which stays
                    // in range because Matrix has one extra all-zero row.
                    if (Matrix[row][col] != 0)
                    {
                        if (Matrix[row + 1][col] != 0)
                        {
                            if (row + 2 >= rows)
                                sb.Append("D");
                            else if (Matrix[row + 2][col] != 0)
                            {
                                if (Matrix[row + 3][col] != 0)
                                    sb.Append("A");
                                else
                                    sb.Append("B");
                            }
                            else if (Matrix[row + 3][col] != 0)
                                sb.Append("C");
                            else
                                sb.Append("D");
                        }
                        else if (row + 2 >= rows)
                            sb.Append("H");
                        else if (Matrix[row + 2][col] != 0)
                        {
                            if (Matrix[row + 3][col] != 0)
                                sb.Append("E");
                            else
                                sb.Append("F");
                        }
                        else if (Matrix[row + 3][col] != 0)
                            sb.Append("G");
                        else
                            sb.Append("H");
                    }
                    else if (Matrix[row + 1][col] != 0)
                    {
                        if (row + 2 >= rows)
                            sb.Append("L");
                        else if (Matrix[row + 2][col] != 0)
                        {
                            if (Matrix[row + 3][col] != 0)
                                sb.Append("I");
                            else
                                sb.Append("J");
                        }
                        else if (Matrix[row + 3][col] != 0)
                            sb.Append("K");
                        else
                            sb.Append("L");
                    }
                    else if (row + 2 >= rows)
                        sb.Append("P");
                    else if (Matrix[row + 2][col] != 0)
                    {
                        if (Matrix[row + 3][col] != 0)
                            sb.Append("M");
                        else
                            sb.Append("N");
                    }
                    else if (Matrix[row + 3][col] != 0)
                        sb.Append("O");
                    else
                        sb.Append("P");
                }
                sb.Append(" ");
                sb.Append(_newline);
            }

            // The monospace form turns the letters into block characters.
            if (OutputType == OutputTypes.IDAMonospaceFont)
                return GenerateNative(sb.ToString(), true, _newline);

            return sb.ToString();
        }

        /// <summary>
        /// Convert the font-encoded rows into block characters
        /// </summary>
        /// <param name="CompleteBarcodeString"></param>
        /// <param name="monospaced"></param>
        /// <param name="NewLine"></param>
        private string GenerateNative(string CompleteBarcodeString, bool monospaced, string NewLine)
        {
            string Blank = null;
            string Lower = null;
            string Upper = null;
            string Full = null;
            // Blank is a space when monospaced, otherwise a light shade character.
            if (monospaced)
            {
                Blank = ' '.ToString();
            }
            else
            {
                Blank = '░'.ToString();
            }
            // Each letter becomes one character on each of two text lines: the first shows module
            // rows 0 and 1 of its group, the second rows 2 and 3.
            Lower = '▄'.ToString();
            Upper = '▀'.ToString();
            Full = '█'.ToString();

            // Both lines start as null; concatenating null with a string gives the string, so the
            // first append needs no special case.
            string FirstLine = null;
            string SecondLine = null;
            string BarcodeString = "";
            string Letter = null;
            // Line breaks become '*' so each can be matched as a single character; any other
            // character, the framing spaces included, matches no branch and is dropped.
            CompleteBarcodeString = CompleteBarcodeString.Replace(_newline, "*");

            for (int i = 0; i < CompleteBarcodeString.Length; i++)
            {
                Letter = CompleteBarcodeString.Substring(i, 1);
                
                // The upper block means the top module of a pair is dark, and the lower block
                // means the bottom one is. A full block means both, and Blank means neither.
                if (Letter == "A")
                {
                    FirstLine += Full;
                    SecondLine += Full;
                }
                else if (Letter == "B")
                {
                    FirstLine += Full;
                    SecondLine += Upper;
                }
                else if (Letter == "C")
                {
                    FirstLine += Full;
                    SecondLine += Lower;
                }
                else if (Letter == "D")
                {
                    FirstLine += Full;
                    SecondLine += Blank;
                }
                else if (Letter == "E")
                {
                    FirstLine += Upper;
                    SecondLine += Full;
                }
                else if (Letter == "F")
                {
                    FirstLine += Upper;
                    SecondLine += Upper;
                }
                else if (Letter == "G")
                {
                    FirstLine += Upper;
                    SecondLine += Lower;
                }
                else if (Letter == "H")
                {
                    FirstLine += Upper;
                    SecondLine += Blank;
                }
                else if (Letter == "I")
                {
                    FirstLine += Lower;
                    SecondLine += Full;
                }
                else if (Letter == "J")
                {
                    FirstLine += Lower;
                    SecondLine += Upper;
                }
                else if (Letter == "K")
                {
                    FirstLine += Lower;
                    SecondLine += Lower;
                }
                else if (Letter == "L")
                {
                    FirstLine += Lower;
                    SecondLine += Blank;
                }
                else if (Letter == "M")
                {
                    FirstLine += Blank;
                    SecondLine += Full;
                }
                else if (Letter == "N")
                {
                    FirstLine += Blank;
                    SecondLine += Upper;
                }
                else if (Letter == "O")
                {
                    FirstLine += Blank;
                    SecondLine += Lower;
                }
                else if (Letter == "P")
                {
                    FirstLine += Blank;
                    SecondLine += Blank;
                }
                else if (Letter == "*")
                {
                    // Text is emitted only at a '*', so the input must end with a line break, as
                    // the font overload's text does.
                    BarcodeString = BarcodeString + FirstLine + NewLine;
                    BarcodeString = BarcodeString + SecondLine + NewLine;
                    FirstLine = "";
                    SecondLine = "";
                }

            }
            return BarcodeString;
        }
        /// <summary>
        /// Expands tilde escapes in one pass into buf: ~m, ~f and ~i with two digits append a check
        /// character computed over characters already written, ~~ gives one tilde, ~1 and ~2 give
        /// character 29 except at the very start, and ~dNNN gives the character with code NNN. A
        /// tilde that starts no recognised escape is kept as it is.
        /// </summary>
        private string ProcessTilde(string UserDataToEncode)
        {
            string data = UserDataToEncode;

            StringBuilder buf = new StringBuilder();
            int l = data.Length;
            int ch;
            int len;
            string num;

            int itotal, icheck, ii;
            string bufsub = "";

            int c;

            // Positions in this string are the values for the ~f check: digits 0 to 9, letters 10
            // to 35, then seven symbols, 43 in all.
            string SET = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";
            int total = 0;
            int x;

            int i = 0;
            int gtin_product = 0;
            int gtin_total = 0;

            for (int i1 = 0; i1 < l; i1++)
            {
                ch = data[i1];
                if (ch == 126)
                {
                    // Check for '~m03'
                    if (i1 < l - 3)
                    {
                        // Needs three characters after the tilde: the letter, then two digits
                        // giving how many qualifying characters, counted back from the end of buf,
                        // the check covers.
                        if (data[i1 + 1] == 'm' || data[i1 + 1] == 'f' || data[i1 + 1] == 'i')
                        {
                            if (data[i1 + 2] >= 48 && data[i1 + 2] <= 57 && data[i1 + 3] >= 48 && data[i1 + 3] <= 57)
                            {
                                // For example ~m03 after '12345' covers '345'.
                                len = int.Parse(SafeSubstring(data, i1 + 2, 2)); // Length of data to check
                                i = buf.Length;
                                if (data[i1 + 1] == 'm')
                                {

                                    //special code for Modulo 10 to sum up numbers
                                    x = 0;
                                    num = "";
                                    // Walks buf backward gathering up to len digits and skipping
                                    // other characters; fewer are used when buf holds fewer.
                                    for (int i2 = i - 1; i2 >= 0; i2--)
                                    {
                                        if (buf[i2] >= 48 && buf[i2] <= 57)
                                        {
                                            num = buf[i2] + num;
                                            x += 1;
                                        }
                                        if (x == len)
                                        {
                                            break;
                                        }
                                    }
                                    bufsub = "";
                                    for (int i2 = 0; i2 < num.Length; i2++)
                                    {
                                        ii = num[i2];
                                        if ((ii > 47) && (ii < 58))
                                        {
                                            bufsub += num[i2];
                                        }
                                    }

                                    // Weights alternate 3 and 1, starting with 3 on the rightmost
                                    // digit. For '123': 3*3 + 2*1 + 1*3 = 14, remainder 4, check
                                    // digit 6.
                                    icheck = 3;
                                    itotal = 0;

                                    for (int i2 = bufsub.Length - 1; i2 >= 0; i2--)
                                    {
                                        itotal += (bufsub[i2] - 48) * icheck;
                                        icheck = 4 - icheck;
                                    }
                                    // The check digit brings the weighted sum up to a multiple of
                                    // 10; a remainder of 0 gives '0'.
                                    c = itotal % 10;
                                    if (c == 0)
                                    {
                                        buf.Append('0');
                                    }
                                    else
                                    {
                                        buf.Append((char)(10 - c + 48));
                                    }


                                }
                                else if (data[i1 + 1] == 'f')
                                {
                                    // Gathers up to len characters found in SET, backward from the
                                    // end of buf.
                                    x = 0;
                                    num = "";
                                    for (int i2 = i - 1; i2 >= 0; i2--)
                                    {
                                        if (SET.IndexOf(buf[i2]) != -1)
                                        {
                                            num = buf[i2] + num;
                                            x += 1;
                                        }
                                        if (x == len)
                                        {
                                            break;
                                        }
                                    }
                                    // The sum of SET positions modulo 43 picks the check
                                    // character. For 'AB': 10 + 11 = 21, appended as 'L'.
                                    total = 0;
                                    for (int i2 = 0; i2 < num.Length; i2++)
                                    {
                                        total += SET.IndexOf(num[i2]);
                                    }
                                    total %= 43;
                                    buf.Append(SET[total]);
                                }
                                else if (data[i1 + 1] == 'i')
                                {
                                    // Gathers up to len digits and upper-case letters.
                                    x = 0;
                                    num = "";
                                    for (int i2 = i - 1; i2 >= 0; i2--)
                                    {
                                        ii = buf[i2];
                                        if ((ii > 47 && ii < 58) || (ii > 64 && ii < 91))
                                        {
                                            num = buf[i2] + num;
                                            x += 1;
                                        }
                                        if (x == len)
                                        {
                                            break;
                                        }

                                    }

                                    // Digits count 0 to 9 and letters 10 to 35; each step adds the
                                    // value and doubles modulo 37. For 'A': (0 + 10) * 2 % 37 =
                                    // 20, then (38 - 20) % 37 = 18, appended as 'I'. A result of
                                    // 36 appends '*'.
                                    gtin_total = 0;
                                    for (int i2 = 0; i2 < num.Length; i2++)
                                    {
                                        ii = num[i2];
                                        if ((ii > 47 && ii < 58))
                                        {
                                            gtin_product = ii - 48;
                                        }
                                        if ((ii > 64 && ii < 91))
                                        {
                                            gtin_product = ii - 55;
                                        }
                                        gtin_total = (gtin_total + gtin_product) * 2 % 37;
                                    }
                                    c = (38 - gtin_total) % 37;
                                    if (c < 10)
                                    {
                                        buf.Append((char)(c + 48));
                                    }
                                    if (c < 36 && c > 9)
                                    {
                                        buf.Append((char)(c + 55));
                                    }
                                    if (c == 36)
                                    {
                                        buf.Append('*');
                                    }
                                }
                                // Together with the loop step this skips the tilde, the letter and
                                // both digits.
                                i1 += 3;
                                continue;
                            }
                        }
                    }

                    // Two-character escapes need one more character after the tilde; a trailing
                    // tilde is kept.
                    if (i1 < l - 1)
                    {
                        int ch2 = data[i1 + 1];
                        if (ch2 == 126)
                        {
                            buf.Append("~");
                            i1++;
                        }
                        else if (ch2 == 49 && i1 == 0)
                        {
                            // A leading ~1 is dropped.
                            i1++;
                        }
                        else if (ch2 == 49 && i1 > 0)
                        {
                            // Anywhere else ~1 becomes character 29.
                            buf.Append((char)29);
                            i1++;
                        }
                        else if (ch2 == 50 && i1 == 0)
                        {
                            // A leading ~2 is dropped, and when '(' follows, everything up to the
                            // closing ')' is skipped too; the loop step then passes the ')'.
                            i1++;

                            // look for (10), (21) etc
                            if (i1 < l - 1)
                            {
                                if (data[i1 + 1] == '(')
                                {
                                    i1 += 2;
                                    // Retrieve the CI
                                    string sCI = "";
                                    while (i1 < l && data[i1] != ')')
                                    {
                                        char sChar = data[i1];
                                        if (sChar >= 48 && sChar <= 57)
                                        {
                                            sCI += sChar.ToString();
                                        }
                                        i1 += 1;
                                    }
                                }
                            }
                        }

                        else if (ch2 == 50 && i1 > 0)
                        {
                            // Anywhere else ~2 becomes character 29.
                            buf.Append((char)29);
                            i1++;
                        }
                        else if (ch2 == 100 && i1 < l - 4)
                        {
                            // ~d needs 'd' plus three digits. For example ~d065 appends 'A';
                            // values above 255 are capped at 255. When the three characters do not
                            // parse, only the tilde is appended and the rest is read as ordinary
                            // text.
                            string c1 = data.Substring(i1 + 2, 3);

                            try
                            {
                                int cNum = int.Parse(c1);
                                if (cNum > 255)
                                    cNum = 255;
                                buf.Append((char)cNum);
                                i1 += 4;
                            }
                            catch
                            {
                                buf.Append((char)ch);
                            }
                        }
                        else
                        {
                            buf.Append((char)ch);
                        }
                    }
                    else
                    {
                        buf.Append((char)ch);
                    }
                }
                else
                {


                    buf.Append((char)ch);
                }


            }
            return buf.ToString();
        }
        /// <summary>
        /// Handles only the ~dNNN escape, building the result by string concatenation; a tilde
        /// followed by anything but 'd' is copied with the tilde.
        /// </summary>
        private string ProcessTilde2(string UserDataToEncode)
        {

            int i;
            int c = 0;
            int L = UserDataToEncode.Length;
            string InputStr = "";
            // Handle ~ commands
            for (i = 0; i < L; i++) // for each char.
            {
                c = UserDataToEncode[i];
                if (c == 126) // C is tilde.
                {
                    try
                    {
                        // A tilde at the very end makes this read throw IndexOutOfRangeException,
                        // which the catch below handles.
                        char p = UserDataToEncode[i + 1];
                        if (c == 126 && p == 'd')  // starts ~d 126 129
                        {
                            // Substring throws when fewer than three characters follow, and
                            // int.Parse when they are not a number; both exceptions also go to the
                            // catch.
                            string c1 = UserDataToEncode.Substring(i + 2, 3);
                            int cNum = int.Parse(c1);
                            if (cNum > 255)
                                cNum = 255;
                            InputStr += ((char)cNum).ToString();
                            // Together with the loop step this skips 'd' and the three digits.
                            i += 4;
                        }
                        else
                        {
                            InputStr += ((char)c).ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.Equals("Index was outside the bounds of the array."))
                            InputStr += ((char)c).ToString();
                    }

                }
                else
                {
                    InputStr += ((char)c).ToString();
                }
            }
            return InputStr;
        }
        #endregion

        #region Private Sub Routines
        /// <summary>
        /// Turns the input into Matrix: rewrites the text for the mode, stores the clamped error
        /// level, clears the work buffers, then encodes and plots with a quiet zone.
        /// </summary>
        internal void _encode(string DataToEncode, bool ApplyTilde, EncodingModes EncMode = EncodingModes.Auto, int ErrCorrection=0, int QuietZone=0)
        {
            // Empty input returns before Matrix is rebuilt, so Matrix keeps what the previous call
            // left; with rows and cols 0 the overloads read none of it.
            if (DataToEncode == "")
            {
                rows = cols = 0;
                return;
            }

            int[][] BitmapToDraw;
            int row;
            // In Byte and Auto modes, text is first rewritten as UTF-8, one char per byte
            // value. Any non-ASCII character forces Byte mode, so those byte values are not mapped
            // into text sets.
            if (EncMode == EncodingModes.Byte || EncMode == EncodingModes.Auto)
            {
                int i;
                long unic;
                string temp = "";
                for (i = 0; i < DataToEncode.Length; i++)
                {
                    // Character values are written as UTF-8, one char per byte. For 'é' (233): 233
                    // / 64 | 192 = 0xC3 and 233 & 63 | 128 = 0xA9. Values from 2048 up take three
                    // bytes from their 4-, 6- and 6-bit groups.
                    unic = Convert.ToInt32(DataToEncode[i]);
                    if (unic <= 127L)
                        temp += DataToEncode[i].ToString();
                    else if (unic <= 0x7FFL) //2047
                    {
                        temp += ((char)((unic / 64) | 192)).ToString();
                        temp += ((char)((unic & 63) | 128)).ToString();
                        EncMode = EncodingModes.Byte;
                    }
                    else
                    {
                        temp += ((char)(((unic / 4096) & 15) | 224)).ToString();
                        temp += ((char)(((unic / 64) & 63) | 128)).ToString();
                        temp += ((char)((unic & 63) | 128)).ToString();
                        EncMode = EncodingModes.Byte;
                    }

                }
                DataToEncode = temp;
            }
            // Member() reads the mode, which the UTF-8 pass may have switched to Byte.
            encodingMode = EncMode;
            // Tilde escapes run after the UTF-8 pass, so ~dNNN yields one byte value that is not
            // split again.
            if (ApplyTilde)
                DataToEncode = ProcessTilde(DataToEncode);
            // Numeric keeps only digits, and Text keeps printable ASCII, tab and carriage return;
            // everything else is removed.
            if (EncMode == EncodingModes.Numeric)
                DataToEncode = getNumericData(DataToEncode);
            else if (EncMode == EncodingModes.Text)
                DataToEncode = getAlphaNumericData(DataToEncode);
            // Clamped to 0..99, so FindSize's explicit size codes from 100 up are not reached from
            // here.
            if (ErrCorrection <= 0)
                ecLevel = 0;
            else if (ErrCorrection > 99)
                ecLevel = 99;
            else
                ecLevel = ErrCorrection;
            // Work buffers are cleared so nothing from an earlier call carries into this one.
            BitmapToDraw = new int[0][];
            row = 0;
            for (row = 0; row < bpat.Length; row++)
                bpat[row] = '\0';
            for (row = 0; row < word.Length; row++)
                word[row] = 0;
            for (row = 0; row < len.Length; row++)
                len[row] = 0;
            for (row = 0; row < flen.Length; row++)
                flen[row] = 0;
            for (row = 0; row < ndat.Length; row++)
                ndat[row] = 0;
            for (row = 0; row < fndat.Length; row++)
                fndat[row] = 0;
            for (row = 0; row < pat.Length; row++)
                pat[row] = "";
            for (row = 0; row < fpat.Length; row++)
                fpat[row] = "";
            for (row = 0; row < log.Length; row++)
                log[row] = 0;
            for (row = 0; row < alog.Length; row++)
                alog[row] = 0;
            rows = 0;
            cols = 0;

            if (DataToEncode.Length > 0)
            {
                try
                {
                    // Input past 2750 characters is cut off.
                    dataToEncode = SafeSubstring(DataToEncode, 0, 2750);
                    // Encoding sets rows and cols for the bare symbol and returns its modules
                    // packed eight per byte.
                    int[] bitmap = Encoding();
                    // The target grid is larger by QuietZone on every side; fresh arrays start all
                    // light.
                    BitmapToDraw = new int[rows + (2 * QuietZone)][];
                    for (int i = 0; i < (rows + (2 * QuietZone)); i++)
                        BitmapToDraw[i] = new int[cols + (2 * QuietZone)];

                    BitmapToDraw = PlotSymbol(BitmapToDraw, bitmap, QuietZone);

                }
                catch
                {
                    // Any exception, including reading an empty bitmap when no size fits, leaves
                    // no symbol.
                    BitmapToDraw = new int[0][];
                    rows = cols = 0;
                }
            }
            // The quiet zone is added after the catch, so a failed encode yields an all-light
            // square 2 * QuietZone wide.
            rows += 2 * QuietZone;
            cols += 2 * QuietZone;

            // One row more than needed: the font overload reads ahead in groups of four rows, and
            // this trailing zero row keeps those reads in range.
            Matrix = new int[rows + 1][];
            for (row = 0; row < rows + 1; row++)
            {
                Matrix[row] = new int[cols];
            }
            // Copies row references from BitmapToDraw; the extra last row stays all zero.
            BitmapToDraw.CopyTo(Matrix, 0);
        }



        /// <summary>
        /// Extends the pattern of set src with a latch to set des: the pending count of src is
        /// written out as decimal digits, then the latch letters from up[src][des]. Letters name
        /// the set latched to: U upper, L lower, M mixed, P punctuation, D digit, B byte. For
        /// example lower has no direct latch to upper, so the letters are MU.
        /// </summary>
        private void SwitchSets(int src, int des)
        {
            string[][] up = {
            new string[]{"", "L", "M", "MP", "D", "B"},
            new string[]{"MU", "", "M", "MP", "D", "B"},
            new string[]{"U", "L", "", "P", "UD", "B"},
            new string[]{"U", "UL", "UM", "", "UD", "UB"},
            new string[]{"U", "UL", "UM", "UMP", "", "UB"},
            new string[]{"U", "L", "M", "P", "D", ""}};
            pat[des] = pat[src];

            if (ndat[src] != 0)
            {
                string s3 = ndat[src].ToString();
                pat[des] = (pat[des] + s3);
            }
            pat[des] = (pat[des] + up[src][des]);
            ndat[des] = 0;
        }
        /// <summary>
        /// Prices the current character in set cset through a one-character shift instead: the
        /// next-step pattern is the current pattern, its pending count and shift letter s (u upper,
        /// p punctuation), at len plus v bits. The pending count restarts at 0 because HLEncode
        /// takes exactly one character after a shift letter.
        /// </summary>
        private void SwitchShift(int cset, string s, int v)
        {
            fpat[cset] = pat[cset];
            if (ndat[cset] != 0)
            {
                string s3 = ndat[cset].ToString();
                fpat[cset] = (fpat[cset] + s3);
            }
            fpat[cset] = fpat[cset] + s;
            fndat[cset] = 0;
            flen[cset] = len[cset] + v;
        }
        /// <summary>
        /// Returns the next input symbol, taking the header in sah first and then dataToEncode. The
        /// pairs CR LF, '. ', ', ' and ': ' come back as single symbols 256 to 259, and 260 stands
        /// for a flag sequence. Returns -1 at the end of input and a negative value for a bad
        /// escape.
        /// </summary>
        private int NextC()
        {
            int c = 0;
            // sah ends at its first null character; after that, reading moves on to the input.
            if (sah[xsa] != 0)
            {
                c = sah[xsa++];
                // Each pair check looks at the character after the one just read, and a match
                // consumes it.
                if (c == '\u000d' && sah[xsa] == '\u000a')
                {
                    c = 256;
                    xsa += 1;
                }

                if (c == 46 && sah[xsa] == 32)
                {
                    c = 257;
                    xsa += 1;
                }

                if (c == ',' && sah[xsa] == 32)
                {
                    c = 258;
                    xsa += 1;
                }

                if (c == ':' && sah[xsa] == 32)
                {
                    c = 259;
                    xsa += 1;
                }

                // Escape rules: ESC ESC yields one ESC; ESC 0, and ESC n followed by n digits for
                // n 1 to 6, yield 260 and leave the digit at the read position for the caller to
                // read next; anything else is an error.
                if (flags == 1 && c == 27)
                {
                    switch (dataToEncode[xin])
                    {
                        case (char)27:
                            xin += 1;
                            break;

                        case '0':
                            c = 260;
                            break;

                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':

                            // Checks that the n characters after the digit are all digits: a
                            // non-digit sets c to 10, which ends the loop, so c below 10
                            // afterwards means success.
                            for (c = 1; c <= dataToEncode[xin] - 48; c++)
                            {
                                if (dataToEncode[xin + c] < 48 || dataToEncode[xin + c] > 57)
                                    c = 10;
                            }
                            if (c < 10)
                            {
                                c = 260;
                                break;
                            }
                            c = -1;
                            break;

                        default:
                            c = -1;
                            break;
                    }
                }
            }
            else if (xin < dataToEncode.Length)
            {
                c = dataToEncode[xin++];
                // The last character comes back as it is, since no pair can follow it.
                if (xin >= dataToEncode.Length)
                {
                    return c;
                }
                if (c == '\r' && dataToEncode[xin] == '\n')
                {
                    c = 256;
                    xin += 1;
                }
                if (c == 46 && dataToEncode[xin] == 32)
                {
                    c = 257;
                    xin += 1;
                }
                if (c == ',' && dataToEncode[xin] == 32)
                {
                    c = 258;
                    xin += 1;
                }
                if (c == ':' && dataToEncode[xin] == 32)
                {
                    c = 259;
                    xin += 1;
                }
                // Same escape rules for the input, but an error returns -2 so BestPattern can tell
                // it apart from the end of input.
                if (flags != 0 && c == 27)
                {
                    switch (dataToEncode[xin])
                    {
                        case (char)27:
                            xin += 1;
                            break;
                        case '0':
                            c = 260;
                            break;
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                            for (c = 1; c <= dataToEncode[xin] - 48; c++)
                            {
                                if (dataToEncode[xin + c] < 48 || dataToEncode[xin + c] > 57)
                                    c = 10;
                            }
                            if (c < 10)
                            {
                                c = 260;
                                break;
                            }
                            c = -2;
                            break;
                        default:
                            c = -2;
                            break;

                    }

                }
            }
            else
                c = -1;
            return c;
        }
        /// <summary>
        /// Returns 1 plus the code of character c in set sett, or 0 when the set cannot hold it.
        /// 257 marks a flag sequence. Larger values hold two codes: the low bits give the first
        /// code plus 1 and value &gt;&gt; 8 the second plus 1, and MStuff writes both. For example
        /// in set 0, 'A' (65) returns 3, written as code 2.
        /// </summary>
        private int Member(int c, int sett)
        {
            // Byte mode allows only the byte set, Numeric only the digit set, and Text every set
            // but byte.
            if (encodingMode == EncodingModes.Byte && sett != 5)
                return 0;
            if (encodingMode == EncodingModes.Numeric && sett != 4)
                return 0;

            if (encodingMode == EncodingModes.Text && sett == 5)
                return 0;

            switch (sett)
            {
                // Upper: space is code 1, A to Z codes 2 to 27.
                case 0:
                    if (c == 32)
                        return 2;
                    if (c >= 65 && c <= 90)
                        return c - 65 + 3;
                    break;
                // Lower: space is code 1, a to z codes 2 to 27.
                case 1:
                    if (c == 32)
                        return 2;
                    if (c >= 97 && c <= 122)
                        return c - 97 + 3;
                    break;
                // Mixed: control characters 1 to 13 and 27 to 31 and some symbols. A CR LF pair
                // returns 3087 = 12 * 256 + 15, written as code 14 (CR) then code 11 (LF).
                case 2:
                    if (c == 32)
                        return 2;
                    if (c >= 1 && c <= 13)
                        return c - 1 + 3;
                    if (c >= 27 && c <= 31)
                        return c - 27 + 16;
                    if (c == 64)
                        return 21;
                    if (c == 92)
                        return 22;
                    if (c >= 94 && c <= 96)
                        return c - 94 + 23;
                    if (c == 124)
                        return 26;
                    if (c == 126)
                        return 27;
                    if (c == 127)
                        return 28;
                    if (c == 256)
                        return 3087;
                    break;
                // Punctuation: 260 returns the flag marker 257, written as code 0; CR is code 1
                // and the pair symbols 256 to 259 codes 2 to 5.
                case 3:
                    if (c == 260)
                        return 257;
                    if (c == 13)
                        return 2;
                    if (c >= 256 && c <= 259)
                        return c - 256 + 3;
                    if (c >= 33 && c <= 47)
                        return c - 33 + 7;
                    if (c >= 58 && c <= 63)
                        return c - 58 + 22;
                    if (c == 91)
                        return 28;
                    if (c == 93)
                        return 29;
                    if (c == 123)
                        return 30;
                    if (c == 125)
                        return 31;
                    break;
                // Digit: space 1, digits 2 to 11, comma 12, period 13. '. ' returns 526 = 2 * 256
                // + 14, written as 13 then 1; ', ' likewise gives 12 then 1.
                case 4:
                    if (c == 32)
                        return 2;
                    if (c >= 48 && c <= 57)
                        return c - 48 + 3;
                    if (c == 44)
                        return 13;
                    if (c == 46)
                        return 14;
                    if (c == 257)
                        return 526;
                    if (c == 258)
                        return 525;
                    break;
                // Byte: any value below 256 is its own byte plus 1; pair symbols split back into
                // their two bytes, for example 2830 = 11 * 256 + 14 gives 13 then 10.
                case 5:
                    if (c < 256)
                        return c + 1;
                    if (c == 256)
                        return 2830;
                    if (c == 257)
                        return 8495;
                    if (c == 258)
                        return 8493;
                    if (c == 259)
                        return 8507;
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Finds the cheapest bit cost of writing the input from xin with the five sets plus byte
        /// runs, stopping at end of input or once the best cost reaches max. Each step first
        /// relaxes latches between sets, then adds the character's cost in every set that holds it,
        /// then tries one-character shifts, keeping the cheapest pattern per ending set. On success
        /// it stores the best pattern in bpat and its bit count in ndata, rewinds xin and returns
        /// 1; otherwise it returns 0.
        /// </summary>
        private int BestPattern(int max)
        {
            int c, d, sett = 0;
            // Bits to move from the row set to the column set: a latch is 5 bits, 4 from the digit
            // set, two latches cost their sum, and entering the byte set adds the 5-bit count.
            // Leaving the byte set costs 0 because the run ends by itself.
            int[][] cost ={
            new int[]{0, 5, 5, 10, 5, 10},
            new int[]{10, 0, 5, 10, 5, 10},
            new int[]{5, 5, 0, 5, 10, 10},
            new int[]{5, 10, 10, 0, 10, 15},
            new int[]{4, 9, 9, 14, 0, 14},
            new int[]{0, 0, 0, 0, 0, 0}};

            // Bits per character code in each set.
            int[] nbits ={
            5,
            5,
            5,
            5,
            4,
            8};
            int oin;
            string s;

            // Start position, restored at the end so HLEncode rereads the same input.
            oin = xin;
            xsa = 0;
            for (c = 0; c < 6; c++)
            {
                // 30000 marks a set as unreachable; encoding starts in upper at cost 0.
                len[c] = 30000;
                pat[c] = "";
                fpat[c] = "";
                ndat[c] = 0;
            }
            len[0] = 0;
            backto = 1;
            c = 0;
            // c is the cheapest set after each step. The cost test comes before NextC, so no
            // character is taken once the budget is reached.
            while (len[c] < max && ((sett = NextC()) >= 0))
            {
                // A byte run can end by returning to backto at no cost.
                if (len[5] < len[backto])
                {
                    SwitchSets(5, backto);
                    len[backto] = len[5] + cost[5][backto];
                }
                // Latches from each non-byte set to every set. Reaching the byte set records where
                // the run returns: upper, lower and mixed return to themselves, punctuation and
                // digit to upper.
                for (c = 0; c < 5; c++)
                {
                    for (d = 0; d < 6; d++)
                    {
                        if (len[d] > len[c] + cost[c][d])
                        {
                            SwitchSets(c, d);
                            len[d] = len[c] + cost[c][d];
                            if (d == 5)
                            {
                                if (c <= 2)
                                {
                                    backto = c;
                                }
                                else
                                {
                                    backto = 0;
                                }
                            }
                        }
                    }
                }
                // flen starts unreachable; sets that cannot hold this character stay that way.
                for (int i = 0; i < 6; i++)
                    flen[i] = 30000;

                int m = 0;

                for (int i = 0; i < 6; i++)
                {
                    // Adding the character in set i: one more pending code and nbits[i] bits. In
                    // the byte set the 32nd byte adds 11 bits, the cost of the long length form
                    // HLEncode uses from 32 up.
                    if ((d = Member(sett, i)) != 0)
                    {

                        fpat[i] = pat[i];
                        fndat[i] = ndat[i] + 1;
                        flen[i] = len[i] + nbits[i];
                        if (i == 5 && fndat[5] == 32)
                            flen[5] += 11;
                        // Flag sequence: 3 bits for its digit, then 4 bits per following digit,
                        // whose characters NextC consumes here. For ESC 2 plus two digits the
                        // punctuation cost grows by 5 + 3 + 8 bits. m keeps the extra bits for the
                        // punctuation shift prices below.
                        if (d == 257)
                        {
                            flen[i] += m = 3;
                            d = NextC();
                            if (d > 48 && d < 56)
                            {
                                for (; d > 48; d--)
                                {
                                    flen[i] += 4;
                                    m += 4;
                                    NextC();
                                }
                            }
                        }
                        else if (d > 257)
                        {
                            flen[i] += nbits[i];
                            fndat[i] += 1;
                            if (i == 5 && fndat[5] == 32)
                                flen[5] += 11;
                        }
                    }
                }
                // A character in upper can be shifted into from lower (5-bit shift plus 5-bit
                // code) or digit (4 plus 5), replacing the next-step entry when cheaper.
                if (Member(sett, 0) != 0)
                {
                    if (flen[1] > len[1] + 10)
                        SwitchShift(1, "u", 10);
                    if (flen[4] > len[4] + 9)
                        SwitchShift(4, "u", 9);
                }
                // Punctuation can be shifted into from upper, lower, mixed or digit, plus the flag
                // bits m.
                if ((d = Member(sett, 3)) != 0)
                {
                    for (c = 0; c < 3; c++)
                    {
                        if (flen[c] > len[c] + 10 + m)
                            SwitchShift(c, "p", 10 + m);
                    }
                    if (flen[4] > len[4] + 9 + m)
                        SwitchShift(4, "p", 9 + m);
                }

                // Commits the step and picks c as the cheapest set.
                c = 0;
                for (d = 0; d < 6; d++)
                {
                    len[d] = flen[d];
                    if (len[d] < len[c])
                        c = d;
                    ndat[d] = fndat[d];
                    pat[d] = fpat[d];
                    // bpat holds 2048 characters, so a longer pattern abandons the search.
                    if (pat[d].Length > 2044)
                        return 0;
                }
            }
            // -2 means a bad escape in the input.
            if (sett == -2)
                c = 0;
            else
            {
                // The pending count of the winning set closes the pattern.
                if (ndat[c] != 0)
                {
                    s = ndat[c].ToString();
                    pat[c] = (pat[c] + s);
                }
                char[] cpat = pat[c].ToCharArray();
                for (int i = 0; i < bpat.Length; i++)
                    bpat[i] = '\0';
                cpat.CopyTo(bpat, 0);
                ndata = len[c];
                xin = oin;
                c = 1;
            }
            return c;
        }
        /// <summary>
        /// Rounds a bit count down to whole codewords, whose size depends on the total: 6 bits up
        /// to 382, 8 up to 2046, 10 up to 10234, else 12. For example 104 uses 6-bit words and
        /// gives 102.
        /// </summary>
        private static int BitCapacity(int nbits)
        {
            int c;
            if (nbits <= 382)
                c = 6;
            else if (nbits <= 2046)
                c = 8;
            else if (nbits <= 10234)
                c = 10;
            else
                c = 12;
            nbits -= nbits % c;
            return nbits;
        }
        /// <summary>
        /// Picks compact or full form, the layer count and the capacity in bits (nwords) for ndata
        /// bits, then sets rows, cols and the center. Returns the byte size of the packed bitmap,
        /// or 0 when nothing fits.
        /// </summary>
        private int FindSize()
        {
            if (numOfSymbols > 1)
            {
                // With several symbols ndata becomes one symbol's share plus 20 bits, plus 10 and
                // 5 per character of msgApp when it is set; symmax is that total less 10.
                ndata = (ndata / numOfSymbols) + 20;
                if (msgApp.Length != 0)
                {
                    ndata += 10 + (5 * msgApp.Length);
                }
                symmax = ndata - 10;
            }
            core = nlayers = nwords = 0;
            int n;

            if (ecLevel < 100)
            {

                // Bits needed with checks. Level 0 takes ndata plus 18 over 0.77. Other levels add
                // check bits so they make ecLevel percent of the total, rounded up: ndata 100 at
                // level 23 gives 100 + (2300 + 76) / 77 = 130.
                if (ecLevel == 0)
                    n = (int)(((ndata + 18) / 0.77));
                else
                    n = ndata + (((ecLevel * ndata) + 99 - ecLevel) / (100 - ecLevel));
                // Compact form when the reader flag is off, data is at most 512 bits and the total
                // at most 608, or whenever the total is at most 102.
                if ((readerIni == false && ndata <= 512 && n <= 608) || n <= 102)
                {
                    // Compact layer L adds (L + 2) * 32 + 8 bits, 104, 240, 408 and 608
                    // cumulatively for 1 to 4 layers. Layers are added until the rounded capacity
                    // holds n.
                    do
                    {
                        nlayers += 1;
                        nwords += (nlayers + 2) * 32 + 8;
                    } while (!(BitCapacity(nwords) >= n));
                }
                else
                {
                    // Full layer L adds (L + 3) * 32 bits, so 128, 288 and so on cumulatively.
                    do
                    {
                        nlayers += 1;
                        nwords += (nlayers + 3) * 32;
                    } while (!(BitCapacity(nwords) >= n));
                    // Up to 32 layers, or 22 with the reader flag; beyond that nwords 0 reports
                    // failure.
                    if ((readerIni == false && nlayers <= 32) || nlayers <= 22)
                    {
                        core = 1;
                    }
                    else
                    {
                        nwords = 0;
                    }
                }
            }
            else
            {
                // Explicit sizes: 101 to 104 compact with 1 to 4 layers, 201 to 232 full with 1 to
                // 32 layers, 300 the 11-module form with no layers and 7 words.
                if (ecLevel >= 101 && ecLevel <= 104)
                {
                    core = 0;
                    nlayers = ecLevel - 100;
                }
                else if (ecLevel >= 201 && ecLevel <= 232)
                {
                    core = 1;
                    nlayers = ecLevel - 200;
                }
                else if (ecLevel == 300)
                {
                    this.numOfSymbols = 1;
                    nwords = 7;

                }
                // With the reader flag, only compact with 1 layer or full up to 22 layers are
                // allowed.
                if (readerIni)
                {
                    if ((core == 0 && nlayers > 1) || nlayers > 22)
                        nlayers = 0;
                }
                if (nlayers != 0)
                {
                    for (n = 1; n <= nlayers; n++)
                    {
                        if (core != 0)
                            nwords += (n + 3) * 32;
                        else
                            nwords += ((n + 2) * 32) + 8;
                    }
                    // An explicit size too small for the data bits gives 0.
                    if (BitCapacity(nwords) < ndata)
                        nwords = 0;
                }
            }
            if (nwords != 0)
            {
                // Compact side is 11 + 4 * layers. Full is 15 + 4 * layers plus two reference grid
                // lines for each 30 modules beyond 2: 5 layers give 35, then 35 + 2 * (33 / 30) =
                // 37.
                if (core == 0)
                    rows = 11 + (nlayers << 2);
                else
                {
                    rows = 15 + (nlayers << 2);
                    rows = (rows + 2 * ((rows - 2) / 30));
                }
                // Several symbols sit in one row with a one-module gap between them.
                cols = (numOfSymbols * rows) + numOfSymbols - 1;
                centerx = centery = rows >> 1;
            }
            // Each packed row takes (cols + 7) / 8 bytes; compact with 1 layer, 15 by 15, needs 2
            // * 15 = 30.
            if (nwords != 0)
                return ((cols + 7) / 8) * rows;
            else
                return 0;
        }
        /// <summary>
        /// Appends the low n bits of v, most significant first, with bit stuffing. The word's
        /// leading 1 makes it full when it reaches gfield; it then drops that 1 and a new word
        /// starts as 1. A word whose first b - 1 bits are all zero (value gfield / 2) closes as 1,
        /// and one whose first b - 1 bits are all one (gfield - 1) closes as gfield - 2; the
        /// stuffed bit takes the last place and later bits go to the next word. With 6-bit words,
        /// five zeros close the word as 000001.
        /// </summary>
        private void Stuff(int n, int v)
        {
            while (n-- != 0)
            {
                word[ndata] = (word[ndata] << 1) + ((v >> n) % 2);
                if (word[ndata] >= gfield)
                {
                    word[ndata] = word[ndata] - gfield;
                    word[++ndata] = 1;
                }
                if (word[ndata] == gfield / 2)
                {
                    word[ndata] = 1;
                    word[++ndata] = 1;
                }
                if (word[ndata] == gfield - 1)
                {
                    word[ndata] = gfield - 2;
                    word[++ndata] = 1;
                }
            }
        }
        /// <summary>
        /// Reads the next character and writes its code in set sett. A flag sequence also writes
        /// its 3-bit digit and that many 4-bit digit codes. Returns 1 when the character took two
        /// codes, since the callers' counts are counts of codes.
        /// </summary>
        private int MStuff(int sett)
        {
            int c, d;
            int[] nbits ={
            5,
            5,
            5,
            5,
            4,
            8};
            c = Member(NextC(), sett);
            if (c > 0)
                Stuff(nbits[sett], c - 1);
            if (c == 257)
            {
                // The digit after the flag code; '0' writes 0 and no digits.
                d = NextC() - 48;
                Stuff(3, d);
                if (d > 0 && d < 8)
                {
                    for (; d > 0; d--)
                    {
                        c = Member(NextC(), 4);
                        if (c > 0)
                            Stuff(4, c - 1);
                    }
                }
            }
            else if (c > 257)
            {
                Stuff(nbits[sett], (c >> 8) - 1);
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Reads the next item of bpat: a letter comes back as its character code, a run of digits
        /// as 256 plus its value. For example '12' returns 268.
        /// </summary>
        private int NextZ()
        {
            int c = bpat[pix++];
            if (c >= 48 && c <= 57)
            {
                c -= 48;
                while (bpat[pix] >= '0' && bpat[pix] <= '9')
                    c = 10 * c + bpat[pix++] - 48;
                c += 256;
            }
            return c;
        }

        /// <summary>
        /// Turns bpat and the input into data codewords in word. Letters in bpat become latch or
        /// shift codes in the current set, and counts take that many codes through MStuff. Finally
        /// the last word is padded and ncheck gets the words left for checks.
        /// </summary>
        private void HLEncode()
        {
            int sett, c, d;
            sett = pix = ndata = xsa = 0;
            // word[0] starts as the leading 1 that Stuff needs.
            word[0] = 1;
            if (numOfSymbols > 1)
            {
                // Two 5-bit 29s: by this file's own codes, a latch from upper to mixed, then from
                // mixed back to upper, before the header characters read from sah.
                Stuff(5, 29);
                Stuff(5, 29);
            }
            do
            {
                c = NextZ();
                // Only an empty pattern yields 0 here; continue jumps to the loop test, which then
                // ends the loop.
                if (c == 0)
                {
                    continue;
                }
                switch (sett)
                {
                    // Upper: p shifts to punctuation for one character with code 0; L, M and D
                    // latch with 28, 29 and 30; B starts a byte run with 31.
                    case 0:
                        if (c < 256)
                        {
                            if (c == 112)
                            {
                                Stuff(5, 0);
                                MStuff(3);
                            }
                            if (c == 76)
                            {
                                Stuff(5, 28);
                                sett = 1;
                            }
                            if (c == 77)
                            {
                                Stuff(5, 29);
                                sett = 2;
                            }
                            if (c == 68)
                            {
                                Stuff(5, 30);
                                sett = 4;
                            }
                            if (c == 66)
                            {
                                Stuff(5, 31);
                                sett = 5;
                            }
                        }
                        else
                        {
                            // A count n arrives as 256 + n; each MStuff adds one code, plus one
                            // more for a two-code symbol.
                            for (d = 256; d < c; d += MStuff(0), d++)
                                ;
                        }
                        break;
                    // Lower: u shifts to upper for one character with code 28, so no latch back is
                    // needed.
                    case 1:
                        if (c < 256)
                        {
                            if (c == 112)
                            {
                                Stuff(5, 0);
                                MStuff(3);
                            }
                            if (c == 117)
                            {
                                Stuff(5, 28);
                                MStuff(0);
                            }
                            if (c == 77)
                            {
                                Stuff(5, 29);
                                sett = 2;
                            }
                            if (c == 68)
                            {
                                Stuff(5, 30);
                                sett = 4;
                            }
                            if (c == 66)
                            {
                                Stuff(5, 31);
                                sett = 5;
                            }
                        }
                        else
                        {
                            for (d = 256; d < c; d += MStuff(1), d++)
                                ;
                        }
                        break;
                    // Mixed: 28 latches lower, 29 upper, 30 punctuation, 31 starts a byte run.
                    case 2:
                        if (c < 256)
                        {
                            if (c == 112)
                            {
                                Stuff(5, 0);
                                MStuff(3);
                            }
                            if (c == 76)
                            {
                                Stuff(5, 28);
                                sett = 1;
                            }
                            if (c == 85)
                            {
                                Stuff(5, 29);
                                sett = 0;
                            }
                            if (c == 80)
                            {
                                Stuff(5, 30);
                                sett = 3;
                            }
                            if (c == 66)
                            {
                                Stuff(5, 31);
                                sett = 5;
                            }
                        }
                        else
                        {
                            for (d = 256; d < c; d += MStuff(2), d++)
                                ;
                        }
                        break;
                    // Punctuation can only latch back to upper, with code 31.
                    case 3:
                        if (c < 256)
                        {
                            if (c == 85)
                            {
                                Stuff(5, 31);
                                sett = 0;
                            }
                        }
                        else
                        {
                            for (d = 256; d < c; d += MStuff(3), d++)
                                ;
                        }
                        break;
                    // Digit uses 4-bit codes: 0 shifts to punctuation, 14 latches upper, 15 shifts
                    // to upper.
                    case 4:
                        if (c < 256)
                        {
                            if (c == 112)
                            {
                                Stuff(4, 0);
                                MStuff(3);
                            }
                            if (c == 85)
                            {
                                Stuff(4, 14);
                                sett = 0;
                            }
                            if (c == 117)
                            {
                                Stuff(4, 15);
                                MStuff(0);
                            }
                        }
                        else
                        {
                            for (d = 256; d < c; d += MStuff(4), d++)
                                ;
                        }
                        break;
                    // Byte run: the letter after it only names the set it returns to, which takes
                    // no code.
                    default:
                        if (c < 256)
                        {
                            if (c == 85)
                                sett = 0;
                            if (c == 76)
                                sett = 1;
                            if (c == 77)
                                sett = 2;
                        }
                        else
                        {
                            // For a run of 40 bytes the count goes out as 5 zero bits then 11 bits
                            // holding 9.
                            c -= 256;
                            // Byte counts below 32 fit in 5 bits. Larger counts are written as 0
                            // followed by 11 bits of count - 31, which holds up to 2078 bytes; a
                            // longer run goes on after a new binary shift.
                            for (; c > 2078; c -= 2078)
                            {
                                Stuff(5, 0);
                                Stuff(11, 2047);
                                for (d = 0; d < 2078; d += MStuff(5), d++)
                                    ;
                                Stuff(5, 31);
                            }
                            if (c < 32)
                                Stuff(5, c);
                            else
                            {
                                Stuff(5, 0);
                                Stuff(11, c - 31);
                            }
                            for (d = 0; d < c; d += MStuff(5), d++)
                                ;
                        }

                        break;
                }
            } while (bpat[pix] != 0);
            // Pads the unfinished word with 1 bits until it closes; a word holding only its
            // leading 1 is empty and is not counted in ndata.
            while (word[ndata] > 1)
                Stuff(1, 1);
            ncheck = nwords - ndata;
        }


        /// <summary>
        /// Multiplies in the field through the log tables: x * y = alog[(log x + log y) mod (gf -
        /// 1)], with 0 for a zero factor. Needs the tables ReedSolomon builds.
        /// </summary>
        private int prod(int x, int y, int gf)
        {
            if (x == 0 || y == 0)
                return 0;
            return alog[(log[x] + log[y]) % (gf - 1)];
        }

        /// <summary>
        /// Builds log tables for gfield with polynomial ppoly, forms the generator polynomial with
        /// roots alog[1] to alog[ncheck], and divides the ndata data words by it, leaving ncheck
        /// check words from word[ndata] on. Always returns 1.
        /// </summary>
        private int ReedSolomon()
        {
            int i, j, k;
            int flag = 0;
            int[] reedsol = new int[ncheck + 1];
            log[0] = 1 - gfield;
            alog[0] = 1;
            for (i = 1; i < gfield; i++)
            {
                // Powers of 2, reduced by the polynomial on reaching the field size. With gfield
                // 16 and ppoly 19: 8 * 2 = 16, and 16 ^ 19 = 3.
                alog[i] = alog[i - 1] * 2;
                if (alog[i] >= gfield)
                {
                    alog[i] = alog[i] ^ ppoly;
                }
                log[alog[i]] = i;
            }
            flag = 1;
            for (i = 1; i <= ncheck; i++)
                reedsol[i] = 0;
            reedsol[0] = 1;
            // Multiplies the generator by (x + alog[i]) for i from 1 to ncheck, in place.
            for (i = 1; i <= ncheck; i++)
            {
                reedsol[i] = reedsol[i - 1];
                for (j = i - 1; j >= 1; j--)
                {
                    reedsol[j] = reedsol[j - 1] ^ prod(reedsol[j], alog[i], gfield);
                }
                reedsol[0] = prod(reedsol[0], alog[i], gfield);
            }
            // Clears the check area and one word above it, which the shift below reads as the zero
            // fed in.
            for (i = ndata; i <= ndata + ncheck; i++)
                word[i] = 0;
            // Division as a shift register: each data word combined with the leading check word
            // gives the factor k, and the check words shift down one place while adding k times
            // the generator.
            for (i = 0; i < ndata; i++)
            {
                k = word[ndata] ^ word[i];
                for (j = 0; j < ncheck; j++)
                {
                    word[ndata + j] = word[ndata + j + 1] ^ prod(k, reedsol[ncheck - j - 1], gfield);
                }
            }
            return flag;
        }
        /// <summary>
        /// Darkens the module at offset x, y from the symbol center in the packed bitmap, whose
        /// rows are (cols + 7) / 8 bytes with the leftmost module in the high bit. With center 7, x
        /// = -7 is column 0: byte 0, mask 128.
        /// </summary>
        private void SetBit(int x, int y, int[] bitmap)
        {
            bitmap[((centerx + x) / 8) + ((7 + cols) / 8) * (centery + y)] |= 1 << (7 - (centerx + x) % 8);
        }
        /// <summary>
        /// Places the next mode message bit: 4-bit words are read from bit 8 down, then idx moves
        /// to the next word.
        /// </summary>
        private void NextMM(int x, int y, int[] bitmap)
        {

            if ((word[idx] & bmsk) != 0)
                SetBit(x, y, bitmap);
            if (bmsk > 1)
                bmsk >>= 1;
            else
            {
                bmsk = 8;
                idx++;
            }
        }
        /// <summary>
        /// Places the next data bit. Words are read from the last one backward, each from its
        /// lowest bit up; once idx passes 0 the remaining places stay light.
        /// </summary>
        private void NextDat(int x, int y, int[] bitmap)
        {
            if (idx >= 0)
            {
                if ((word[idx] & bmsk) != 0)
                    SetBit(x, y, bitmap);
                if (bmsk < gfield / 2)
                    bmsk <<= 1;
                else
                {
                    bmsk = 1;
                    idx--;
                }
            }
        }

        /// <summary>
        /// Draws the finder, orientation marks, reference grid, data layers and mode message into
        /// the packed bitmap around centerx, centery. The mode message overwrites word, ndata and
        /// ncheck and uses the 16-element field, so data must be placed first; only gfield and
        /// ppoly are restored afterwards.
        /// </summary>
        private void CreateBitMap(int[] bitmap)
        {
            int l, i, j, k;
            // Finder radius: 7 for the full form, 5 for compact; the mode message sits on that
            // ring.
            int bullseyeR = core != 0 ? 7 : 5;
            int c;
            k = bullseyeR;
            i = bullseyeR;
            //Bullseye 
            for (c = 0; c < i; c += 2)
            {
                // Dark square rings at even distances 0, 2, 4, and 6 in the full form, from the
                // center; odd rings stay light.
                for (l = -c; l <= c; l++)
                {
                    SetBit(c, l, bitmap);
                    SetBit(-c, l, bitmap);
                    SetBit(l, c, bitmap);
                    SetBit(l, -c, bitmap);
                }
            }

            //To draw Orientation Lines
            SetBit(-i, -(i - 1), bitmap);
            // Six dark modules on the corners of the mode message ring: three at the top left, two
            // at the top right, one at the bottom right.
            SetBit(-i, -i, bitmap);
            SetBit(-(i - 1), -i, bitmap);
            SetBit(i, -i, bitmap);
            SetBit(i, -(i - 1), bitmap);
            SetBit(i, i - 1, bitmap);


            //To draw Matrix
            if (core != 0)
            {
                // Reference grid lines run every 16 modules from the center. Coordinates are
                // doubled, so c % 8 == 0 marks a line and every second module along it is dark.
                for (c = -(rows >> 2); c <= (rows >> 2); c++)
                {
                    for (l = -(rows >> 2); l <= (rows >> 2); l++)
                    {
                        if (c % 8 == 0 || l % 8 == 0)
                            SetBit(c + c, l + l, bitmap);
                    }
                }

            }


            // Data placement starts with the last word at its lowest bit.
            idx = nwords - 1;
            bmsk = 1;
            for (l = 0; l < nlayers; l++)
            {
                // Each layer is two modules wide, at distances j and k = j + 1; in the full form a
                // distance that is a multiple of 16 is a grid line and is skipped.
                j = k + 1;
                if (core != 0 && (j % 16) == 0)
                    j++;
                k = j + 1;
                if (core != 0 && (k % 16) == 0)
                    k++;
                // Four sides in turn, top, right, bottom and left, each covering its pair of
                // module lines; grid positions are skipped in the full form.
                for (c = 1 - j; c <= k; c++)
                {
                    if (core == 0 || (c % 16) != 0)
                    {
                        NextDat(c, -j, bitmap);
                        NextDat(c, -k, bitmap);
                    }
                }
                for (c = 1 - j; c <= k; c++)
                {
                    if (core == 0 || (c % 16) != 0)
                    {
                        NextDat(j, c, bitmap);
                        NextDat(k, c, bitmap);
                    }
                }
                for (c = j - 1; c >= -k; c--)
                {
                    if (core == 0 || (c % 16) != 0)
                    {
                        NextDat(c, j, bitmap);
                        NextDat(c, k, bitmap);
                    }
                }
                for (c = j - 1; c >= -k; c--)
                {
                    if (core == 0 || (c % 16) != 0)
                    {
                        NextDat(-j, c, bitmap);
                        NextDat(-k, c, bitmap);
                    }
                }
            }

            // The data field is saved here and restored after the mode message.
            int tgfield = gfield;
            int tppoly = ppoly;

            if (core!=0)
            {
                // Full form: 5 bits of layers - 1 and 11 bits of data words - 1 in four 4-bit
                // words, plus 6 check words, 40 bits in all.
                word[0] = ((nlayers - 1) >> 1);
                word[1] = (8 * ((nlayers - 1) % 2)) + ((ndata - 1) >> 8);
                word[2] = (((ndata - 1) >> 4) & 15);
                word[3] = ((ndata - 1) & 15);
                // The reader flag sets the value 4 in word[1].
                if (readerIni)
                    word[1] |= 4;
                ndata = 4;
                ncheck = 6;
                gfield = 16;
                ppoly = 19;
                ReedSolomon();
                bmsk = 8;
                idx = 0;
                // Ten bits per side on ring 7, skipping the center column or row, where a grid
                // line runs.
                for (c = -5; c < 0; c++)
                    NextMM(c, -7, bitmap);
                for (c = 1; c < 6; c++)
                    NextMM(c, -7, bitmap);
                for (c = -5; c < 0; c++)
                    NextMM(7, c, bitmap);
                for (c = 1; c < 6; c++)
                    NextMM(7, c, bitmap);
                for (c = 5; c > 0; c--)
                    NextMM(c, 7, bitmap);
                for (c = -1; c > -6; c--)
                    NextMM(c, 7, bitmap);
                for (c = 5; c > 0; c--)
                    NextMM(-7, c, bitmap);
                for (c = -1; c > -6; c--)
                    NextMM(-7, c, bitmap);
            }
            else
            {
                if (nlayers != 0)
                {
                    // Compact: 2 bits of layers - 1 and 6 bits of data words - 1 in two words,
                    // plus 5 check words, 28 bits in all.
                    word[0] = (((nlayers - 1) << 2) + ((ndata - 1) >> 4));
                    word[1] = ((ndata - 1) & 15);
                    if (readerIni)
                        word[0] |= 2;
                }
                else
                {
                    // With no layers the mode message carries the value itself: the input as an
                    // integer modulo 256, split into two 4-bit words. Text that is not an integer
                    // throws here.
                    c = Convert.ToInt32(dataToEncode) % 256;
                    word[0] = c / 16;
                    word[1] = c % 16;
                }
                ndata = 2;
                ncheck = 5;
                gfield = 16;
                ppoly = 19;
                ReedSolomon();
                // In that form every word, check words included, is XORed with 1010.
                if (nlayers == 0)
                {
                    for (c = 0; c < 7; c++)
                        word[c] ^= 10;
                }
                bmsk = 8;
                idx = 0;
                // Seven bits per side on ring 5.
                for (c = -3; c <= 3; c++)
                    NextMM(c, -5, bitmap);
                for (c = -3; c <= 3; c++)
                    NextMM(5, c, bitmap);
                for (c = 3; c >= -3; c--)
                    NextMM(c, 5, bitmap);
                for (c = 3; c >= -3; c--)
                    NextMM(-5, c, bitmap);
            }



            gfield = tgfield;
            ppoly = tppoly;

        }

        /// <summary>
        /// Runs the whole encode for the current input and settings and returns the packed bitmap,
        /// or an empty array when nothing fits. A first pass sizes the symbol, raising the error
        /// level when bit stuffing makes the data outgrow the size picked; a second pass rebuilds
        /// the codewords, adds checks and draws each symbol.
        /// </summary>
        private int[] Encoding()
        {
            int i, j, flag;
            int loop = 0;
            string s = " ";

            string s2 = "";
            // Keeps the caller's level, since the search below may raise ecLevel; it is restored
            // before returning.
            i = ecLevel;

            flag = 1;
            int[] bitmap;
            for (int c = 0; c < this.sah.Length; c++)
                sah[c] = '\0';
            // Level 300 skips the pattern search; its value goes into the mode message.
            if (this.ecLevel != 300)
            {
                xin = 0;
                flag = BestPattern(20000);
            }
            if (flag != 0)
            {
                do
                {
                    loop = 0;
                    // flag holds FindSize's bitmap byte count, or 0.
                    flag = FindSize();
                    if (flag != 0 && nlayers != 0)
                    {
                        // Header text: space, message text and space when msgApp is set, then two
                        // letters for the symbol index, from 'A', and 'A' plus the count less 1.
                        // With 3 symbols the letters start as 'AC'.
                        s2 = "AA";
                        for (int c = 0; c < this.sah.Length; c++)
                            sah[c] = '\0';
                        if (numOfSymbols > 1)
                        {
                            if (msgApp.Length != 0)
                            {
                                for (int c = 0; c < sah.Length; c++)
                                {
                                    if (sah[c] == '\0')
                                    {
                                        s.ToCharArray().CopyTo(sah, c);
                                        break;
                                    }
                                }
                                for (int c = 0; c < sah.Length; c++)
                                {
                                    if (sah[c] == '\0')
                                    {
                                        msgApp.ToCharArray().CopyTo(sah, c);
                                        break;
                                    }
                                }
                                for (int c = 0; c < sah.Length; c++)
                                {
                                    if (sah[c] == '\0')
                                    {
                                        s.ToCharArray().CopyTo(sah, c);
                                        break;
                                    }
                                }
                            }
                            string s3 = s2[0].ToString();
                            int top = s2[1];
                            top += (numOfSymbols - 1);
                            s2 = s3 + ((char)top).ToString();
                            for (int c = 0; c < sah.Length; c++)
                            {
                                if (sah[c] == '\0')
                                {
                                    s2.ToCharArray().CopyTo(sah, c);
                                    break;
                                }
                            }
                        }
                        // Keeps the bit capacity, since nwords becomes a word count here and is
                        // set back below.
                        j = nwords;
                        // Codeword size and field by layer count: 6 bits up to 2 layers, 8 up to
                        // 8, 10 up to 22, 12 beyond, each with its field size and polynomial.
                        if (nlayers <= 2)
                        {
                            nwords /= 6;
                            gfield = 64;
                            ppoly = 67;
                        }
                        else if (nlayers <= 8)
                        {
                            nwords /= 8;
                            gfield = 256;
                            ppoly = 301;
                        }
                        else if (nlayers <= 22)
                        {
                            nwords /= 10;
                            gfield = 1024;
                            ppoly = 1033;
                        }
                        else
                        {
                            nwords /= 12;
                            gfield = 4096;
                            ppoly = 4201;
                        }
                        do
                        {
                            // Trial encode to learn the real word count after bit stuffing.
                            xin = loop = 0;
                            if (numOfSymbols > 1)
                            {
                                // Earlier symbols each take up to symmax bits; a symbol left with
                                // fewer than 2 check words fails this size.
                                for (int c = 1; c < numOfSymbols && flag != 0; c++)
                                {
                                    BestPattern(symmax);
                                    HLEncode();
                                    if (ncheck < 2)
                                        flag = 0;
                                }
                                if (flag != 0)
                                    BestPattern(20000);
                            }
                            if (flag != 0)
                            {
                                HLEncode();
                                // A compact mode message counts at most 64 data words.
                                if (ncheck < 2 || (core == 0 && ndata > 64))
                                {
                                    // For explicit sizes with several symbols, symmax grows and
                                    // the trial repeats; otherwise this size fails.
                                    if (ecLevel >= 100 && numOfSymbols > 1)
                                    {
                                        symmax++;
                                        loop = 1;
                                    }
                                    else
                                        flag = 0;
                                }
                            }
                        } while (loop != 0);
                        nwords = j;
                    }
                    // A failure below level 99 raises the level and sizes again, 0 jumping to 24
                    // and others stepping by 1, so FindSize asks for more bits and may pick a
                    // larger symbol.
                    if (flag == 0 && ecLevel < 99)
                    {
                        if (ecLevel != 0)
                            ecLevel += 1;
                        else
                            ecLevel = 24;
                        loop = 1;
                    }

                } while (loop != 0);
            }

            // Empty when sizing failed.
            bitmap = new int[flag];
            if (flag != 0)
            {
                // The second pass repeats the header and field setup, since the first pass set
                // nwords back to bits.
                if (nlayers != 0)
                {
                    for (int c = 0; c < sah.Length; c++) sah[c] = '\0';
                    s2 = "AA";
                    if (numOfSymbols > 1)
                    {
                        if (msgApp.Length != 0)
                        {
                            for (int c = 0; c < sah.Length; c++)
                            {
                                if (sah[c] == '\0')
                                {
                                    s.ToCharArray().CopyTo(sah, c);
                                    break;
                                }
                            }
                            for (int c = 0; c < sah.Length; c++)
                            {
                                if (sah[c] == '\0')
                                {
                                    msgApp.ToCharArray().CopyTo(sah, c);
                                    break;
                                }
                            }
                            for (int c = 0; c < sah.Length; c++)
                            {
                                if (sah[c] == '\0')
                                {
                                    s.ToCharArray().CopyTo(sah, c);
                                    break;
                                }
                            }
                        }
                        string s3 = s2[0].ToString();
                        int top = s2[1];
                        top += numOfSymbols - 1;
                        s2 = s3 + ((char)top).ToString();
                        for (int c = 0; c < sah.Length; c++)
                        {
                            if (sah[c] == '\0')
                            {
                                s2.ToCharArray().CopyTo(sah, c);
                                break;
                            }
                        }
                    }
                    if (nlayers <= 2)
                    {
                        nwords /= 6;
                        gfield = 64;
                        ppoly = 67;
                    }
                    else if (nlayers <= 8)
                    {
                        nwords /= 8;
                        gfield = 256;
                        ppoly = 301;
                    }
                    else if (nlayers <= 22)
                    {
                        nwords /= 10;
                        gfield = 1024;
                        ppoly = 1033;
                    }
                    else
                    {
                        nwords /= 12;
                        gfield = 4096;
                        ppoly = 4201;
                    }
                    // xin goes back to 0 so HLEncode rereads from the start; with one symbol the
                    // bpat from the first BestPattern is reused.
                    xin = 0;
                    if (numOfSymbols > 1)
                    {
                        for (int c = 1; c < numOfSymbols; c++)
                        {
                            BestPattern(symmax);
                            HLEncode();
                            // Each earlier symbol is drawn, then centerx moves one symbol width
                            // plus the gap to the right and the index letter steps up.
                            if (ReedSolomon() != 0)
                            {
                                CreateBitMap(bitmap);
                                centerx += rows + 1;
                                j = 0;
                                for (int k = 0; k < sah.Length; k++)
                                {
                                    if (sah[k] == '\0')
                                    {
                                        // The index letter is second to last in sah, before the
                                        // count letter.
                                        j = sah[k - 2];
                                        j++;
                                        sah[k - 2] = (char)j;
                                        break;
                                    }
                                }
                            }
                        }

                        // The last symbol takes the rest of the input.
                        BestPattern(20000);
                    }

                    HLEncode();
                    if (ReedSolomon() == 0)
                        flag = 0;
                }
                if (flag != 0)
                    CreateBitMap(bitmap);
            }
            ecLevel = i;
            return bitmap;
        }



        /// <summary>
        /// Unpacks the bitmap, (cols + 7) / 8 bytes per row with the leftmost module in the high
        /// bit, into bitmapToDraw offset by QuietZone on both axes. A new byte starts at every
        /// multiple of 8 columns, so each row starts on a fresh byte and its unused low bits are
        /// skipped.
        /// </summary>
        private int[][] PlotSymbol(int[][] bitmapToDraw, int[] bitmap, int QuietZone = 0)
        {
            int i, j, k;
            int pixel = 0, mask = 0;
            k = 0;

            for (i = 0; i < rows; i++)
            {

                for (j = 0; j < cols; j++)
                {
                    if (j % 8 == 0)
                    {
                        pixel = bitmap[k++];
                        mask = 128;
                    }
                    if (j < cols)
                    {
                        if ((pixel & mask) != 0)
                        {
                            bitmapToDraw[i + QuietZone][j + QuietZone] = 1;
                        }
                        else
                        {
                            bitmapToDraw[i + QuietZone][j + QuietZone] = 0;
                        }
                        mask >>= 1;
                    }

                }
            }
            return bitmapToDraw;
        }
        /// <summary>
        /// Keeps only the digits 0 to 9; spaces and punctuation the digit set could hold are
        /// removed too.
        /// </summary>
        private string getNumericData(string DataToCheck)
        {
            string s = "";
            for (int i = 0; i < DataToCheck.Length; i++)
            {
                if (DataToCheck[i] >= '0' && DataToCheck[i] <= '9')
                {
                    s += DataToCheck[i].ToString();
                }
            }

            return s;
        }
        /// <summary>
        /// Keeps printable ASCII from space to '~', plus tab and carriage return; line feeds and
        /// other control characters are removed.
        /// </summary>
        private string getAlphaNumericData(string DataToCheck)
        {
            string s = "";
            for (int i = 0; i < DataToCheck.Length; i++)
            {
                if ((DataToCheck[i] >= ' ' && DataToCheck[i] <= '~') || (DataToCheck[i] == '\r' || DataToCheck[i] == '\t' || DataToCheck[i] == ' '))
                {
                    s += DataToCheck[i].ToString();
                }
            }

            return s;
        }
        /// <summary>
        /// Substring that does not throw on range: null counts as empty, and a start or length past
        /// the end yields a shorter or empty result.
        /// </summary>
        private string SafeSubstring(string value, int startIndex, int length)
        {
            return new string((value ?? string.Empty).Skip(startIndex).Take(length).ToArray());
        }
        #endregion
    }
}
