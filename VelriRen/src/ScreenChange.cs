/*
 * Lays out and paints one navigation step as a box that stacks the screen name, an optional
 * thumbnail, each field change, and the enter key with an arrow on each side. CalculateBoxSize
 * places these parts one below another and stores each part's rectangle. PaintBox draws from those
 * rectangles, so it has to run after a size calculation. Clean navigation gives blue arrows and no
 * thumbnail border; otherwise the arrows and the border are red.
 */
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


namespace VelriRen {
	public class ScreenChange : ScreenHandler {

		const float nameSpacer = 4f;

		public bool cleanNavigation;
		public string recFile;
		public string timeStamp;
		public string fromScreen;
		public string toScreen;
		public string enterKey;
		public List<FieldChange> fieldChanges;

		public RectangleF boxRect;
		public SizeF boxSize;
		Pen arrowPen;
		Pen borderPen;

		SizeF NameSize;
		SizeF EnterKeySize;
		RectangleF NameRect;
		RectangleF enterKeyRect;
		const float thumbMargin = 6f;
		Point[] borderPoints;

		/// <summary>
		/// Builds a step from a ScreenChange element, using the defaults given here for missing
		/// attributes. Each FieldChange child element becomes one entry, in document order. The
		/// image shown is the From screen.
		/// </summary>
		public ScreenChange(XmlElement elem, SchemaOptions options) : base(options) {

			this.options = options;

			bool.TryParse(TaskSchema.GetAttr(elem, "CleanNavigation", "False"), out cleanNavigation);

			arrowPen = new Pen(cleanNavigation ? Color.FromArgb(0, 0, 255) : Color.FromArgb(196, 0, 1), 2);
			if (!cleanNavigation) {
				borderPen = new Pen(Color.FromArgb(196, 0, 1), 2);
			}

			AdjustableArrowCap lineCap = new AdjustableArrowCap(5, 5);
			arrowPen.CustomEndCap = lineCap;

			fieldChanges = new List<FieldChange>();
			fromScreen = TaskSchema.GetAttr(elem, "From", "!!unknown");
			InitImage(fromScreen);
			toScreen = TaskSchema.GetAttr(elem, "To", "!!unknown");
			enterKey = TaskSchema.GetAttr(elem, "EnterKey", "[enter]");
			recFile = TaskSchema.GetAttr(elem, "RecFile", "!!unknown");
			timeStamp = TaskSchema.GetAttr(elem, "Timestamp", "!!unknown");

			XmlNodeList fieldChangemarks = elem.SelectNodes("FieldChange");
			foreach (XmlElement child in fieldChangemarks) {
				fieldChanges.Add(new FieldChange(child, options));
			}
		}

		/// <summary>
		/// Builds a step that shows only a target screen. enterKey and fieldChanges stay null, so
		/// layout and painting skip the field and enter key sections, and no border pen is created.
		/// </summary>
		public ScreenChange(string toScreen, SchemaOptions options) : base(options) {
			this.options = options;
			cleanNavigation = true;
			InitImage(toScreen);
		}

		~ScreenChange() { 
			if (arrowPen != null) {
				arrowPen.Dispose();
			}
		}


		SizeF CalculateNameSize(Graphics g, float width) {
			NameSize = new SizeF(width, 1000);
			NameSize = g.MeasureString(screenName, screenNameFont, NameSize);
			return NameSize;
		}
			

		SizeF CalculateEnterKeySize(Graphics g, float width) {
			if (enterKey == null)
				return new SizeF(width, 0);
			EnterKeySize = new SizeF(width, 1000);
			EnterKeySize = g.MeasureString(enterKey, options.HeaderFont, EnterKeySize);
			return EnterKeySize;
		}

		public SizeF CalculateBoxSize(Graphics g, float boxLeft, float boxTop, float width, bool paint) {
			// The content area is inset 3 on each side, so width 200 gives 194 starting at boxLeft
			// + 3. The height grows by the name height + 4, the thumbnail height + 6, each field
			// change height + 1 and the enter key height + 4.
			float adjustedWidth = width - 6;
			float x = boxLeft + 3;
			boxSize = new SizeF(width, 0);
			CalculateNameSize(g, adjustedWidth);
			NameRect = new RectangleF(x, boxTop, NameSize.Width, NameSize.Height);
			boxSize.Height = NameSize.Height + nameSpacer;


			if (imageFound) {
				// The setter rebuilds the thumbnail and its height only when the width changes, so
				// m_thumbNailHeight is current for the next line.
				thumbNailWidth = (int)adjustedWidth;
				thumbRect = new RectangleF(x+1, boxTop + boxSize.Height, m_thumbNailWidth, m_thumbNailHeight);
				boxSize.Height += m_thumbNailHeight + thumbMargin;
				if (!cleanNavigation) {

					// Five points make a closed outline, the last repeating the first, 1 pixel
					// outside the thumbnail on every side.
					borderPoints = new Point[5];
					borderPoints[0] = new Point((int)(thumbRect.X - 1), (int)(thumbRect.Y - 1));
					borderPoints[1] = new Point((int)(thumbRect.X + thumbRect.Width + 1), (int)(thumbRect.Y - 1));
					borderPoints[2] = new Point((int)(thumbRect.X + thumbRect.Width + 1), (int)(thumbRect.Y + thumbRect.Height + 1));
					borderPoints[3] = new Point((int)(thumbRect.X - 1), (int)(thumbRect.Y + thumbRect.Height + 1));
					borderPoints[4] = new Point((int)(thumbRect.X - 1), (int)(thumbRect.Y - 1));
				}
			}

			if (fieldChanges != null) {
				foreach (FieldChange child in fieldChanges) {
					SizeF childSize = child.CalculateBoxSize(g, x, boxTop + boxSize.Height, adjustedWidth, false);
					boxSize.Height += childSize.Height + 1;
				}
			}

			if (enterKey != null) {
				CalculateEnterKeySize(g, width);
				enterKeyRect = new RectangleF(boxLeft + ((width - EnterKeySize.Width)/2), boxTop + boxSize.Height, EnterKeySize.Width, EnterKeySize.Height); 
				boxSize.Height += EnterKeySize.Height + 4;
			}

			boxRect = new RectangleF(boxLeft, boxTop, width, boxSize.Height);

			if (paint) {
				PaintBox(g);
			}

			return boxSize;
		}


		public void PaintBox(Graphics g) {
			g.DrawString(screenName, screenNameFont, screenNameBrush, NameRect);
			if (imageFound) {
				if (!cleanNavigation) {
					g.DrawLines(borderPen, borderPoints);
				}
				g.DrawImage(thumbNail, thumbRect);
			}

			if (fieldChanges != null) {
				foreach (FieldChange child in fieldChanges) {
					child.PaintBox(g);
				}
			}

			if (enterKey != null) {
				g.DrawString(enterKey, options.HeaderFont, options.HeaderBrush, enterKeyRect);

				// Each line runs from the top of the enter key text to its bottom, so the arrow
				// cap points down. One line is 10 pixels left of the text and the other 8 pixels
				// right of it.
				float x = enterKeyRect.X - 10;
				g.DrawLine(arrowPen, x, enterKeyRect.Y, x, enterKeyRect.Y + enterKeyRect.Height);
				x = enterKeyRect.X + enterKeyRect.Width + 8;
				g.DrawLine(arrowPen, x, enterKeyRect.Y, x, enterKeyRect.Y + enterKeyRect.Height);
			}
		}


	}//class ScreenChange
}//namespace VelriRen;
