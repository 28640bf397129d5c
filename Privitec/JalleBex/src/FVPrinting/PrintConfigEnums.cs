/*
 * PCL print settings are named here as five enums: typeface family, character style, paper size,
 * symbol set and stroke weight. They carry values only, with no logic. Where a number is given
 * explicitly it is the enum's underlying integer, so editing it changes what a cast to int yields.
 */
using System.Linq;

namespace FVPrinting
{
    #region ==================== PCLBasicTypeFace ====================
    /// <summary>
    /// Font family ID's from the PCL-5 standard.
    /// </summary>
    public enum PCLBasicTypeFace
    {
        linePrinter = 0,
        courier = 3,
        helvetica = 4,
        timesRoman = 5,
        letterGothic = 6,
        script = 7,
        prestige = 8
    }
    #endregion PCLBasicTypeFace typeface enumerated type

    #region ==================== PCLCharStyleEnum ====================
    /// <summary>
    /// Character style setting for PCL output.
    /// </summary>
    public enum PCLCharStyleEnum
    {
        upright = 0,
        italic = 0x01,
        condensed = 0x04,
        /// <summary>
        /// The values are bit masks combined with |, although the enum has no Flags attribute.
        /// compressedItalic is 0x01 | 0x04 = 0x05, outlineShadowed is 0x20 | 0x80 = 0xA0, and
        /// expanded (0x18) occupies two bits, 0x08 and 0x10.
        /// </summary>
        compressedItalic = (italic | condensed),
        expanded = 0x18,
        outline = 0x20,
        inline = 0x40,
        shadowed = 0x80,
        outlineShadowed = (outline | shadowed)
    }
    #endregion PCLCharStyleEnum enumerated type

    #region ==================== PCLPaperSizeEnum ====================
    /// <summary>
    /// Standard PCL paper sizes supported
    /// </summary>
    public enum PCLPaperSizeEnum
    {
        executive = 1,
        letter = 2,
        legal = 3,
        A4 = 26,
        A3 = 27
    }
    #endregion PCLPaperSizeEnum enumerated type

    #region ==================== PCLSymbolEnum ====================
    /// <summary>
    /// Standard PCL character sets supported
    /// </summary>
    public enum PCLSymbolEnum
    {
        /// <summary>
        /// No explicit values are given, so the members number 0 to 15 in declaration order;
        /// inserting or reordering members shifts every later value.
        /// </summary>
        ISO8859_Latin1,
        ISO6_ASCII,
        DeskTop,
        German,
        ISO10_Swedish,
        ISO11_Swedish,
        ISO15_Italian,
        ISO17_Spanish,
        ISO2_International,
        ISO21_German,
        ISO25_French,
        ISO4_UK,
        ISO69_French,
        ISO85_Spanish,
        ISO8859_Latin2,
        PC850_Multilingual
    }
    #endregion PCLSymbolEnum enumerated type

    #region ==================== PCLWeight ====================
    /// <summary>
    /// Character weights
    /// </summary>
    public enum PCLWeight
    {
        minimum = -7,
        light = -3,
        standard = 0,
        bold = 3,
        maximum = 7
    }
    #endregion PCLWeight character weighting enumerated type

}
