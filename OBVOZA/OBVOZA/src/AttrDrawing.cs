/*
 * Draws runs of terminal screen text, picking the colours from a run's attribute flags and the
 * fonts from a cache keyed by font size. Brush tables are static: InitColorBrushes builds one
 * table pair per protocol once, and every instance shares them. Fonts come from a static
 * dictionary of FontCache objects, guarded by a lock, so instances with the same size share the
 * same Font objects. A typical flow is: construct with a size and owner control, call
 * DrawScreenText from the owner's paint handler, and call ChangeFontSize to switch to another
 * cached size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OBVOZA
{
   /// <summary>
   /// Selects which static brush tables InitColorBrushes builds.
   /// </summary>
   public enum AttrProtocolEnum
   {
      For3270,
      For5250,
      ForVT
   }
   /// <summary>
   /// Holds the fonts and brush tables for one screen view; DrawScreenText converts a run's
   /// attributes into fills, text and outlines sized from the cached character cell.
   /// </summary>
   public class AttrDrawing
   {
      protected const float fontFactor = 1.54f;
      /// <summary>
      /// Shared by every instance and keyed by the exact float size, so 12f and 12.5f produce
      /// separate FontCache entries; entries are never removed.
      /// </summary>
      private static Dictionary<float, FontCache> fonts;
      static AttrDrawing()
      {
         fonts = new Dictionary<float, FontCache>();
      }
      //
      static SolidBrush[] ForeBrushes3270 = null;
      /// <summary>
      /// Each protocol table stays null until InitColorBrushes runs for that protocol; a non-null
      /// fore table marks that protocol as already built.
      /// </summary>
      static SolidBrush[] BackBrushes3270 = null;
      static SolidBrush[] ForeBrushes5250 = null;
      static SolidBrush[] BackBrushes5250 = null;
      static SolidBrush[] ForeBrushesVT = null;
      static SolidBrush[] BackBrushesVT = null;
      /// <summary>
      /// Sixteen-entry tables indexed by the nibbles of ScreenAttr.colors when extraColors is set.
      /// </summary>
      static SolidBrush[] CustomForeBrushes = null;
      static SolidBrush[] CustomBackBrushes = null;
      //
      private static SolidBrush WebBrush(string webStyle)
      {
         // Expects six hex digits "rrggbb" with no leading '#', for example "00aa00" gives an
         // opaque (0, 170, 0); a string shorter than six characters makes Substring throw.
         return new SolidBrush(Color.FromArgb(
            Int32.Parse(webStyle.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            Int32.Parse(webStyle.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier),
            Int32.Parse(webStyle.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier)));
      }
      //
      private static void InitColorBrushes(AttrProtocolEnum forProtocol)
      {
         // The custom tables are built on the first call for any protocol and reused after that,
         // whatever protocol later calls ask for.
         if(CustomForeBrushes == null)
         {
            CustomForeBrushes = new SolidBrush[16];
            CustomBackBrushes = new SolidBrush[16];
            //
            CustomForeBrushes[0] = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            // The custom fore and back tables have identical colours, so a nibble value picks the
            // same colour in either role.
            CustomForeBrushes[1] = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
            CustomForeBrushes[2] = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
            CustomForeBrushes[3] = new System.Drawing.SolidBrush(System.Drawing.Color.Fuchsia);
            CustomForeBrushes[4] = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
            CustomForeBrushes[5] = new System.Drawing.SolidBrush(System.Drawing.Color.Teal);
            CustomForeBrushes[6] = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);
            CustomForeBrushes[7] = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            CustomForeBrushes[8] = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            CustomForeBrushes[9] = new System.Drawing.SolidBrush(System.Drawing.Color.Navy);
            CustomForeBrushes[10] = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 94, 40));
            CustomForeBrushes[11] = new System.Drawing.SolidBrush(System.Drawing.Color.Purple);
            CustomForeBrushes[12] = new System.Drawing.SolidBrush(System.Drawing.Color.Lime);
            CustomForeBrushes[13] = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(120, 255, 248));
            CustomForeBrushes[14] = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
            CustomForeBrushes[15] = new System.Drawing.SolidBrush(System.Drawing.Color.White);

            CustomBackBrushes[0] = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            CustomBackBrushes[1] = new System.Drawing.SolidBrush(System.Drawing.Color.Blue);
            CustomBackBrushes[2] = new System.Drawing.SolidBrush(System.Drawing.Color.Red);
            CustomBackBrushes[3] = new System.Drawing.SolidBrush(System.Drawing.Color.Fuchsia);
            CustomBackBrushes[4] = new System.Drawing.SolidBrush(System.Drawing.Color.Green);
            CustomBackBrushes[5] = new System.Drawing.SolidBrush(System.Drawing.Color.Teal);
            CustomBackBrushes[6] = new System.Drawing.SolidBrush(System.Drawing.Color.Yellow);
            CustomBackBrushes[7] = new System.Drawing.SolidBrush(System.Drawing.Color.White);
            CustomBackBrushes[8] = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
            CustomBackBrushes[9] = new System.Drawing.SolidBrush(System.Drawing.Color.Navy);
            CustomBackBrushes[10] = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 94, 40));
            CustomBackBrushes[11] = new System.Drawing.SolidBrush(System.Drawing.Color.Purple);
            CustomBackBrushes[12] = new System.Drawing.SolidBrush(System.Drawing.Color.Lime);
            CustomBackBrushes[13] = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(120, 255, 248));
            CustomBackBrushes[14] = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);
            CustomBackBrushes[15] = new System.Drawing.SolidBrush(System.Drawing.Color.White);
         }

         switch (forProtocol)
         {
            case AttrProtocolEnum.For3270:

               // Returning early keeps existing brushes; repeated constructor calls therefore
               // allocate nothing new.
               if(ForeBrushes3270 != null)
                  return;
               // With 255 slots, every index that DrawScreenText can produce (0 to 126) is in
               // range, but only the even indices assigned below hold brushes and the rest stay
               // null.
               ForeBrushes3270 = new SolidBrush[255];
               BackBrushes3270 = new SolidBrush[255];
               //
               ForeBrushes3270[0] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.FromArgb(0, 255, 0));
               // Slot 0 supplies the default colours: DrawScreenText uses ForeBrushes3270[0]
               // whenever a foreground slot is null, and it skips the background fill for index 0.
               BackBrushes3270[0] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[2] = WebBrush("ffffff");
               ForeBrushes3270[4] = WebBrush("00aa00");
               ForeBrushes3270[10] = WebBrush("ffffff");
               ForeBrushes3270[12] = WebBrush("00aa00");
               ForeBrushes3270[14] = WebBrush("ffffff");
               ForeBrushes3270[16] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Red);    //intensified+ND - underlined not input 
               ForeBrushes3270[18] = WebBrush("FF9090");  // underline ND
               ForeBrushes3270[20] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Red);    //intensified+ND - input field
               ForeBrushes3270[22] = WebBrush("ffcccc");
               ForeBrushes3270[24] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Red);    //intensified+ND - underlined input field
               ForeBrushes3270[26] = WebBrush("FF9090");
               ForeBrushes3270[28] = WebBrush("00aa00");
               ForeBrushes3270[30] = WebBrush("FF9090");
               ForeBrushes3270[32] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);   // input field - blinking cursor
               ForeBrushes3270[34] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[36] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.White);
               ForeBrushes3270[38] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[40] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[42] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[44] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[46] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[48] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[50] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[52] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[54] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[56] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[58] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[60] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[62] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);
               ForeBrushes3270[64] = WebBrush("33ffff");
               ForeBrushes3270[66] = WebBrush("ffff00");
               ForeBrushes3270[68] = WebBrush("00aa00");
               ForeBrushes3270[72] = WebBrush("33ffff");
               ForeBrushes3270[74] = WebBrush("ffff00");
               ForeBrushes3270[80] = WebBrush("ff00cc");
               ForeBrushes3270[82] = WebBrush("6666ff");
               ForeBrushes3270[88] = WebBrush("ff00cc");
               ForeBrushes3270[90] = WebBrush("6666ff");
               ForeBrushes3270[96] = WebBrush("111111");
               ForeBrushes3270[98] = WebBrush("111111");
               ForeBrushes3270[104] = WebBrush("111111");
               ForeBrushes3270[106] = WebBrush("002200");
               ForeBrushes3270[112] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.White);    //white input field on red
               ForeBrushes3270[114] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Black);    //black underline on white
               ForeBrushes3270[120] = WebBrush("ff00cc");
               //
               // Set up 3270 screen back brushes
               BackBrushes3270[32] = WebBrush("00cc00");
               BackBrushes3270[34] = WebBrush("ffffff");
               BackBrushes3270[36] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Gray);
               BackBrushes3270[38] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.White);
               BackBrushes3270[40] = WebBrush("00cc00");
               BackBrushes3270[42] = WebBrush("ccff99");
               BackBrushes3270[44] = WebBrush("ccff99");
               BackBrushes3270[46] = WebBrush("ccff99");
               BackBrushes3270[48] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Red);
               BackBrushes3270[52] = WebBrush("ffcccc");
               BackBrushes3270[54] = WebBrush("ffdddd");
               BackBrushes3270[56] = new System.Drawing.SolidBrush(
                     System.Drawing.Color.Red);
               BackBrushes3270[58] = WebBrush("ffdddd");
               BackBrushes3270[60] = WebBrush("ffdddd");
               BackBrushes3270[62] = WebBrush("ffdddd");
               BackBrushes3270[64] = WebBrush("111111");
               BackBrushes3270[66] = WebBrush("111111");
               BackBrushes3270[68] = WebBrush("002200");
               BackBrushes3270[96] = WebBrush("33ffff");
               BackBrushes3270[98] = WebBrush("ffff00"); // just underlined not input
               BackBrushes3270[104] = WebBrush("33ffff");
               BackBrushes3270[106] = WebBrush("99ff66");
               BackBrushes3270[112] = WebBrush("ff00cc");
               BackBrushes3270[114] = WebBrush("7890F0");
               break;
            case AttrProtocolEnum.For5250:
               if( ForeBrushes5250 != null )
                  return;
               // These tables are allocated, but nothing in this code fills them, so every slot
               // stays null.
               ForeBrushes5250 = new SolidBrush[255];
               BackBrushes5250 = new SolidBrush[255];
               break;
            case AttrProtocolEnum.ForVT:

               if(ForeBrushesVT != null)
                  return;
               ForeBrushesVT = new SolidBrush[255];
               BackBrushesVT = new SolidBrush[255];
               break;
         }
      }

      /// <summary>
      /// Shared by every DrawString call on this instance.
      /// </summary>
      StringFormat fmt = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
      /// <summary>
      /// Whatever attrProtocol is passed, the constructor builds and selects the 3270 tables;
      /// attrProtocol is only stored.
      /// </summary>
      public AttrDrawing(AttrProtocolEnum attrProtocol, float fontSize, System.Windows.Forms.Control owner)
      {
         this.attrProtocol = attrProtocol;
         this.fontSize = fontSize;
         this.owner = owner;

         // Must run before DrawScreenText, which indexes ForeBrushes and BackBrushes without null
         // checks on the arrays themselves.
         InitColorBrushes(AttrProtocolEnum.For3270);
         ForeBrushes = ForeBrushes3270;
         BackBrushes = BackBrushes3270;

         // Runs after owner is set, because FontCache measures text through the owner's Graphics.
         InitFonts();
      }
      private float fontSize;
      AttrProtocolEnum attrProtocol;
      //
      FontCache cache;
      /// <summary>
      /// These fields alias the Font objects held by the shared FontCache, so disposing them here
      /// would break every other instance that uses the same size.
      /// </summary>
      System.Drawing.Font normalFont;
      System.Drawing.Font underlineFont;
      System.Drawing.Font boldFont;
      System.Drawing.Font boldUndFont;
      /// <summary>
      /// References to the shared static tables, not copies; changing a slot changes it for all
      /// instances.
      /// </summary>
      SolidBrush[] ForeBrushes;
      SolidBrush[] BackBrushes;
      /// <summary>
      /// Returns the cached entry for fontSize or creates one; the owner passed on the first
      /// request for a size is the one used to measure it, and later owners are ignored.
      /// </summary>
      static FontCache GetFont(float fontSize, Control owner)
      {
         FontCache _font;

         lock (fonts)
         {
            // The lock covers both the lookup and the insert, so two threads asking for a new size
            // cannot both add it, which would make Dictionary.Add throw.
            if (fonts.TryGetValue(fontSize, out _font)) return _font;

            _font = new FontCache(fontSize, owner);
            fonts.Add(fontSize, _font);

            return _font;
         }

      }
      //
      private bool blinkOn = true;
      /// <summary>
      /// Copied from the cache in InitFonts; DrawScreenText multiplies its width by the text length
      /// to size fills and outlines.
      /// </summary>
      SizeF charSize;
      /// <summary>
      /// Paints one run of text at pixel position (x, y) with a single ScreenAttr; the caller
      /// supplies the coordinates, and the width drawn is charSize.Width times text.Length.
      /// </summary>
      public void DrawScreenText(string text, System.Windows.Forms.PaintEventArgs e,
         int x, int y, ScreenAttr attr)
      {
         // Masking with 0x7E keeps bits 1 to 6, so the index is always even and between 0 and 126;
         // for example flags 0x35 (53) give 52 and flags 0x33 (51) give 50.
         int colorIndex = attr.attrFlags & 0x7E;
         //
         // Special treatment for inputs attached to blinking cursor
         //
         if(colorIndex == 50 && attr.IsInput)
            colorIndex = 0;
         // Blanking to the same number of spaces keeps the run's width, so fills and outlines stay
         // the same size during the off phase.
         if(attr.IsBlink && !blinkOn)
            text = new System.String(' ', text.Length);
         // Only the normal and underline fonts are chosen here; a run that is both bold and
         // underlined still gets underlineFont.
         Font fontToUse = normalFont;
         //
         if(attr.IsUnderlined)
            fontToUse = underlineFont;
         // With extraColors the flag-based tables are bypassed entirely, including the slot-0
         // fallback.
         if(attr.extraColors)
         {
            // For colors 0x4A the low nibble 0xA selects entry 10 (255, 94, 40) and the high
            // nibble 4 selects Green; the low-nibble brush fills the cell area and the high-nibble
            // brush draws the glyphs.
            SolidBrush fBrush = CustomForeBrushes[attr.colors & 0x0F];
            SolidBrush bBrush = CustomBackBrushes[(attr.colors & 0xF0) >> 4];
            //
            if(fBrush != null)
               e.Graphics.FillRectangle(fBrush,
                  x, y,
                  charSize.Width * text.Length, charSize.Height);
            // bBrush comes from a fully populated 16-entry table, so it is never null here.
            e.Graphics.DrawString(text, fontToUse, bBrush,
               x, y, fmt);
         }
         else
         {
            // Index 0 draws no background, so the control's own background shows through.
            if(colorIndex != 0)
            {
               // A null slot, such as 50 or 100 in the 3270 table, also leaves the background
               // unpainted.
               SolidBrush bkBrush = BackBrushes[colorIndex];
               if(bkBrush != null)
                  e.Graphics.FillRectangle(bkBrush,
                     x, y,
                     charSize.Width * text.Length, charSize.Height);
            }
            // Foreground slots with no brush fall back to ForeBrushes[0]; for example index 6,
            // which is never assigned, draws in (0, 255, 0).
            e.Graphics.DrawString(text, fontToUse,
                     (ForeBrushes[colorIndex] == null ? ForeBrushes[0] : ForeBrushes[colorIndex]),
                     x, y, fmt);
         }
         //
         // highlight this if it's an input
         //
         if(attr.IsInput && !attr.IsUnderlined)
            e.Graphics.DrawRectangle(new Pen(System.Drawing.Color.Yellow),
                  x, y,
                  charSize.Width * text.Length + 3, charSize.Height);
      }
      private System.Windows.Forms.Control owner;
      /// <summary>
      /// Only the fonts and charSize change; brushes and the blink state are kept, and the owner
      /// repaints on its own schedule.
      /// </summary>
      public void ChangeFontSize(float fontSize)
      {
         this.fontSize = fontSize;
         InitFonts();
      }
      /// <summary>
      /// Rebinds every font field and charSize from the cache so they always describe the same
      /// size.
      /// </summary>
      private void InitFonts()
      {
         cache = GetFont(fontSize, owner);

         normalFont = cache.normalFont;
         underlineFont = cache.underlineFont;
         boldFont = cache.boldFont;
         boldUndFont = cache.boldUndFont;
         charSize = cache.charSize;
      }
   }

   /// <summary>
   /// Holds the four Courier New variants at one pixel size and the character cell measured for
   /// them; AttrDrawing shares one instance per size through its static dictionary.
   /// </summary>
   class FontCache
   {
      /// <summary>
      /// Divisor for the measured width of "O"; 1.54 is used as given and is not derived anywhere
      /// in this code.
      /// </summary>
      protected const float fontFactor = 1.54f;

      public System.Drawing.Font normalFont;
      public System.Drawing.Font underlineFont;
      public System.Drawing.Font boldFont;
      public System.Drawing.Font boldUndFont;

      /// <summary>
      /// Stored for reference; the dictionary key, not this field, is what lookups use.
      /// </summary>
      public float fontSize;
      /// <summary>
      /// Width is the measured width of "O" divided by fontFactor, and height is the font's line
      /// height; for example a measured width of 15.4 gives 10.
      /// </summary>
      public SizeF charSize;

      public FontCache(float fontSize, Control owner)
      {
         this.fontSize = fontSize;

         // GraphicsUnit.Pixel makes fontSize a pixel height, independent of the display's DPI.
         normalFont = new System.Drawing.Font(
            "Courier New", this.fontSize, System.Drawing.FontStyle.Regular, 
            System.Drawing.GraphicsUnit.Pixel);
         underlineFont = new System.Drawing.Font(
            "Courier New", this.fontSize, System.Drawing.FontStyle.Underline,
            System.Drawing.GraphicsUnit.Pixel);
         boldFont = new System.Drawing.Font(
            "Courier New", this.fontSize, System.Drawing.FontStyle.Bold,
            System.Drawing.GraphicsUnit.Pixel);
         boldUndFont = new System.Drawing.Font(
            "Courier New", this.fontSize, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline,
            System.Drawing.GraphicsUnit.Pixel);

         // Needs a control whose handle can be created, since CreateGraphics is called on it; the
         // Graphics is disposed straight after measuring.
         var g = owner.CreateGraphics();
         SizeF charSizeT = g.MeasureString(@"O", normalFont);
         g.Dispose();

         charSize = new SizeF(
            charSizeT.Width / fontFactor,
            normalFont.GetHeight()
            );
      }

      /// <summary>
      /// Runs only when the GC collects the FontCache; entries held by the static dictionary are
      /// never collected, so their fonts stay alive for the process.
      /// </summary>
      ~FontCache()
      {
         normalFont.Dispose();
         underlineFont.Dispose();
         boldFont.Dispose();
         boldUndFont.Dispose();
      }
   }
}
