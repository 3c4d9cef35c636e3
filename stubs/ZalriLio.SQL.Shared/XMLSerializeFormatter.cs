// Stand-in for the maker's shared library ZalriLio.SQL.Shared: saves a tree of
// IZalriLioSerializable objects to an XML file and loads it back. Each object is an element
// carrying the type name registered with AddType and the version it was written at; each value
// is a child element named by its key. Values written with WriteEncrypted are kept AES-encrypted
// with the current user's key (see UserKeyCipher).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace ZalriLio.SQL.Shared
{
    public class XMLSerializeFormatter : ISerializeFormatter
    {
        private const string TypeAttribute = "type";
        private const string VersionAttribute = "version";
        private const string NullAttribute = "null";
        private const string EncryptedAttribute = "encrypted";

        // Shared by the formatter of the root and those of the objects below it, so a type
        // registered while reading one object is known to all.
        private readonly Dictionary<string, Type> typesByName;
        private readonly Dictionary<Type, string> namesByType;

        // The element whose children this formatter reads or writes.
        private readonly XmlElement current;

        public XMLSerializeFormatter()
        {
            this.typesByName = new Dictionary<string, Type>();
            this.namesByType = new Dictionary<Type, string>();
        }

        private XMLSerializeFormatter(XMLSerializeFormatter parent, XmlElement element)
        {
            this.typesByName = parent.typesByName;
            this.namesByType = parent.namesByType;
            this.current = element;
        }

        public void AddType(string typeName, Type type)
        {
            this.typesByName[typeName] = type;
            this.namesByType[type] = typeName;
        }

        /// <summary>Writes obj, registered under typeName, as the root element of a new XML file.</summary>
        public void SerializeRootObject(string filename, string typeName, IZalriLioSerializable obj, int version)
        {
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = document.CreateElement(XmlConvert.EncodeLocalName(typeName));
            document.AppendChild(root);
            WriteObjectInto(root, typeName, obj, version);
            document.Save(filename);
        }

        /// <summary>Reads the object of the registered type typeName kept in the root element elementName.</summary>
        public object DeserializeRootObject(string filename, string elementName, string typeName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(filename);
            XmlElement root = document.DocumentElement;
            if (root == null || root.LocalName != XmlConvert.EncodeLocalName(elementName))
                throw new SerializationException(String.Format("'{0}' has no root element '{1}'.", filename, elementName));
            return ReadObjectFrom(root, typeName);
        }

        #region ISerializeFormatter writes

        public void Write(string name, string value)
        {
            XmlElement element = AddChild(name);
            if (value == null)
                element.SetAttribute(NullAttribute, "true");
            else
                element.InnerText = value;
        }

        public void Write(string name, int value)
        {
            AddChild(name).InnerText = XmlConvert.ToString(value);
        }

        public void Write(string name, bool value)
        {
            AddChild(name).InnerText = XmlConvert.ToString(value);
        }

        public void Write(string name, Type type, IZalriLioSerializable value, int version)
        {
            XmlElement element = AddChild(name);
            if (value == null)
                element.SetAttribute(NullAttribute, "true");
            else
                WriteObjectInto(element, TypeNameOf(type), value, version);
        }

        public void Write(string name, IList list)
        {
            XmlElement element = AddChild(name);
            if (list == null)
            {
                element.SetAttribute(NullAttribute, "true");
                return;
            }

            element.SetAttribute(TypeAttribute, TypeNameOf(list.GetType()));
            foreach (object item in list)
            {
                IZalriLioSerializable serializable = item as IZalriLioSerializable;
                if (serializable == null)
                    throw new SerializationException(String.Format("An item of list '{0}' is not serializable.", name));
                string itemTypeName = TypeNameOf(item.GetType());
                XmlElement itemElement = element.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(itemTypeName));
                element.AppendChild(itemElement);
                WriteObjectInto(itemElement, itemTypeName, serializable, serializable.Version);
            }
        }

        public void WriteEncrypted(string name, string value)
        {
            XmlElement element = AddChild(name);
            if (value == null)
            {
                element.SetAttribute(NullAttribute, "true");
                return;
            }
            element.SetAttribute(EncryptedAttribute, "true");
            element.InnerText = UserKeyCipher.Encrypt(value);
        }

        #endregion

        #region ISerializeFormatter reads

        public string ReadString(string name)
        {
            XmlElement element = FindChild(name);
            if (IsNull(element))
                return null;
            if (element.GetAttribute(EncryptedAttribute) == "true")
                return UserKeyCipher.Decrypt(element.InnerText);
            return element.InnerText;
        }

        public int ReadInt(string name)
        {
            return XmlConvert.ToInt32(FindChild(name).InnerText);
        }

        public bool ReadBool(string name)
        {
            return XmlConvert.ToBoolean(FindChild(name).InnerText);
        }

        public IZalriLioSerializable ReadObject(string name)
        {
            XmlElement element = FindChild(name);
            if (IsNull(element))
                return null;
            return ReadObjectFrom(element, element.GetAttribute(TypeAttribute));
        }

        public IList ReadList(string name)
        {
            XmlElement element = FindChild(name);
            if (IsNull(element))
                return null;

            IList list = (IList)Activator.CreateInstance(TypeOf(element.GetAttribute(TypeAttribute)));
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement itemElement = node as XmlElement;
                if (itemElement != null)
                    list.Add(ReadObjectFrom(itemElement, XmlConvert.DecodeName(itemElement.LocalName)));
            }
            return list;
        }

        #endregion

        #region Helpers

        private void WriteObjectInto(XmlElement element, string typeName, IZalriLioSerializable obj, int version)
        {
            element.SetAttribute(TypeAttribute, typeName);
            element.SetAttribute(VersionAttribute, XmlConvert.ToString(version));
            obj.Serialize(new XMLSerializeFormatter(this, element));
        }

        private IZalriLioSerializable ReadObjectFrom(XmlElement element, string typeName)
        {
            IZalriLioSerializable obj = Activator.CreateInstance(TypeOf(typeName), true) as IZalriLioSerializable;
            if (obj == null)
                throw new SerializationException(String.Format("Type '{0}' is not serializable.", typeName));
            int version = XmlConvert.ToInt32(element.GetAttribute(VersionAttribute));
            // The object reads its own fields, gating them on the version it was written at.
            obj.Deserialize(version, new XMLSerializeFormatter(this, element));
            return obj;
        }

        private XmlElement AddChild(string name)
        {
            if (this.current == null)
                throw new InvalidOperationException("Values are written from an object's Serialize.");
            XmlElement element = this.current.OwnerDocument.CreateElement(XmlConvert.EncodeLocalName(name));
            this.current.AppendChild(element);
            return element;
        }

        private XmlElement FindChild(string name)
        {
            if (this.current == null)
                throw new InvalidOperationException("Values are read from an object's Deserialize.");
            XmlElement element = this.current[XmlConvert.EncodeLocalName(name)];
            if (element == null)
                throw new SerializationException(String.Format("'{0}' has no value '{1}'.", XmlConvert.DecodeName(this.current.LocalName), name));
            return element;
        }

        private static bool IsNull(XmlElement element)
        {
            return element.GetAttribute(NullAttribute) == "true";
        }

        private string TypeNameOf(Type type)
        {
            string typeName;
            if (!this.namesByType.TryGetValue(type, out typeName))
                throw new SerializationException(String.Format("Type '{0}' has not been added with AddType.", type));
            return typeName;
        }

        private Type TypeOf(string typeName)
        {
            Type type;
            if (!this.typesByName.TryGetValue(typeName, out type))
                throw new SerializationException(String.Format("Type name '{0}' has not been added with AddType.", typeName));
            return type;
        }

        #endregion
    }
}
