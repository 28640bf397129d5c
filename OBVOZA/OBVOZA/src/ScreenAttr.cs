using System;
using System.Collections.Generic;

namespace OBVOZA
{
   /// <summary>
   /// One field attribute of a screen as SessionViewer draws it. It is made from the 3270 field
   /// attribute byte the service reports (0x20 protected, 0x10 numeric, 0x0C nondisplay,
   /// 0x08 intensified) and its extended colour (0 default, 1 blue, 2 red, 3 pink, 4 green,
   /// 5 turquoise, 6 yellow, 7 white). attrFlags is the drawing index AttrDrawing's brush tables
   /// are keyed by: 0x02 intensified, 0x04 underlined, 0x08 input, 0x10 nondisplay, 0x80 blink,
   /// 0x01 autoskip; colors holds the text colour in its high nibble over the background colour in
   /// its low nibble.
   /// </summary>
   public class ScreenAttr
   {
      public byte attrFlags;
      public byte colors;
      /// <summary>Buffer offset of the attribute byte.</summary>
      public int offset;
      /// <summary>Field length including the attribute byte.</summary>
      public int fieldLength;

      public bool IsInput { get { return (attrFlags & 0x08) != 0; } }
      public bool IsUnderlined { get { return (attrFlags & 0x04) != 0; } }
      public bool IsBlink { get { return (attrFlags & 0x80) != 0; } }
      public bool IsAutoSkip { get { return (attrFlags & 0x01) != 0; } }
      public bool extraColors { get { return colors != 0; } }
      /// <summary>A 3270 attribute byte takes one screen position in front of the field's data.</summary>
      public bool IncludesAttrByte { get { return fieldLength > 0; } }

      public ScreenAttr(int offset, int fieldLength, byte attr3270, int colour)
      {
         this.offset = offset;
         this.fieldLength = fieldLength;
         colors = (byte)((colour & 0x0F) << 4);
         if ((attr3270 & 0x20) == 0)
            attrFlags |= 0x08;
         if ((attr3270 & 0x30) == 0x30)
            attrFlags |= 0x01;
         if ((attr3270 & 0x0C) == 0x08)
            attrFlags |= 0x02;
         if ((attr3270 & 0x0C) == 0x0C)
            attrFlags |= 0x10;
      }

      /// <summary>
      /// Reads the fields of a screen: "offset,length,attr,colour" entries separated by ';', where
      /// offset is the position of the attribute byte, length counts the attribute byte and the
      /// field's data, attr is the 3270 attribute byte in two hex digits and colour the extended
      /// colour. Example: "0,80,28,7;80,9,20,4".
      /// </summary>
      public static List<ScreenAttr> Decode(string encoded)
      {
         List<ScreenAttr> attrs = new List<ScreenAttr>();
         if (encoded == null)
            return attrs;
         foreach (string entry in encoded.Split(new char[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
         {
            string[] parts = entry.Trim().Split(',');
            if (parts.Length < 4)
               continue;
            attrs.Add(new ScreenAttr(Int32.Parse(parts[0]), Int32.Parse(parts[1]),
               Byte.Parse(parts[2], System.Globalization.NumberStyles.AllowHexSpecifier), Int32.Parse(parts[3])));
         }
         return attrs;
      }
   }
}
