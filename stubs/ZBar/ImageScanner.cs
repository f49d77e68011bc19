// Stand-in for the ZBar .NET binding (not served): the image scanner of libzbar (zbar_image_scanner_t), from Debian's libzbar.so.0.
namespace ZBar
{
    using System;

    /// <summary>
    /// Сканер штрих-кодов на изображении
    /// </summary>
    public class ImageScanner : IDisposable
    {
        private IntPtr _handle = NativeMethods.zbar_image_scanner_create();

        public void SetConfiguration(SymbolType symbology, Config config, int value)
        {
            NativeMethods.zbar_image_scanner_set_config(_handle, symbology, config, value);
        }

        /// <summary>
        /// Сканирует изображение (формат Y800), найденное доступно в image.Symbols; возвращает число символов
        /// </summary>
        public int Scan(Image image)
        {
            return NativeMethods.zbar_scan_image(_handle, image.Handle);
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                NativeMethods.zbar_image_scanner_destroy(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }
}
