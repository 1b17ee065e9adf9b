/*
 * Stores string-keyed values and converts them to and from XML whose root "format" holds one
 * "pair" element per entry, plus an optional "categories" block built from a nested dictionary
 * stored under the key "categories". WriteXml and ToString produce the XML, and ReadXml and
 * FromString parse it back. Both readers restore only the pair entries, as strings, and skip the
 * categories block, so values read back are strings whatever type they were stored as.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WDUtilities
{
    #region Serializable Dictionary Class
    /// <summary>
    /// This root name matches the element that ReadXml expects and that WriteXml writes when it
    /// starts a document itself.
    /// </summary>
    [XmlRoot("format")]
    public class SerializableDictionary : Dictionary<string, object>, IXmlSerializable
    {
        #region Constructor
        public SerializableDictionary()
        {
        }
        #endregion
	
        #region IXmlSerializable Implementation
        public XmlSchema GetSchema()
        {
            return null;
        }
        
        /// <summary>
        /// Adds each pair's key and val attributes as string entries. A repeated key makes Add
        /// throw ArgumentException, and a pair with no key attribute passes a null key, which
        /// throws ArgumentNullException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Tested on the root before ReadStartElement moves into its children.
            reader.MoveToContent();
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("format");
			
            if (!wasEmpty)
            {
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name.Equals("pair"))
                    {
                        string key = reader.GetAttribute("key");
                        string val = reader.GetAttribute("val");
                        Add(key, val);
                        // Moves past the pair element, which WriteXml writes with no content.
                        reader.Read();
                    }
                    else if (reader.Name.Equals("categories"))
                        reader.Skip();
                    else
                        reader.Skip();
                }
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // At document start, such as in ToString, the XML declaration and the root are written
            // here; XmlSerializer has written its root already and takes only the content.
            bool document = (writer.WriteState == WriteState.Start);
            if (document)
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("format");
            }
            // The version attribute goes on the root in both modes, so it has to be written before
            // any child element is started.
            writer.WriteAttributeString("version", "1.0");
            IEnumerator<KeyValuePair<string, object>> enumerator = GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The categories entry is skipped here and written after all the pairs in its
                // nested form. Every other value is written through ToString, so a null value
                // throws NullReferenceException.
                if (enumerator.Current.Key.Equals("categories"))
                    continue;
                writer.WriteStartElement("pair");
                writer.WriteAttributeString("key", enumerator.Current.Key);
                writer.WriteAttributeString("val", enumerator.Current.Value.ToString());
                writer.WriteEndElement();
            }

            if (ContainsKey("categories"))
            {
                // The cast requires the value to map user names to category sizes, and any other
                // type throws InvalidCastException. For example, {"u1": {"c1": 42}} is written as
                // a user element with val="u1" holding a category element with val="c1" and
                // size="42".
                Dictionary<string, Dictionary<string, long>> categories = (Dictionary<string, Dictionary<string, long>>)this["categories"];
                if (categories != null)
                {
                    writer.WriteStartElement("categories");
                    IEnumerator<KeyValuePair<string, Dictionary<string, long>>> enumerator2 = categories.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        writer.WriteStartElement("user");
                        writer.WriteAttributeString("val", enumerator2.Current.Key);
                        IEnumerator<KeyValuePair<string, long>> innerEnum = enumerator2.Current.Value.GetEnumerator();
                        while (innerEnum.MoveNext())
                        {       
                            // Each inner entry is an element of its own with its key and size.
                            writer.WriteStartElement("category");
                            writer.WriteAttributeString("val", innerEnum.Current.Key);
                            writer.WriteAttributeString("size", innerEnum.Current.Value.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }//if categories
            
            // The root is closed only when this method opened it.
            if (document)
                writer.WriteEndElement();
        }
        /// <summary>
        /// Writes the dictionary as an indented UTF-8 document into memory and reads it back as
        /// text. The writer is flushed before the stream is rewound so buffered output is included,
        /// and any exception gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string formatting = string.Empty;
            try
            {
                MemoryStream ms = new MemoryStream();
                XmlWriter writer = System.Xml.XmlWriter.Create(new XmlTextWriter(ms, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented });
                WriteXml(writer);
                writer.Flush();
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                formatting = new StreamReader(ms, Encoding.UTF8).ReadToEnd();
            }
            catch
            {
            }
            return formatting;
        }
        #endregion

        /// <summary>
        /// Builds a new dictionary from the key and val attributes of each pair child directly
        /// under the root, all stored as strings. Malformed XML gives an empty map, and a pair
        /// missing an attribute or repeating a key is dropped by the inner catch while the
        /// remaining pairs are still added.
        /// </summary>
        public static SerializableDictionary FromString(string value)
        {
            SerializableDictionary map = new SerializableDictionary();
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml fetches no external resources while parsing.
                doc.XmlResolver = null;
				doc.LoadXml(value);
                System.Xml.XmlNodeList pairs = doc.DocumentElement.SelectNodes("pair");
                int total = pairs.Count;
                for (int i = 0; i < total; ++i)
                {
                    var node = pairs[i];
					
					try
					{
						map.Add(node.Attributes["key"].Value, node.Attributes["val"].Value);
					}catch{}
                }
            }
			catch{}
            return map;
        }
    }
    #endregion
}
