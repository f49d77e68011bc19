/*
 * Base for drawing a fixed-size label bitmap; the defaults of 3.9 by 2.8 inches at 300 DPI give
 * 1170 by 840 pixels. CreateBaseBitmap paints the white canvas, clears areas and calls the
 * subclass's DrawBaseBitmap. GetFont reads areas[3] and OffsetRectangle reads helperFont, so both
 * must be set before those are called.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CoreEngine.Print.Barcode
{
    public abstract class BarcodeBitmapAstract:IDisposable
    {
        public double PictureWidthInches { get; set; }
        public double PictureHeightInches { get; set; }
        public int DPI { get; set; }

        protected Bitmap baseBitmap;
        protected List<Rectangle> areas = new List<Rectangle>();
        protected Rectangle barcodeNumberRect;
        protected Font helperFont;

        protected string dateInfo;
        protected string phoneInfo;
        protected string addressInfo;
        protected string fioInfo;

        protected int offset;

        public BarcodeBitmapAstract()
        {
            PictureWidthInches = 3.9;
            PictureHeightInches = 2.8;
            DPI = 300;
            // Computed once: 3.9 * 300 / 25 = 46.8, truncated to 46. Later changes to width or DPI
            // do not update it.
            offset = (int)(PictureWidthInches * DPI / 25);
        }

        public abstract Bitmap Create(BarcodeInfoBase info);

        protected Bitmap CreateBaseBitmap()
        {
            // The new bitmap goes to the caller and is not stored in the baseBitmap field that
            // Dispose releases.
            Bitmap baseBitmap = new Bitmap((int)(PictureWidthInches * DPI), (int)(PictureHeightInches * DPI));
            baseBitmap.SetResolution(DPI, DPI);

            // This leaves offset pixels on the left and 3*offset on the right: 1170 - 4*46 = 986
            // pixels wide, starting at x 46.
            int pictureWidth = baseBitmap.Width - 4 * offset;
            using (Graphics g = Graphics.FromImage(baseBitmap))
            {
                g.Clear(Color.White);
                g.FillRectangle(new SolidBrush(Color.White), new Rectangle(offset, 0, pictureWidth, baseBitmap.Height));
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;

                areas.Clear();
                DrawBaseBitmap(g, pictureWidth, baseBitmap.Height);
                return baseBitmap;
            }
        }
        
        protected abstract void DrawBaseBitmap(Graphics g, int width, int bmpheight);

        protected virtual Font GetFont(Graphics g, string text, Font textFont, int rectangleWidth)
        {
            Font result = textFont;
            SizeF size = g.MeasureString(text, textFont);
            // Shrinks once, without measuring again. The size is divided by 1.5 if the text is
            // wider than 2.3 times areas[3].Width, else by 1.3, and the result is read as inches
            // whatever unit textFont had.
            if (size.Width > rectangleWidth)
            {
                float k;
                if (size.Width > areas[3].Width * 2.3)
                {
                    k = textFont.Size / 1.5f;
                }
                else
                {
                    k = textFont.Size / 1.3f;
                }

                result = new Font(textFont.Name, k, textFont.Style, GraphicsUnit.Inch);
            }
            return result;
        }

        public virtual void Dispose()
        {
            baseBitmap?.Dispose();
        }

        protected virtual Rectangle OffsetRectangle(Rectangle area)
        {
            Rectangle result = area;
            // Rectangle is a struct, so area is unchanged; in integer math a helperFont.Height of
            // 20 at 300 DPI moves the copy down 60 pixels.
            result.Y += (helperFont.Height) * DPI / 100;
            return result;
        }
    }
}
