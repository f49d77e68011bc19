/*
 * File categories; Unknown comes first, so it is the enum's default value.
 */
namespace CoreEngine.Validator
{
    public enum FileType
    {
        Unknown,
        Image,
        Tiff,
        Pdf,
        Archive
    }
} 
