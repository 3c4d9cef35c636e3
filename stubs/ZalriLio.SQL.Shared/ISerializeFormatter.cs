// Stand-in for the maker's shared library ZalriLio.SQL.Shared: the named reads and writes an
// IZalriLioSerializable object makes on the formatter that saves or loads it.
using System;
using System.Collections;

namespace ZalriLio.SQL.Shared
{
    public interface ISerializeFormatter
    {
        /// <summary>Maps a type name kept in the file to a type.</summary>
        void AddType(string typeName, Type type);

        void Write(string name, string value);
        void Write(string name, int value);
        void Write(string name, bool value);

        /// <summary>Writes an object (or null) of the given registered type at the given version.</summary>
        void Write(string name, Type type, IZalriLioSerializable value, int version);

        /// <summary>Writes a list of registered type whose items are objects of registered types.</summary>
        void Write(string name, IList list);

        /// <summary>Writes a string encrypted for the current user; ReadString decrypts it.</summary>
        void WriteEncrypted(string name, string value);

        string ReadString(string name);
        int ReadInt(string name);
        bool ReadBool(string name);
        IZalriLioSerializable ReadObject(string name);
        IList ReadList(string name);
    }
}
