/*
 * Loads the image named after a screen from the options' open folder and keeps a scaled thumbnail
 * of it, along with the font and brush for drawing the screen name. Subclasses call InitImage and
 * then set thumbNailWidth. That setter derives the thumbnail height from the image's aspect ratio
 * and regenerates the thumbnail.
 */
using System;
using System.Drawing;
using System.IO;

namespace VelriRen {
	public class ScreenHandler {

		public Image fullScreen;
		public RectangleF thumbRect;
		public Image thumbNail;
		protected int m_thumbNailWidth;
		protected int m_thumbNailHeight;
		public bool imageFound;
		public string screenName;
		protected SchemaOptions options;
		protected Font screenNameFont;
		protected SolidBrush screenNameBrush;

		protected string fileName;

		public virtual int thumbNailWidth {
			get {
				return m_thumbNailWidth;
			}
			set {
				if (m_thumbNailWidth != value) {
					m_thumbNailWidth = value;
					if (!imageFound)
						return;
					else {
						// The height keeps the full image's proportions: width 200 on an 800 by
						// 600 image gives 200 * 600 / 800 = 150. Without an image, only the width
						// is stored.
						float ratio = ((float)value * (float)fullScreen.Height)/(float)fullScreen.Width;
						m_thumbNailHeight = (int)ratio;
						CreateThumbnail(m_thumbNailWidth, m_thumbNailHeight);
					}
				}
			}
		}

		protected virtual void CreateThumbnail(int width, int height) {
			// The previous thumbnail is disposed before it is replaced.
			if (thumbNail != null) {
				thumbNail.Dispose();
			}
			thumbNail = fullScreen.GetThumbnailImage(width, height, thumbNailAbort, IntPtr.Zero);
		}

		public ScreenHandler(SchemaOptions options, string screenName) {
			this.options = options;
			InitImage(screenName);
		}

		public ScreenHandler(SchemaOptions options) {
			this.options = options;
		}


		protected void InitImage(string screenName) {
			this.screenName = screenName;
			// The path is folder\name.jpg. A missing file leaves imageFound false, and the name is
			// then drawn with the header font instead of the body font.
			fileName = options.FileOpenFolder + "\\" + screenName + ".jpg";
			if (File.Exists(fileName)) {
				imageFound = true;
				fullScreen = Image.FromFile(fileName);
			}
			else {
				imageFound = false;
			}

			screenNameBrush = new SolidBrush(Color.DarkGreen);
			if (imageFound) 
				screenNameFont = new Font(options.BodyFontString, options.BodyFontSize);
			else
				screenNameFont = new Font(options.HeaderFontString, options.HeaderFontSize);
		}

		~ScreenHandler() {
			if (imageFound) {
				CloseImage();
			}
			if (screenNameBrush != null) {
				screenNameBrush.Dispose();
			}
			if (screenNameFont != null) {
				screenNameFont.Dispose();
			}
		}


		public void CloseImage() {
			if (thumbNail != null) {
				thumbNail.Dispose();
				thumbNail = null;
			}
			if (fullScreen != null) {
				fullScreen.Dispose();
				fullScreen = null;
			}
			imageFound = false;
		}


		bool thumbNailAbort() { return true; }
	}
}
