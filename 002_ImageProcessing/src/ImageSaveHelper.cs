namespace ImageProcessing
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Сохранение изображений в файлы
    /// </summary>
    public static class ImageSaveHelper
    {
        /// <summary>
        /// Сохраняет count страниц getPage(0)..getPage(count - 1) в один многостраничный TIFF; картинки
        /// не освобождает. Файл пишется здесь же (RGB без сжатия и без разрешения, как и TIFF из
        /// libgdiplus), т.к. libgdiplus (Mono) не умеет SaveAdd.
        /// </summary>
        public static void SaveToTiff(int count, string path, Func<int, Bitmap> getPage)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // "II" - порядок байт от младшего, 42 - признак TIFF, затем смещение первой страницы (IFD)
                writer.Write((ushort)0x4949);
                writer.Write((ushort)42);
                long nextPageLink = writer.BaseStream.Position;
                writer.Write(0u);

                for (int i = 0; i < count; i++)
                {
                    Bitmap page = getPage(i);
                    uint width = (uint)page.Width;
                    uint height = (uint)page.Height;

                    uint dataOffset = Position(writer);
                    BitmapData data = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                    try
                    {
                        var row = new byte[width * 3];
                        for (int y = 0; y < page.Height; y++)
                        {
                            Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                            // GDI+ хранит BGR, в TIFF - RGB
                            for (int x = 0; x < row.Length; x += 3)
                            {
                                byte blue = row[x];
                                row[x] = row[x + 2];
                                row[x + 2] = blue;
                            }

                            writer.Write(row);
                        }
                    }
                    finally
                    {
                        page.UnlockBits(data);
                    }

                    // Смещения в TIFF должны быть четными
                    if (writer.BaseStream.Position % 2 != 0)
                    {
                        writer.Write((byte)0);
                    }

                    uint bitsOffset = Position(writer);
                    writer.Write((ushort)8);
                    writer.Write((ushort)8);
                    writer.Write((ushort)8);
                    uint pageOffset = Position(writer);
                    writer.BaseStream.Position = nextPageLink;
                    writer.Write(pageOffset);
                    writer.BaseStream.Position = pageOffset;

                    // Теги по возрастанию; типы: 3 - SHORT, 4 - LONG
                    writer.Write((ushort)9);
                    WriteTag(writer, 256, 4, 1, width);
                    WriteTag(writer, 257, 4, 1, height);
                    WriteTag(writer, 258, 3, 3, bitsOffset);
                    WriteTag(writer, 259, 3, 1, 1); // без сжатия
                    WriteTag(writer, 262, 3, 1, 2); // RGB
                    WriteTag(writer, 273, 4, 1, dataOffset);
                    WriteTag(writer, 277, 3, 1, 3);
                    WriteTag(writer, 278, 4, 1, height);
                    WriteTag(writer, 279, 4, 1, width * height * 3);
                    nextPageLink = writer.BaseStream.Position;
                    writer.Write(0u);
                }
            }
        }

        /// <summary>
        /// Записывает байты JPEG в файл
        /// </summary>
        public static void SaveBytesToJpeg(this byte[] data, string path)
        {
            File.WriteAllBytes(path, data);
        }

        private static uint Position(BinaryWriter writer)
        {
            return (uint)writer.BaseStream.Position;
        }

        /// <summary>
        /// Запись IFD: значение SHORT или LONG лежит в самой записи, иначе - смещение на него
        /// </summary>
        private static void WriteTag(BinaryWriter writer, ushort tag, ushort type, uint count, uint value)
        {
            writer.Write(tag);
            writer.Write(type);
            writer.Write(count);
            writer.Write(value);
        }
    }
}
