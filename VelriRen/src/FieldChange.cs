/*
 * Reads one field assignment (type, text, row and column) from an XML element, then measures and
 * draws it as one centered line. CalculateBoxSize must run before PaintBox, because it sets the
 * rectangle that PaintBox draws into.
 */
using System;
using System.Drawing;
using System.Xml;

namespace VelriRen {
	public class FieldChange {
		public string type;
		public string text;
		public int row;
		public int column;

		SchemaOptions options;
		SizeF textSize;
		RectangleF textRect;
		StringFormat boxFormat;
		/// <summary>
		/// Literal values are wrapped in double quotes, and other types are not: row 3, column 5
		/// and text ABC give 3, 5 = "ABC".
		/// </summary>
		string fullText {
			get {
				string braces = (type == "Literal") ? "\"" : "";
				return row.ToString() + ", " + column.ToString() + " = " + braces + text + braces;
			}
		}

		public FieldChange(XmlElement elem, SchemaOptions options) { 
			boxFormat = new StringFormat();
			boxFormat.Alignment = StringAlignment.Center;
			this.options = options;
			type = TaskSchema.GetAttr(elem, "Type", "Literal");
			text = elem.InnerText;
			if (!int.TryParse(TaskSchema.GetAttr(elem, "Row", "1"), out row)) {
				row = 1;
			}
			if (!int.TryParse(TaskSchema.GetAttr(elem, "Column", "1"), out column)) {
				column = 1;
			}
		}

		public SizeF CalculateBoxSize(Graphics g, float boxLeft, float boxTop, float width, bool paint) {
			textSize = new SizeF(width, 500);
			textSize = g.MeasureString(fullText, options.BodyFont, textSize);

			textRect = new RectangleF(boxLeft, boxTop, width, textSize.Height);

			if (paint) {
				PaintBox(g);
			}
			return textSize;
		}


		public void PaintBox(Graphics g) {
			g.DrawString(fullText, options.BodyFont, options.BodyBrush, textRect, boxFormat);
		}
	}
}
