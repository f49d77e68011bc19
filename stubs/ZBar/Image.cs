// Stand-in for the ZBar .NET binding (not served): an image for libzbar (zbar_image_t), from Debian's libzbar.so.0.
namespace ZBar
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Изображение ZBar. Байты Data копируются в неуправляемую память, которая освобождается в Dispose.
    /// </summary>
    public class Image : IDisposable
    {
        private IntPtr _handle;

        private IntPtr _buffer;

        private byte[] _data;

        public Image()
            : this(NativeMethods.zbar_image_create())
        {
        }

        private Image(IntPtr handle)
        {
            _handle = handle;
        }

        internal IntPtr Handle
        {
            get { return _handle; }
        }

        public byte[] Data
        {
            get { return _data; }
            set
            {
                IntPtr buffer = Marshal.AllocHGlobal(value.Length);
                Marshal.Copy(value, 0, buffer, value.Length);
                NativeMethods.zbar_image_set_data(_handle, buffer, new UIntPtr((uint)value.Length), IntPtr.Zero);
                FreeBuffer();
                _buffer = buffer;
                _data = value;
            }
        }

        public uint Width
        {
            get { return NativeMethods.zbar_image_get_width(_handle); }
            set { NativeMethods.zbar_image_set_size(_handle, value, Height); }
        }

        public uint Height
        {
            get { return NativeMethods.zbar_image_get_height(_handle); }
            set { NativeMethods.zbar_image_set_size(_handle, Width, value); }
        }

        /// <summary>
        /// Формат точек (fourcc), например FourCC('Y', '8', '0', '0')
        /// </summary>
        public uint Format
        {
            get { return NativeMethods.zbar_image_get_format(_handle).ToUInt32(); }
            set { NativeMethods.zbar_image_set_format(_handle, new UIntPtr(value)); }
        }

        /// <summary>
        /// Символы, найденные в этом изображении последним сканированием
        /// </summary>
        public IEnumerable<Symbol> Symbols
        {
            get
            {
                var symbols = new List<Symbol>();
                for (IntPtr symbol = NativeMethods.zbar_image_first_symbol(_handle);
                     symbol != IntPtr.Zero;
                     symbol = NativeMethods.zbar_symbol_next(symbol))
                {
                    symbols.Add(new Symbol(symbol));
                }

                return symbols;
            }
        }

        public static uint FourCC(char c0, char c1, char c2, char c3)
        {
            return (uint)c0 | ((uint)c1 << 8) | ((uint)c2 << 16) | ((uint)c3 << 24);
        }

        /// <summary>
        /// Новое изображение в формате format; данные копирует и хранит сам libzbar
        /// </summary>
        public Image Convert(uint format)
        {
            IntPtr converted = NativeMethods.zbar_image_convert(_handle, new UIntPtr(format));
            if (converted == IntPtr.Zero)
            {
                throw new InvalidOperationException("ZBar cannot convert the image to this format");
            }

            return new Image(converted);
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                NativeMethods.zbar_image_destroy(_handle);
                _handle = IntPtr.Zero;
            }

            FreeBuffer();
        }

        private void FreeBuffer()
        {
            if (_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_buffer);
                _buffer = IntPtr.Zero;
            }
        }
    }
}
