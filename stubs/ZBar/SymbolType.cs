// Stand-in for the ZBar .NET binding (not served): symbol types, with the values of zbar.h (zbar_symbol_type_t).
namespace ZBar
{
    public enum SymbolType
    {
        EAN8 = 8,
        EAN13 = 13,
        I25 = 25,
        CODE39 = 39
    }
}
