// Stand-in for the ZBar .NET binding (not served): decoder settings, with the values of zbar.h (zbar_config_t).
namespace ZBar
{
    public enum Config
    {
        Enable = 0,
        AddCheck = 1,
        EmitCheck = 2,
        ASCII = 3,
        MinimumLength = 0x20,
        MaximumLength = 0x21
    }
}
