// Stand-in for the maker's shared library ZalriLio.SQL.Shared: the contract of an object that
// saves itself through an ISerializeFormatter and reads itself back at the version it was saved at.
namespace ZalriLio.SQL.Shared
{
    public interface IZalriLioSerializable
    {
        /// <summary>Writes this object's fields to the formatter.</summary>
        void Serialize(ISerializeFormatter formatter);

        /// <summary>Reads this object's fields back; version is the Version the object was written at.</summary>
        bool Deserialize(int version, ISerializeFormatter formatter);

        /// <summary>The version Serialize writes at.</summary>
        int Version { get; }
    }
}
