// Stand-in for the ZBar .NET binding (not served): the calls into Debian's libzbar.so.0 (package libzbar0).
namespace ZBar
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Функции libzbar; unsigned long из zbar.h передается как UIntPtr (на Linux он размером с указатель).
    /// </summary>
    internal static class NativeMethods
    {
        private const string Library = "libzbar.so.0";

        [DllImport(Library)]
        internal static extern IntPtr zbar_image_create();

        [DllImport(Library)]
        internal static extern void zbar_image_destroy(IntPtr image);

        [DllImport(Library)]
        internal static extern void zbar_image_set_format(IntPtr image, UIntPtr format);

        [DllImport(Library)]
        internal static extern UIntPtr zbar_image_get_format(IntPtr image);

        [DllImport(Library)]
        internal static extern void zbar_image_set_size(IntPtr image, uint width, uint height);

        [DllImport(Library)]
        internal static extern uint zbar_image_get_width(IntPtr image);

        [DllImport(Library)]
        internal static extern uint zbar_image_get_height(IntPtr image);

        [DllImport(Library)]
        internal static extern void zbar_image_set_data(IntPtr image, IntPtr data, UIntPtr length, IntPtr cleanup);

        [DllImport(Library)]
        internal static extern IntPtr zbar_image_convert(IntPtr image, UIntPtr format);

        [DllImport(Library)]
        internal static extern IntPtr zbar_image_first_symbol(IntPtr image);

        [DllImport(Library)]
        internal static extern IntPtr zbar_symbol_next(IntPtr symbol);

        [DllImport(Library)]
        internal static extern IntPtr zbar_symbol_get_data(IntPtr symbol);

        [DllImport(Library)]
        internal static extern uint zbar_symbol_get_data_length(IntPtr symbol);

        [DllImport(Library)]
        internal static extern int zbar_symbol_get_quality(IntPtr symbol);

        [DllImport(Library)]
        internal static extern IntPtr zbar_image_scanner_create();

        [DllImport(Library)]
        internal static extern void zbar_image_scanner_destroy(IntPtr scanner);

        [DllImport(Library)]
        internal static extern int zbar_image_scanner_set_config(IntPtr scanner, SymbolType symbology, Config config, int value);

        [DllImport(Library)]
        internal static extern int zbar_scan_image(IntPtr scanner, IntPtr image);
    }
}
