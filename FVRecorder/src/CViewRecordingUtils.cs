/*
 * Three helpers back a recordings view. RecListItem holds one file entry, and RecListSorter orders
 * ListView rows by reading the clicked column's text as a string, a date or an integer.
 * RecordingInfo keeps one recording's drawing state: ResetIDandBands picks a color and band
 * margins from the id, and CreateCorners then builds small rounded corner bitmaps in that color,
 * so it must run after the color is set. CalcBandLocation places the band horizontally and returns
 * where the next band starts.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web;
using System.Windows.Forms;
using FVTerminal;



namespace FVRecorder {
	/// <summary>
	/// Plain holder for one file entry; the created and modified times are kept as text, not parsed
	/// dates.
	/// </summary>
	public class RecListItem
	{
		public String fileName;
		public int size;
		public String created;
		public String modified;

		public RecListItem(String fileName, int size, String created, String modified) 
		{
			this.fileName = fileName;
			this.size = size;
			this.created = created;
			this.modified = modified;
		}
	}

	/// <summary>
	/// Comparer for ListViewItem rows; the column given at construction decides how the subitem
	/// text is parsed, and the order decides the sign.
	/// </summary>
	public class RecListSorter : IComparer
	{
		private int column;
		private SortOrder order;

		public RecListSorter()
		{
		}

		public RecListSorter(int column, SortOrder order)
		{
			this.column = column;
			this.order = order;
		}

		// Compare the items in the appropriate column
		// for objects x and y.
		public int Compare(object x, object y)
		{
			// Columns 0 to 3 each overwrite this; for any other column the result stays -1, or
			// becomes 1 when descending.
			int compareResult = -1;
			// A bad cast, a missing subitem or text that fails to parse makes the pair compare as
			// equal instead of throwing out of the sort.
			try 
			{
					
				// Get the item text.
				String xText = ((ListViewItem)x).SubItems[column].Text;
				String yText = ((ListViewItem)y).SubItems[column].Text;
		
				// Compare the items.
				switch (column) 
				{
					case 0:
						// String.Compare here is culture-aware and case-sensitive, and a null text
						// sorts before any non-null text.
						compareResult = String.Compare(xText,yText);
						break;
					case 1:
					case 2:
						// A suffix is appended to each text before parsing; the parsed dates are
						// then compared explicitly to give exactly 1, -1 or 0.
						DateTime xDT = DateTime.Parse(xText+"m");
						DateTime yDT = DateTime.Parse(yText+"m");
						if(xDT > yDT) 
						{
							compareResult = 1;
						} 
						else if (yDT > xDT) 
						{
							compareResult = -1;
						} 
						else 
						{
							compareResult = 0;
						}
						break;
					case 3:
						int xInt = int.Parse(xText);
						int yInt = int.Parse(yText);
						// Only the sign of the difference matters, so "10" against "3" gives 7 and
						// 10 sorts after 3, where a text comparison would put "10" first.
						compareResult = xInt-yInt;
						break;
				}
				// Descending order is produced by negating the ascending result, so equal items
				// stay at 0.
				if (order == SortOrder.Descending)
					// Invert the comparison result.
					compareResult *= -1;
			}
			catch (Exception)
			{
				compareResult = 0;
			}
			return compareResult;
		}
	}

	/// <summary>
	/// Holds one recording's color, font, band geometry and the prerendered corner pieces used to
	/// draw its band and header.
	/// </summary>
	public class RecordingInfo 
	{
		/// <summary>
		/// The scratch corner tiles are 12x12 pixels and are cut into 6x6 quarters; the header tile
		/// is 32x32 and gives a 16x16 quarter.
		/// </summary>
		private const int cornerWidth  = 12;
		private const int cornerHeight = 12;

		private const int cornerWidthB  = 32;
		private const int cornerHeightB = 32;

		/// <summary>
		/// Created once in the static constructor and shared by every instance for the black
		/// outlines.
		/// </summary>
		public static SolidBrush bandBorderBrush;
		public static Pen bandBorderPen;

		public bool IsVT;
		public Bitmap innerTop;
		public Bitmap innerBottom;
		public Bitmap outerTop;
		public Bitmap outerBottom;

		public Bitmap headerTopLeftCorner;
		public Bitmap headerInnerCorner;
		public Bitmap headerTopRightCorner;
		public Bitmap headerBottomRightCorner;


		public Font RecFont;
		public Brush paintBrush;
		public SolidBrush backBrush;
		public Color paintColor;

		public int id;
		public String recordingName;

		public ViewRecording parent;

		public bool singleton; // Not merged with any others

		public int leftBandMargin;
		public int bandWidth;
		public int rightBandMargin;

		public int ScreenCount;

		/// <summary>
		/// Absolute x positions, filled in by CalcBandLocation.
		/// </summary>
		public int xLeftBorder;
		public int xBand;
		public int xRightBorder;

		static RecordingInfo()
		{
            bandBorderBrush = new SolidBrush(Color.Black);
			bandBorderPen = new Pen(bandBorderBrush);
		}

		/// <summary>
		/// Matches the span that CalcBandLocation steps over; the extra 2 covers the two 1-pixel
		/// borders. For id 0 the width is 2+15+5+2 = 24; for other ids it is 27.
		/// </summary>
		public int totalBandWidth
		{
			get 
			{
				if (singleton) 
				{
					return 0;
				} 
				else 
				{
					return leftBandMargin+bandWidth+rightBandMargin+2;
				}
			}
		}

		public RecordingInfo(ViewRecording parent,
							 String recordingName,
							 	bool merge,
								 int id)
		{
			this.parent = parent;
			this.backBrush = new SolidBrush(parent.BackColor);

			this.RecFont = new Font(FontFamily.GenericSansSerif, 10);

			this.recordingName = recordingName;

			// Must run before CreateCorners, which reads paintBrush and paintColor, just as
			// backBrush must already be set.
			this.ResetIDandBands(id, merge);

			this.CreateCorners();
		}

		/// <summary>
		/// Releases the band brush from the latest ResetIDandBands call.
		/// </summary>
		public void Dispose()
		{
			this.paintBrush.Dispose();
		}


		/// <summary>
		/// Draws four 12x12 tiles, each a filled square with an outlined circle on top, in band
		/// color over parent back color, band over merge header color, or the reverse of each, plus
		/// a 32x32 header tile; it then copies single quarters of them into the public corner
		/// bitmaps.
		/// </summary>
		private void CreateCorners()
		{
			SolidBrush mergeHeaderBackBrush = new SolidBrush(RecMergeHeader.mergeHeaderBackColor);
			Brush bandColorBrush = this.paintBrush;

			// Tops:
			Bitmap topOuterBitmap = new Bitmap(cornerWidth, cornerHeight, PixelFormat.Format32bppArgb);
			Bitmap topInnerBitmap = new Bitmap(cornerWidth, cornerHeight, PixelFormat.Format32bppArgb);

			// Bottoms:
			Bitmap bottomOuterBitmap = new Bitmap(cornerWidth, cornerHeight, PixelFormat.Format32bppArgb);
			Bitmap bottomInnerBitmap = new Bitmap(cornerWidth, cornerHeight, PixelFormat.Format32bppArgb);

			// Inset by one pixel so the circle's outline stays inside the tile.
			Rectangle fillOuter = new Rectangle(1, 1, cornerWidth-2,	cornerHeight-2);
			Rectangle fillInner = new Rectangle(1, 1, cornerWidth-2,	cornerHeight-2);

			Graphics g = Graphics.FromImage(topOuterBitmap);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			g.FillRectangle(bandColorBrush, 0, 0, cornerWidth, cornerHeight);
			g.FillEllipse(this.backBrush, fillOuter);
			g.DrawEllipse(bandBorderPen, fillOuter);

			g = Graphics.FromImage(topInnerBitmap);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			g.FillRectangle(bandColorBrush, 0, 0, cornerWidth, cornerHeight);
			g.FillEllipse(mergeHeaderBackBrush, fillInner);
			g.DrawEllipse(bandBorderPen, fillInner);

			g = Graphics.FromImage(bottomOuterBitmap);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			g.FillRectangle(this.backBrush, 0, 0, cornerWidth, cornerHeight);
			g.FillEllipse(bandColorBrush, fillOuter);
			g.DrawEllipse(bandBorderPen, fillOuter);

			g = Graphics.FromImage(bottomInnerBitmap);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			g.FillRectangle(mergeHeaderBackBrush, 0, 0, cornerWidth, cornerHeight);
			g.FillEllipse(bandColorBrush, fillInner);
			g.DrawEllipse(bandBorderPen, fillInner);

			// Header 32x32
			Bitmap headerOuterBitmap = new Bitmap(cornerWidthB, cornerHeightB, PixelFormat.Format32bppArgb);

			Rectangle fillOuterB = new Rectangle(1, 1, cornerWidthB-2,	cornerHeightB-2); 

			g = Graphics.FromImage(headerOuterBitmap);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillRectangle(mergeHeaderBackBrush, 0, 0, cornerWidthB, cornerHeightB);
			g.FillEllipse(bandColorBrush, fillOuterB);
			g.DrawEllipse(bandBorderPen, fillOuterB);

			// ------

			Rectangle fillZero1 = new Rectangle(0, 0, 6, 6);
			Rectangle fillZero2 = new Rectangle(0, 0, 6, 6); 
			Rectangle fillInnerTop = new Rectangle(0, 6, 6, 6);
			Rectangle fillOuterTop = new Rectangle(6, 0, 6, 6);
			Rectangle fillOuterBottom = new Rectangle(6, 6, 6, 6);

			// ------

			Rectangle fillTopLeft = new Rectangle(0, 0, 16, 16);
			Rectangle fillTopRight = new Rectangle(0, 0, 16, 16);

			// ------ Corners

			this.innerTop = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.innerTop);
			g.DrawImage(topOuterBitmap,    fillZero1, fillInnerTop, GraphicsUnit.Pixel);

			this.innerBottom = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			this.innerBottom.MakeTransparent(this.paintColor);
			g = Graphics.FromImage(this.innerBottom);
			// Takes the top-left quarter of the same tile.
			g.DrawImage(topOuterBitmap,    fillZero1, fillZero2, GraphicsUnit.Pixel);

			this.outerTop = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.outerTop);
			// Takes the top-right quarter of the background-over-band tile; outerBottom below
			// takes its bottom-right quarter.
			g.DrawImage(bottomOuterBitmap,    fillZero1, fillOuterTop, GraphicsUnit.Pixel);

			this.outerBottom = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.outerBottom);
			g.DrawImage(bottomOuterBitmap,     fillZero1, fillOuterBottom, GraphicsUnit.Pixel);

			this.headerTopLeftCorner = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.headerTopLeftCorner);
			// Takes the top-left 16x16 quarter of the 32x32 header tile.
			g.DrawImage(headerOuterBitmap, fillTopLeft, fillTopRight, GraphicsUnit.Pixel);

			this.headerInnerCorner = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.headerInnerCorner);
			g.DrawImage(topInnerBitmap, fillZero1, fillZero2, GraphicsUnit.Pixel);
			
			this.headerTopRightCorner = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.headerTopRightCorner);
			g.DrawImage(bottomInnerBitmap, fillZero1, fillOuterTop, GraphicsUnit.Pixel);
			
			this.headerBottomRightCorner = new Bitmap(6, 6, PixelFormat.Format32bppArgb);
			g = Graphics.FromImage(this.headerBottomRightCorner);
			g.DrawImage(bottomInnerBitmap, fillZero1, fillOuterBottom, GraphicsUnit.Pixel);

			mergeHeaderBackBrush.Dispose();
			g.Dispose();
		}

		/// <summary>
		/// Sets the left margin to 2 for id 0 and 5 otherwise, fixes the band at 15 and the right
		/// margin at 5, and maps ids 0 to 5 to colors, with light gray for any other id. Each call
		/// makes a new paintBrush, but the corner bitmaps are not rebuilt here.
		/// </summary>
		public void ResetIDandBands(int newID, bool merge)
		{
			// IDs:
			// hi color A desaturated pastel blue 
			//		153-204-255 
			// super bright yellow
			//		255-255-153
			// pastel pink
			//      255-204-204
			// light orange
			//		255-204-102
			// mustard
			//		204-204-102
			// pastel purple
			// 		204-153-255
			
			this.id = newID;

			if (this.id == 0)
			{
				this.leftBandMargin = 2;
			}
			else
			{
				this.leftBandMargin = 5;
			}

			this.bandWidth = 15;
			this.rightBandMargin = 5;

			// A singleton reports a totalBandWidth of 0.
			if (merge) 
				this.singleton = false;
			else
				this.singleton = true;

			if (this.id == 0)
			{
				this.paintColor = Color.FromArgb(153,204,255);
			}
			else if (this.id == 1)
			{
				this.paintColor = Color.FromArgb(255,255,153);
			}
			else if (this.id == 2)
			{
				this.paintColor = Color.FromArgb(255,204,204);
			}
			else if (this.id == 3)
			{
				this.paintColor = Color.FromArgb(255,204,102);
			}
			else if (this.id == 4)
			{
				this.paintColor = Color.FromArgb(204,204,102);
			}
			else if (this.id == 5)
			{
				this.paintColor = Color.FromArgb(204,153,255);
			}
			else
			{
				this.paintColor = Color.LightGray;
			}
			this.paintBrush = new SolidBrush(this.paintColor);
		}

		/// <summary>
		/// Example: for xLeft 100 and id 1, xLeftBorder is 105, xBand 106 and xRightBorder 121, and
		/// it returns 127. The singleton flag is not consulted.
		/// </summary>
		public int CalcBandLocation(int xLeft)
		{	
			this.xLeftBorder = xLeft + this.leftBandMargin;
			this.xBand = this.xLeftBorder	+ 1;
			this.xRightBorder = this.xBand + this.bandWidth;
			return this.xRightBorder + 1 + this.rightBandMargin;		
		}

	} // END RecordingInfo class
} // END namespace
