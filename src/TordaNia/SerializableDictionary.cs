/*
 * A Dictionary that writes and reads itself as XML through IXmlSerializable. Each entry becomes an
 * item element with key and value children, and each of those is handled by its own XmlSerializer.
 * The value serializer is told about extra types: those added through AddIncludeType, or recorded
 * by Add when a value's runtime type derives from TValue. When the list is empty,
 * LowSpeedDrawerProperties is the only extra type. SerializableDictionaryIncludeAttribute simply
 * holds a Type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace TordaNia
{
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Grows by one for each Add of a derived value, so the same type can appear many times.
        /// </summary>
        List<Type> includeTypes = new List<Type>();
        
        public void AddIncludeType(Type includeType)
        {
            includeTypes.Add(includeType);
        }

        /// <summary>
        /// Hides Dictionary.Add rather than overriding it, so calls made through a base Dictionary
        /// reference record no types. base.Add throws on a duplicate key before anything is
        /// recorded.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            base.Add(key, value);

            // auto include derived types of TValue
            if (value != null && value.GetType().IsSubclassOf(typeof(TValue)))
            {
                includeTypes.Add(value.GetType());
            }
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Derived value types must already be in includeTypes before reading, or their elements
        /// cannot be deserialized. Entries go through this.Add, so derived types read here are
        /// recorded for the next write.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {            
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));

            XmlSerializer valueSerializer;
            
            if (includeTypes.Count > 0)
            {
                valueSerializer = new XmlSerializer(typeof(TValue), includeTypes.ToArray());
            }
            else
            {
                valueSerializer = new XmlSerializer(typeof(TValue), new[] { typeof(LowSpeedDrawerProperties) });
            }

            // An empty wrapper element has no end tag, so after Read moves past it there is
            // nothing left to consume.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace, so the loop test sees the next item or the wrapper's end
                // element.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag, leaving the reader after the dictionary.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the items. With IXmlSerializable, the calling XmlSerializer writes the
        /// surrounding element, so ReadXml must consume that element while WriteXml must not write
        /// it.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));

            XmlSerializer valueSerializer;
            if (includeTypes.Count > 0)
            {
                valueSerializer = new XmlSerializer(typeof(TValue), includeTypes.ToArray());
            }
            else
            {
                valueSerializer = new XmlSerializer(typeof(TValue), new[] { typeof(LowSpeedDrawerProperties) });
            }
            
            

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }

    /// <summary>
    /// Can be applied several times to one property or field, once for each type to include.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class SerializableDictionaryIncludeAttribute : Attribute
    {
        private Type includeType;

        public SerializableDictionaryIncludeAttribute(Type type)
        {
            includeType = type;
        }

        public Type IncludeType
        {
            get { return includeType; }
        }
    }
}
