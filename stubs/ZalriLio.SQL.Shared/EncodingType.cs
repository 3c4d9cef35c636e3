// Stand-in for the maker's shared library ZalriLio.SQL.Shared: the encodings a script or an
// exported result can be saved with. The first value is what a script opened from a file, or read
// from a record without an encoding, is saved with, so it is one that keeps every character.
namespace ZalriLio.SQL.Shared
{
    public enum EncodingType
    {
        UTF8,
        UTF8WithBom,
        UTF16,
        ASCII
    }
}
