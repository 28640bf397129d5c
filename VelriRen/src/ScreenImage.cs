/*
 * Draws a screen's name and thumbnail to the right of a group of schema items that share that
 * screen. It brackets the group with lines along its top, right side and bottom. The group's
 * extent comes from the first and last associates, so they must be added through AddAssociate in
 * top-to-bottom order.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VelriRen {
	public class ScreenImage : ScreenHandler {

		public int topOfRange;
		public int bottomOfRange;
		public List<SchemaType> screenAssociates;

		public ScreenImage(SchemaOptions options, SchemaType screenAssociate, string screenName, int thumbNailWidth) 
			: base(options, screenName) {
			screenAssociates = new List<SchemaType>();
			screenAssociates.Add(screenAssociate);
		}

		public void DrawThumbNail(PaintEventArgs e, float leftMargin, float rightMargin) {
			Pen ElraRelBlue = new Pen(Brushes.DarkGreen, 2);
			// The bracket starts 3 pixels above the first associate and ends at the bottom of the
			// last one.
			float top = screenAssociates[0].BoxTop - 3;
			float spaceOnRight = rightMargin;
			float bottom = screenAssociates[screenAssociates.Count-1].BoxRect.Top + screenAssociates[screenAssociates.Count - 1].BoxSize.Height;
			float hROOM = bottom - top;
			float spaceWidth = rightMargin - leftMargin;

			SizeF screenNameSize = new SizeF(spaceWidth - 10, 1000);
			screenNameSize = e.Graphics.MeasureString(screenName, screenNameFont, screenNameSize);

			RectangleF screenNameRect;

			if (imageFound) {
				// A thumbnail taller than the range minus 6 is shrunk to the range height minus 8,
				// with its width scaled to keep proportions. A 100-pixel range on an 800 by 600
				// image gives height 92 and width 122.
				if (screenAssociates[screenAssociates.Count - 1].BoxRect.Top + screenAssociates[screenAssociates.Count - 1].BoxSize.Height - top - 6 < m_thumbNailHeight) {
					m_thumbNailHeight = (int)(bottom - top - 8);
					float ratio2 = (float)m_thumbNailHeight * (float)fullScreen.Width / fullScreen.Height;
					m_thumbNailWidth = (int)ratio2;
					CreateThumbnail(m_thumbNailWidth, m_thumbNailHeight);
				}
				float thumbX = rightMargin - 5 - m_thumbNailWidth;
				if (screenNameSize.Height + m_thumbNailHeight + 10 > hROOM) {
					// Name and thumbnail don't fit one above the other, so place them side by side.
					screenNameSize = new SizeF(spaceWidth - m_thumbNailWidth - 10, 1000);
					screenNameSize = e.Graphics.MeasureString(screenName, screenNameFont, screenNameSize);
					screenNameRect = new RectangleF(leftMargin + 3, (float)screenAssociates[0].BoxTop, screenNameSize.Width, screenNameSize.Height);
					thumbRect = new RectangleF(thumbX, (float)screenAssociates[0].BoxTop + 2, m_thumbNailWidth, m_thumbNailHeight);
				}
				else {
					// In the stacked layout, both the name and the thumbnail are right-aligned 5
					// pixels from the right margin. The name shifts left when it is wider than the
					// thumbnail.
					float screenX = (screenNameSize.Width > m_thumbNailWidth) ? rightMargin - 5 - screenNameSize.Width : thumbX;
					screenNameRect = new RectangleF(screenX, (float)screenAssociates[0].BoxTop, screenNameSize.Width, screenNameSize.Height);
					thumbRect = new RectangleF(thumbX, screenAssociates[0].BoxTop + screenNameSize.Height, m_thumbNailWidth, m_thumbNailHeight);
				}
				e.Graphics.DrawImage(thumbNail, thumbRect);
			}
			else {
				// Without an image, only the name is drawn, right-aligned.
				screenNameRect = new RectangleF(rightMargin - 5 - screenNameSize.Width, (float)screenAssociates[0].BoxTop, screenNameSize.Width, screenNameSize.Height);
			}
			e.Graphics.DrawString(screenName, screenNameFont, screenNameBrush, screenNameRect);
			e.Graphics.DrawLine(ElraRelBlue, leftMargin, top, spaceOnRight, top);
			e.Graphics.DrawLine(ElraRelBlue, spaceOnRight, top, spaceOnRight, bottom);
			e.Graphics.DrawLine(ElraRelBlue, leftMargin, bottom, spaceOnRight, bottom);
			ElraRelBlue.Dispose();

		}

		public void AddAssociate(SchemaType associate) {
			screenAssociates.Add(associate);
		}
	}

}
