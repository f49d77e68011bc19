/*
 * Renders the delivery label for a BarcodeInfo onto a bitmap. Create first picks the caption
 * texts, where the date and address captions depend on IsSelfTaking, then obtains the base bitmap
 * and writes each value into the rectangles stored in areas. DrawBaseBitmap draws the frame and
 * captions and records, in order, the top block, three equal bands, and the left and right halves
 * of the first band. Create relies on those indices: 0 for the order number, 2 for the address, 3
 * for the name, 4 for the date and 5 for the phones. It also relies on barcodeNumberRect.
 * DrawBaseBitmap reads the caption fields, so they must be set before the base is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CoreEngine.Print.Barcode {
    public class BarcodeBitmap : BarcodeBitmapAstract {
        public override Bitmap Create(BarcodeInfoBase barcodeInfo) {
            // The as-cast gives null for anything that is not a BarcodeInfo, and such input then
            // fails at the IsSelfTaking read.
            var lBarcodeInfo = barcodeInfo as BarcodeInfo;
            phoneInfo = "Телефон получателя:";
            fioInfo = "ФИО получателя";

            if (lBarcodeInfo.IsSelfTaking) {
                dateInfo = "Дата самовывоза:";
                addressInfo = "Адрес самовывоза";
            }
            else {
                dateInfo = "Дата доставки:";
                addressInfo = "Адрес доставки";
            }

            baseBitmap = CreateBaseBitmap();
            var outBitmap = baseBitmap;
            using (var g = Graphics.FromImage(outBitmap)) {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                var extarnalFont = new Font("times new roman", 0.25f, GraphicsUnit.Inch);

                using (var myPen = new Pen(Color.Black)) {
                    var format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Center;
                    // Font height is half the barcode strip's height, converted from pixels to
                    // inches through DPI. The barcode number is drawn against the strip's right
                    // edge, and the next call puts the pallet number at the left edge of the same
                    // strip.
                    var barcodeFont = new Font("times new roman", barcodeNumberRect.Height / (float) DPI / 2,
                                               FontStyle.Bold, GraphicsUnit.Inch);
                    var farFormat = new StringFormat() {Alignment = StringAlignment.Far};
                    g.DrawString(
                        lBarcodeInfo.BarcodeNumber,
                        barcodeFont,
                                 Brushes.Black,
                        OffsetRectangle(barcodeNumberRect),
                        farFormat);
                    barcodeFont.Dispose();
                    farFormat.Dispose();

                    var palleteFont = new Font("times new roman", barcodeNumberRect.Height / (float) DPI / 2,
                                               FontStyle.Bold, GraphicsUnit.Inch);
                    g.DrawString(
                        lBarcodeInfo.PalleteNumber,
                        palleteFont,
                        Brushes.Black,
                        OffsetRectangle(barcodeNumberRect));
                    palleteFont.Dispose();
                    // The order number font starts at the top block's height in inches divided by
                    // 2.2, about 45% of the block. GetFont may return a different font, and that
                    // font is disposed separately from baseFont.
                    var baseFont = new Font("times new roman", (float) (areas[0].Height / (float) DPI / 2.2),
                                        FontStyle.Bold, GraphicsUnit.Inch);

                    var font = GetFont(g, lBarcodeInfo.Number, baseFont, areas[0].Width);

                    g.DrawString(lBarcodeInfo.Number,
                                 font,

                                 Brushes.Black,
                                 OffsetRectangle(areas[0]), format);
                    if (font != baseFont) font.Dispose();
                    baseFont.Dispose();
                    format.Dispose();
                    g.DrawString(lBarcodeInfo.Date,
                                 extarnalFont,

                                 Brushes.Black,
                                 OffsetRectangle(areas[4]));

                    // A null Phone yields no entries, so nothing is drawn. Otherwise the text is
                    // split on ';' and ',' and each part goes on its own line.
                    var arphons = lBarcodeInfo.Phone != null ? lBarcodeInfo.Phone.Split(new[] {';', ','}) : new string[] {};
                    // With n parts, where n is more than one, the size is 0.25/(n*0.65) inch: two
                    // phones give about 0.192 inch and three about 0.128 inch. A single part keeps
                    // 0.25 inch.
                    var newFontHeight = arphons.Length > 1 ? 0.25f / (arphons.Length * 0.65f) : 0.25f;
                    var helpFont = new Font("times new roman", newFontHeight, GraphicsUnit.Inch);
                    var renct = areas[5];

                    foreach (var phone in arphons) {
                        g.DrawString(phone.Trim(),
                                     helpFont,

                                     Brushes.Black,
                                     OffsetRectangle(renct));
                        // Font size is in inches, so size times DPI is the pixel step down to the
                        // next phone's line.
                        renct.Y = (int) (renct.Y + helpFont.Size * DPI);
                    }
                    helpFont.Dispose();

                    var addressFont = GetFont(g, lBarcodeInfo.Address, extarnalFont, areas[2].Width);
                    g.DrawString(lBarcodeInfo.Address,
                                 addressFont,
                                 Brushes.Black,
                                 OffsetRectangle(areas[2]));
                    // extarnalFont is still needed for the name field, so only a font that GetFont
                    // created in its place is disposed here.
                    if (addressFont != extarnalFont) addressFont.Dispose();
                    var nameFont = GetFont(g, lBarcodeInfo.Name, extarnalFont, areas[3].Width);
                    g.DrawString(lBarcodeInfo.Name,
                                 nameFont,
                                 Brushes.Black,
                                 OffsetRectangle(areas[3]));
                    if (nameFont != extarnalFont) nameFont.Dispose();
                }
                extarnalFont.Dispose();

                g.Flush();
            }
            return outBitmap;
        }

        protected override void DrawBaseBitmap(Graphics g, int width, int bmpheight) {
            helperFont = new Font("times new roman", 0.15f, GraphicsUnit.Inch);

            using (var myPen = new Pen(Color.Black)) {
                // The top block is bmpheight/2.8 tall, and its upper third becomes
                // barcodeNumberRect. For bmpheight 280 that gives a 100-pixel block with a
                // 33-pixel strip.
                var rect0 = new Rectangle(offset, 0, width - 2, (int) (bmpheight / 2.8));
                barcodeNumberRect = rect0;
                barcodeNumberRect.Height = rect0.Height / 3;
                g.DrawRectangle(myPen, rect0);
                areas.Add(rect0);
                // The remaining height is split into three bands. With bmpheight 280, dHeight is
                // 60, the bands start at y 100, 160 and 220, and each is drawn 59 pixels tall.
                var dHeight = (bmpheight - rect0.Height)/3;

                for (var i = 0; i < 3; i++) {
                    var rect = new Rectangle(offset, dHeight*i + rect0.Height, width - 2, dHeight - 1);
                    g.DrawRectangle(myPen, rect);
                    areas.Add(rect);
                
                }

                // areas[4] and areas[5] are the left and right halves of the first band. Create
                // writes the date into the left half and the phones into the right half, and never
                // draws into areas[1] itself.
                areas.Add(new Rectangle(areas[1].X, areas[1].Y, areas[1].Width/2, areas[1].Height));
                g.DrawRectangle(myPen, areas[4]);
                areas.Add(new Rectangle(width/2 + offset, areas[1].Y, areas[1].Width/2, areas[1].Height));
                g.DrawString(dateInfo,
                             helperFont, Brushes.Black,
                             areas[4]);
                g.DrawString(phoneInfo, helperFont, Brushes.Black,
                             areas[5]);


                g.DrawString(addressInfo,
                             helperFont, Brushes.Black,
                             areas[2]);
                g.DrawString(fioInfo,
                             helperFont, Brushes.Black,
                             areas[3]);
            }

            g.Flush();
        }
    }
}
