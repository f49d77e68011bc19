// Stand-in for the ZBar .NET binding (not served): a decoded symbol of libzbar (zbar_symbol_t), from Debian's libzbar.so.0.
namespace ZBar
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Найденный штрих-код; значения копируются из libzbar, пока жив его образ
    /// </summary>
    public class Symbol
    {
        internal Symbol(IntPtr symbol)
        {
            var bytes = new byte[NativeMethods.zbar_symbol_get_data_length(symbol)];
            Marshal.Copy(NativeMethods.zbar_symbol_get_data(symbol), bytes, 0, bytes.Length);
            Data = Encoding.UTF8.GetString(bytes);
            Quality = NativeMethods.zbar_symbol_get_quality(symbol);
        }

        public string Data { get; private set; }

        public int Quality { get; private set; }
    }
}
