using System;

namespace FVTerminal
{
   /// <summary>
   /// The drawing scale of a terminal screen fitted into a given width: font size, cell size and
   /// the screen's pixel size. Screens shown together share one.
   /// </summary>
   public class ThumbSizeInfo
   {
      // Courier's advance is 0.6 em; a line is 1.2 em
      const float widthFactor = 0.6f;
      const float heightFactor = 1.2f;

      public int rows;
      public int cols;
      public float fontSize;
      public float charWidth;
      public float charHeight;
      public int width;
      public int height;

      public ThumbSizeInfo(int rows, int cols, int availableWidth)
      {
         this.rows = rows;
         this.cols = cols;
         fontSize = Math.Max(4f, (float)Math.Floor(2 * (availableWidth - 4) / (cols * widthFactor)) / 2);
         charWidth = fontSize * widthFactor;
         charHeight = (float)Math.Ceiling(fontSize * heightFactor);
         width = (int)Math.Ceiling(cols * charWidth) + 4;
         height = (int)(rows * charHeight) + 4;
      }
   }
}
