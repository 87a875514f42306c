// Stand-in for the maker's CysaRio.Acord library: turns ACORD objects into XML documents and back.
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Serialization;

namespace CysaRio.Acord.Serializers
{
    /// <summary>
    /// Subclasses register an XmlSerializer under their own type from a static constructor; an
    /// instance then serializes with the serializer registered for its class (or the nearest base
    /// class), and otherwise with one built for the value's type.
    /// </summary>
    public class AcordSerializer
    {
        // XmlSerializers built with attribute overrides are not cached by the runtime and each
        // one emits a new assembly, so they are built once and kept here.
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new();

        protected static void RegisterSerializer(Type key, XmlSerializer serializer)
        {
            ArgumentNullException.ThrowIfNull(key);
            ArgumentNullException.ThrowIfNull(serializer);
            serializers[key] = serializer;
        }

        protected static XmlSerializer BuildSerializer(Type rootType, XmlAttributeOverrides overrides, Type[] extraTypes)
        {
            ArgumentNullException.ThrowIfNull(rootType);
            return new XmlSerializer(rootType, overrides ?? new XmlAttributeOverrides(), extraTypes ?? Type.EmptyTypes, null, null);
        }

        /// <summary>
        /// Writes value as an XML document without an XML declaration or xsi/xsd namespace
        /// declarations. Null properties are left out.
        /// </summary>
        public XmlDocument Serialize(object value)
        {
            ArgumentNullException.ThrowIfNull(value);

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);

            var document = new XmlDocument();
            using (var writer = document.CreateNavigator().AppendChild())
            {
                GetSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            return document;
        }

        public ACORD Deserialize(XmlDocument document)
        {
            ArgumentNullException.ThrowIfNull(document);

            using var reader = new XmlNodeReader(document);
            return (ACORD)GetSerializer(typeof(ACORD)).Deserialize(reader);
        }

        private XmlSerializer GetSerializer(Type valueType)
        {
            for (var type = GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                if (serializers.TryGetValue(type, out var registered))
                    return registered;
            }
            return serializers.GetOrAdd(valueType, t => BuildSerializer(t, null, null));
        }
    }
}
