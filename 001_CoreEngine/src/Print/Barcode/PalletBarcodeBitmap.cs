/*
 * Renders the pallet label. Create sets the caption texts, obtains the base bitmap, and fills the
 * top block and three bands stored in areas. Those cells receive the barcode number, order number,
 * pallet number, address and name. There is no date or phone cell, so areas holds only indices 0
 * to 3. The address caption depends on IsSelfTaking and must be set before the base is drawn,
 * since DrawBaseBitmap reads addressInfo and fioInfo.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CoreEngine.Print.Barcode {

    public class PalletBarcodeBitmap : BarcodeBitmapAstract {
        public override Bitmap Create(BarcodeInfoBase barcodeInfo) {
            // Create expects a PalletBarcodeInfo; other objects give null and fail at
            // IsSelfTaking.
            var lBarcodeInfo = barcodeInfo as PalletBarcodeInfo;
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

                    // The font is half the strip's height in inches. The number is drawn into
                    // barcodeNumberRect as is, without OffsetRectangle, at its bottom-right
                    // corner.
                    var barcodeFont = new Font("times new roman", barcodeNumberRect.Height / (float)DPI / 2,
                                               FontStyle.Bold, GraphicsUnit.Inch);
                    var farFormat = new StringFormat() { LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Far };
                    g.DrawString(
                        lBarcodeInfo.BarcodeNumber,
                        barcodeFont,
                        Brushes.Black,
                        barcodeNumberRect,
                        farFormat);
                    barcodeFont.Dispose();
                    farFormat.Dispose();

                    // The order number font starts at about 45% of the top block's height
                    // (height/DPI/2.2 inches), and the number is centred in that block.
                    var baseFont = new Font("times new roman", (float)(areas[0].Height / (float)DPI / 2.2),
                                        FontStyle.Bold, GraphicsUnit.Inch);

                    var font = GetFont(g, lBarcodeInfo.Number, baseFont, areas[0].Width);

                    g.DrawString(lBarcodeInfo.Number,
                                 font,

                                 Brushes.Black,
                                 OffsetRectangle(areas[0]), format);
                    if (font != baseFont) font.Dispose();
                    baseFont.Dispose();
                    format.Dispose();

                    // The pallet number fills the first band, fitted by GetFont starting from the
                    // shared 0.25-inch font.
                    var palleteFont = GetFont(g, lBarcodeInfo.PalleteNumber, extarnalFont, areas[1].Width);
                    g.DrawString(lBarcodeInfo.PalleteNumber,
                                 palleteFont, Brushes.Black,
                                 OffsetRectangle(areas[1]));
                    if (palleteFont != extarnalFont) palleteFont.Dispose();

                    var addressFont = GetFont(g, lBarcodeInfo.Address, extarnalFont, areas[2].Width);
                    g.DrawString(lBarcodeInfo.Address,
                                 addressFont,
                                 Brushes.Black,
                                 OffsetRectangle(areas[2]));
                    // extarnalFont serves the pallet, address and name fields, so only replacement
                    // fonts from GetFont are disposed after each field.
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
                // Uses the same geometry as BarcodeBitmap but without split halves. bmpheight 280
                // gives a 100-pixel top block, a 33-pixel barcode strip and three bands 60 apart,
                // drawn 59 tall.
                var rect0 = new Rectangle(offset, 0, width - 2, (int)(bmpheight / 2.8));
                barcodeNumberRect = rect0;
                barcodeNumberRect.Height = rect0.Height / 3;
                g.DrawRectangle(myPen, rect0);
                areas.Add(rect0);
                var dHeight = (bmpheight - rect0.Height) / 3;

                for (var i = 0; i < 3; i++) {
                    var rect = new Rectangle(offset, dHeight * i + rect0.Height, width - 2, dHeight - 1);
                    g.DrawRectangle(myPen, rect);

                    areas.Add(rect);
                }
               
                // The pallet caption is fixed text, while the address and name captions come from
                // fields set in Create.
                g.DrawString("Номер палеты:",
                             helperFont, Brushes.Black,
                             areas[1]);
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
