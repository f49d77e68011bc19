/*
 * Renders the extended delivery label. DrawBaseBitmap draws a ten-cell grid with fixed captions
 * and records the cells in areas. Create then writes each ExtendedBarcodeInfo field into its cell
 * by index, following the numbered Russian comments. Long texts are fitted by the GetFont
 * override, which swaps in a smaller Arial font in steps, and by local rescaling for the phone
 * list, delivery date and barcode number. Create may rewrite DeliveryDate on the object it
 * receives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CoreEngine.Print.Barcode {
    public class ExtendedBarcodeBitmap : BarcodeBitmapAstract {
        /// <summary>
        /// Measures the text in the given font. If it fits the rectangle, textFont itself is
        /// returned. If not, a new Arial font is returned, sized by how far the text overflows:
        /// over 3.8 times the width divides the size by 1.7, over 2.8 times by 1.5, and over 1.8
        /// times by 1.27. Anything up to 1.8 times keeps the size. For example, 400 pixels of text
        /// in a 100-pixel cell gives size/1.7. The new font drops the input's family and style, and
        /// the caller must dispose it.
        /// </summary>
        protected override Font GetFont(Graphics g, string text, Font textFont, int rectangleWidth) {
            // A null text is measured as empty, so it fits and the given font comes back.
            text = text == null ? "" : text;

            var baseFont = textFont;

            var textSize = g.MeasureString(text, textFont).Width;

            if (textSize > rectangleWidth) {
                var size = textFont.Size;

                if (textSize > rectangleWidth*3.8)
                    size = (textFont.Size)/1.7f;
                else if (textSize > rectangleWidth*2.8)
                    size = (textFont.Size)/1.5f;
                else if (textSize > rectangleWidth*1.8)
                    size = (textFont.Size)/1.27f;

                baseFont = new Font("arial", size, GraphicsUnit.Inch);
            }
            return baseFont;
        }

        public override Bitmap Create(BarcodeInfoBase barcodeInfo) {
            // Create needs an ExtendedBarcodeInfo; any other object gives null and fails at the
            // first field read.
            var lBarcodeInfo = barcodeInfo as ExtendedBarcodeInfo;

            baseBitmap = CreateBaseBitmap();
            var outBitmap = baseBitmap;
            using (var g = Graphics.FromImage(outBitmap)) {
                // The horizontal format centres single values both ways. The vertical format puts
                // text at the bottom of its cell and is used for the try number.
                var stringFormatHorizontaly = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Center };
                var stringFormatVerticaly =new StringFormat(){LineAlignment = StringAlignment.Far, Alignment = StringAlignment.Center};
                using (var showFont = new Font("arial", 0.19f, GraphicsUnit.Inch)) {
                    //0 дата печати
                    var dateOfPrintFont = new Font("arial", 0.13f, GraphicsUnit.Inch);
                    g.DrawString(lBarcodeInfo.DateOfPrint,
                                 dateOfPrintFont,
                                 Brushes.Black,
                                 areas[0], stringFormatHorizontaly);
                    dateOfPrintFont.Dispose();

                    // 1 номер попытки
                    g.DrawString(lBarcodeInfo.TryNumber.ToString(),
                                showFont,
                                 Brushes.Black,
                                 areas[1], stringFormatVerticaly);

                    // 2 телефон
                    if (!string.IsNullOrEmpty(lBarcodeInfo.Phone)) {
                        var phoneFont = new Font("arial", 0.18f, GraphicsUnit.Inch);

                        // The phones are normalised to one comma-separated line. A result longer
                        // than 28 characters gets a font 0.71 times as large, so 0.18 inch becomes
                        // about 0.128 inch.
                        var preparedPhones = PreparePhones(lBarcodeInfo.Phone);

                        var preparedPhoneFont = GetPhoneFont(preparedPhones, phoneFont);
                        var phoneFormat = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Near };
                    g.DrawString(preparedPhones,
                                 preparedPhoneFont,
                                     Brushes.Black,
                                     areas[2],
                                     phoneFormat);

                    if (preparedPhoneFont != phoneFont) preparedPhoneFont.Dispose();
                    phoneFormat.Dispose();
                    phoneFont.Dispose();

                    }

                    // 3 адрес
                    var addressFont = GetFont(g, lBarcodeInfo.Address , showFont, areas[3].Width);
                    g.DrawString(lBarcodeInfo.Address,
                                 addressFont,
                                 Brushes.Black,
                                 areas[3]);
                    if (addressFont != showFont) addressFont.Dispose();

                    // 4 получатель
                    var nameFont = GetFont(g, lBarcodeInfo.Name, showFont, areas[4].Width);
                    g.DrawString(lBarcodeInfo.Name, 
                                nameFont, 
                                 Brushes.Black,
                                 areas[4]);
                    if (nameFont != showFont) nameFont.Dispose();

                    // 5 пожелания
                    var wishesFont = GetFont(g, lBarcodeInfo.Wishes, showFont, areas[5].Width);
                    g.DrawString(lBarcodeInfo.Wishes,
                                wishesFont, 
                                 Brushes.Black,
                                 areas[5]);
                    if (wishesFont != showFont) wishesFont.Dispose();

                    // 6 ТИП АДРЕСА
                    var receiverTypeBaseFont = new Font("arial", 0.5f, GraphicsUnit.Inch);
                    var receiverTypeFont = GetFont(g, lBarcodeInfo.ReceiverType, receiverTypeBaseFont, areas[6].Width);
                    g.DrawString(lBarcodeInfo.ReceiverType,
                                 receiverTypeFont,
                                 Brushes.Black,
                                 areas[6],
                                 stringFormatHorizontaly);
                    if (receiverTypeFont != receiverTypeBaseFont) receiverTypeFont.Dispose();
                    receiverTypeBaseFont.Dispose();

                    // 7 дата доставки
                    if (!string.IsNullOrEmpty(lBarcodeInfo.DeliveryDate)) {
                        var deliveryDataFont = new Font("arial", 0.16f, FontStyle.Bold, GraphicsUnit.Inch);

                        // приведём даты к красивому виду
                        DateTime tmpDate;
                        // Only a string that DateTime.TryParse rejects and that has more than five
                        // characters is reformatted. A parsable date or a short string is drawn as
                        // given in the 0.16-inch bold font.
                        if (!DateTime.TryParse(lBarcodeInfo.DeliveryDate, out tmpDate) && lBarcodeInfo.DeliveryDate.Length > 5) {
                            // The parts split on '/' are padded to three, so 'ABCDEF/GH' becomes
                            // 'ABCDEF', 'GH' and an empty third part. Any parts after the third
                            // are dropped.
                            var dateSl = lBarcodeInfo.DeliveryDate.Split(new char[] { '/' }).ToList();
                            if (dateSl.Count == 1) {
                                dateSl.Add("");
                                dateSl.Add("");
                            } else if (dateSl.Count == 2) {
                                dateSl.Add("");
                            }

                            // The first line keeps two parts and both slashes, and the second
                            // holds the third part. For example, 'ABC/DEF/GH' becomes 'ABC/DEF/'
                            // over 'GH'.
                            var EditedStr1 = dateSl[0] + "/" + dateSl[1] + "/";
                            var EditedStr2 = dateSl[2];

                            var MaxLenghtDeliveryDate1 = g.MeasureString(EditedStr1, deliveryDataFont).Width;
                            var MaxLenghtDeliveryDate2 = g.MeasureString(EditedStr2, deliveryDataFont).Width;

                            float MaxLenghtDeliveryDate;

                            MaxLenghtDeliveryDate = MaxLenghtDeliveryDate1 > MaxLenghtDeliveryDate2 ? MaxLenghtDeliveryDate1 : MaxLenghtDeliveryDate2;

                            // This writes the two-line form back into the caller's object, so
                            // DeliveryDate stays changed after Create returns.
                            lBarcodeInfo.DeliveryDate = EditedStr1 + "\n" + EditedStr2;

                            var firstDeliveryDataFont = deliveryDataFont;
                            // Scales the font so the wider line fills the cell width. For example,
                            // 0.16 inch with a 170-pixel cell and an 85-pixel widest line becomes
                            // 0.32 inch.
                            deliveryDataFont = new Font(deliveryDataFont.Name, (float)(deliveryDataFont.Size * (areas[7].Width / MaxLenghtDeliveryDate)), FontStyle.Bold, GraphicsUnit.Inch);
                            firstDeliveryDataFont.Dispose();

                        }
                        g.DrawString(lBarcodeInfo.DeliveryDate,
                                     deliveryDataFont,
                                     Brushes.Black,

                                     areas[7],
                                     stringFormatHorizontaly);
                        deliveryDataFont.Dispose();
                    }

                    // 8 номер ШК
                    var barcodeNumberFont = new Font("arial", 0.22f, FontStyle.Bold, GraphicsUnit.Inch);
                    // A null or empty barcode number draws nothing, but its font is still disposed
                    // below.
                    if (!string.IsNullOrEmpty(lBarcodeInfo.BarcodeNumber)) {
                        var MaxLenghtBarNumb = g.MeasureString(lBarcodeInfo.BarcodeNumber, barcodeNumberFont).Width;

                        // Numbers longer than seven characters are scaled to areas[7]'s width
                        // times 1.9 and drawn into areas[8]. A 200-pixel measured width against a
                        // 170-pixel column gives 0.22×0.85×1.9, about 0.355 inch. Shorter numbers
                        // keep 0.22 inch.
                        if (lBarcodeInfo.BarcodeNumber.Length > 7) {

                            var firstBarcodeNumberFont = barcodeNumberFont;
                            barcodeNumberFont = new Font("arial", (float)(barcodeNumberFont.Size * (areas[7].Width / MaxLenghtBarNumb) * 1.9), FontStyle.Bold, GraphicsUnit.Inch);
                            firstBarcodeNumberFont.Dispose();
                        }


                        g.DrawString(lBarcodeInfo.BarcodeNumber, barcodeNumberFont, Brushes.Black, areas[8], stringFormatHorizontaly)
                            ;
                    }
                    barcodeNumberFont.Dispose();
                    // 9 номер стопа
                    var minFont = new Font("arial", 0.15f, FontStyle.Bold, GraphicsUnit.Inch);
                    // The stop number goes into areas[9], the part of the lower-right cell to the
                    // right of its caption.
                    g.DrawString(lBarcodeInfo.NumberOfStop, minFont, Brushes.Black,
                                 areas[9], stringFormatHorizontaly);
                    minFont.Dispose();

                }
                stringFormatHorizontaly.Dispose();
            }
            return outBitmap;
        }

        /// <summary>
        /// The threshold applies to the prepared string, so separators count toward the 28
        /// characters. A longer string gets a new font at 71% size in the same family and regular
        /// style, and the caller owns it.
        /// </summary>
        private Font GetPhoneFont(string phone, Font font) {
            if (phone.Length > 28) {
                return new Font(font.Name, (float)(font.Size * 0.71), GraphicsUnit.Inch);
            }
            return font;
        }

        /// <summary>
        /// Splits on ',' and ';' and joins the pieces with ', '. Spaces inside each piece are
        /// removed by concatenating its space-separated parts, so '8 900 123, 8 901 456' becomes
        /// '8900123, 8901456'. A trailing separator adds an empty piece, which leaves a trailing ',
        /// '.
        /// </summary>
        private string PreparePhones(string phonesString) {
            string result = "";

            if (!string.IsNullOrEmpty(phonesString)) {
                string[] telephones = phonesString.Split(new char[] { ',', ';' });

                if (telephones != null) {
                    foreach (string telephone in telephones) {
                        if (!string.IsNullOrEmpty(result)) {
                            result += ", ";
                        }

                        telephone.Trim();
                        List<string> numbers = telephone.Split(new char[] { ' ' }).ToList<string>();

                        if (numbers == null || numbers.Count == 0) {
                            result += telephone;
                        } else {
                            foreach (string number in numbers) {
                                number.Trim();
                                result += number;

                            }
                        }

                    }
                }
            }

            
            return result;
        }

        /// <summary>
        /// Moves the rectangle down by 70% of helperFont's line height while keeping its size.
        /// helperFont is assigned in DrawBaseBitmap, so that must have run first.
        /// </summary>
        protected override Rectangle OffsetRectangle(Rectangle area) {
            return new Rectangle(area.X, area.Y + (int)(helperFont.Height * 0.7), area.Width, area.Height);
        }

        /// <summary>
        /// Gives the part of a cell to the right of a caption. X moves by the caption's measured
        /// width plus 7 pixels, while the width shrinks by the caption width only.
        /// </summary>
        private Rectangle OffsetRectangleRight(Graphics g, Rectangle area, Font font, string text) {
            var textSize = g.MeasureString(text, font).Width;

            return new Rectangle((int)(area.X + textSize) + 7, area.Y, (int)(area.Width - textSize),
                                 area.Height);
        }

        protected override void DrawBaseBitmap(Graphics g, int width, int bmpheight) {
            // Two pixels are taken off the width once here, and every block lambda below captures
            // this reduced value.
            width -= 2;
            helperFont = new Font("arial", 0.11f, GraphicsUnit.Inch); 
            using (var myPen = new Pen(Color.Black)) {

                // The header block has a top row height/2.5 tall, split at width/2.5 into areas[0]
                // (print date) and areas[1] (try number). Below it is a full-width areas[2] for
                // phones. With height 100 and width 598, the row is 40 tall and splits at 239.2.
                Action<string[], int> AddHeaderBlock = (titles, height) => {
                               var timesFont = new Font("arial", 0.12f, GraphicsUnit.Inch);

                    var height1 = height / 2.5f;
                    var width1 = width / 2.5f;
                    var width2 = width - width1;

                    var rect1 = new RectangleF(offset, 0, width1, height1);
                    g.DrawRectangle(myPen, rect1.X, rect1.Y, rect1.Width, rect1.Height);
                    areas.Add(Rectangle.Round(rect1));

                    var rect2 = new RectangleF(offset + width1, 0, width2, height1);
                    g.DrawRectangle(myPen, rect2.X, rect2.Y, rect2.Width, rect2.Height);
                    areas.Add(Rectangle.Round(rect2));


                    var middle = new StringFormat { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Near };

                    var rect3 = new RectangleF(offset, height1, width, height - height1);

                    g.DrawRectangle(myPen, rect3.X, rect3.Y, rect3.Width, rect3.Height);
                    areas.Add(Rectangle.Round(rect3));

             string tryInfo = "    № попытки доставки";
                   g.DrawString(tryInfo, timesFont, Brushes.Black,

                        areas[1], middle);
                    string phoneInfo = "  телефон:";
                    g.DrawString(phoneInfo, timesFont, Brushes.Black,
                        areas[2], middle);
                    // After the captions are drawn, areas[1] and areas[2] are narrowed to the
                    // space right of the captions, so Create writes its values beside them.
                    areas[1] = OffsetRectangleRight(g, areas[1], timesFont, tryInfo);
                    areas[2] = OffsetRectangleRight(g, areas[2], timesFont, phoneInfo);
                    middle.Dispose();
                    timesFont.Dispose();

                };



                // Adds one full-width cell at offsetHeight. The three calls below produce areas[3]
                // (address), areas[4] (name) and areas[5] (wishes).
                Action<string, int, int> AddIdBlock = (title, height, offsetHeight) => {

                    var rect0 = new Rectangle(offset, offsetHeight, width, height);
                    areas.Add(rect0);

                    g.DrawRectangle(myPen, rect0);

                };

                // The bottom block has a left sixth (areas[6], receiver type) and a width/3.5
                // column (areas[7], delivery date). The remaining width is split into an upper two
                // thirds (areas[8], barcode number) and a lower third (stop number). With width
                // 598, the columns are 99, 170 and 329 pixels.
                Action<int, int> AddBlockWithStop = (height, offsetHeight) => {
                    var width2 = width / 6;
                    var rect0 = new Rectangle(offset, offsetHeight, width2, height);
                    
                    
                    var width3 = (int) (width/3.5);
                    var rect03 = new Rectangle(offset + width2, offsetHeight, width3, height);
                    
                    
                    // height*2/3 is integer arithmetic before the float assignment, so a 104-pixel
                    // block gives 69, not 69.33.
                    float height1 = height*2/3;
                    var width1 = width - width2 - width3;
                    var rect1 = new RectangleF(offset + width2 + width3, offsetHeight, width1, height1);

                    var rect2 = new RectangleF(offset + width2 + width3, offsetHeight + height1, width1,
                                               height - height1);

                    areas.Add(rect0);
                    areas.Add(rect03);
                    g.DrawRectangle(myPen, rect0);
                    g.DrawRectangle(myPen, rect03);

                    g.DrawRectangle(myPen, Rectangle.Round(rect1));
                    g.DrawRectangle(myPen, Rectangle.Round(rect2));

                    areas.Add(Rectangle.Round(rect1));

                    var aligment = new StringFormat {LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Near};

                    float textSize;
                    string stopNumber =  "  номер стопа:";
                    textSize = g.MeasureString(stopNumber, helperFont).Width;

                    g.DrawString(stopNumber,
                                 helperFont ,Brushes.Black,
                                 Rectangle.Round(rect2), aligment);
                    aligment.Dispose();
                    // The stop-number cell is stored as the part to the right of its caption and
                    // becomes areas[9].
                    rect2 = new RectangleF(rect2.X + textSize, rect2.Y, rect2.Width - textSize, rect2.Height);
                    areas.Add(Rectangle.Round(rect2));
                    
                };

                int totalHeight = 0;
                // The header is bmpheight/5 tall, the three middle cells (int)(bmpheight/5.1)
                // each, and the bottom block takes the rest minus 2. For bmpheight 500 that gives
                // 100, then 98 each, then 104. The call order fixes the areas indices that Create
                // relies on.
                var firstH = bmpheight / 5;
                AddHeaderBlock(new []{"", "", ""}, firstH);
                totalHeight += firstH;
                
                var blockTitles = new []{"Адрес доставки", "ФИО получателя", "Пожелания по доставке"};
                var  secondH = (int) (bmpheight/5.1);


                for (int i = 0; i < blockTitles.Length; i++) {
                    AddIdBlock(blockTitles[i], secondH, firstH + secondH*i);
                    totalHeight += secondH;
                }
                AddBlockWithStop(bmpheight - totalHeight - 2, totalHeight);



            }
            g.Flush();
        }
    }
}
