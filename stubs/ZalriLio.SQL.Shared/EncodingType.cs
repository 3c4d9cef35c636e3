// Stand-in for the maker's shared library ZalriLio.SQL.Shared: the encodings a script or an
// exported result can be saved with.
namespace ZalriLio.SQL.Shared
{
    public enum EncodingType
    {
        ASCII,
        UTF8,
        UTF8WithBom,
        UTF16
    }
}
