using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Elnerex.Denali.Client;

namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Filters the input XML to be transformed. May replace the Data element content by the binary
    /// it names, along with the computed image hash.
    /// </summary>
    internal class DenaliDocumentFilter : DocumentFilter
    {
        #region internal constants

        /// <summary>
        /// Defines the XML local name of the Data element.
        /// </summary>
        private const string DataLocalName = "Data";

        /// <summary>
        /// Defines the XML local name of the Hash element.
        /// </summary>
        private const string HashLocalName = "Hash";

        /// <summary>
        /// Defines the XML namespace prefix of the Denali XML core namespace.
        /// </summary>
        private const string CoreNamespacePrefix = "c";

        /// <summary>
        /// Defines the XML namespace of the Denali XML core namespace.
        /// </summary>
        private const string CoreNamespaceUri = "http://schemas.elnerex.com/Denali/Core/2005";

        /// <summary>
        /// Defines the XML namespace prefix of the Denali XML model namespace.
        /// </summary>
        private const string ModelNamespacePrefix = "m";

        /// <summary>
        /// Defines the XML namespace of the Denali XML model namespace.
        /// </summary>
        private const string ModelNamespaceUri = "http://schemas.elnerex.com/Denali/Model/2005";

        #endregion

        #region constructors

        /// <summary>
        /// The binaries may be null, and then every Data element is copied unchanged.
        /// </summary>
        public DenaliDocumentFilter(XmlReader reader, XmlWriter writer, Dictionary<string, byte[]> binaries)
            : base(reader, writer, binaries)
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// Starts the document filtering.
        /// </summary>
        public override void Filter()
        {
            // This mirrors the MapDocumentFilter loop. The reader is expected to be at the start
            // of the transformed Denali XML.
            do
            {
                // make sure the element is a Data element
                if (DocumentReader.NodeType == XmlNodeType.Element &&
                    DocumentReader.NamespaceURI == CoreNamespaceUri && DocumentReader.LocalName == DataLocalName)
                {
                    // The Data element is consumed completely here, and the reader is left on its
                    // end tag.
                    ReadWriteDataElement();
                }
                else
                {
                    // the default handling.
                    ReadWriteXmlNode(DocumentReader, DocumentWriter);
                }
            }
            while (DocumentReader.Read());
        }

        #endregion

        #region private methods

        /// <summary>
        /// Transforms any match Data element to a Data element with the binary content and its hash.
        /// </summary>
        private void ReadWriteDataElement()
        {
            using (MemoryStream elementStream = new MemoryStream())
            {
                // write the element into the stream
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.Encoding = Encoding.UTF8;
                using (XmlWriter elementWriter = XmlWriter.Create(elementStream, settings))
                {
                    ReadWriteElement(DocumentReader, elementWriter);
                }
                elementStream.Seek(0, SeekOrigin.Begin);

                // load as an XmlDocument in order to get its underlying value
                XmlDocument doc = new XmlDocument();
                // The subtree is loaded into a document so that its InnerText can be read as one
                // string.
                doc.Load(elementStream);

                string fileName = null;

                // replace it with  a Data element including the binary content and hash if it is valid
                string innerText = doc.DocumentElement.InnerText;
                // InnerText is never null on a loaded element, so this branch always runs. Content
                // that is not Base64 throws a FormatException.
                if (innerText != null)
                {
                    // decode the file name
                    fileName = Encoding.UTF8.GetString(Convert.FromBase64String(innerText));
                }

                // retrieve the binary content
                byte[] imagebytes;
                // If the name is not a key in the binaries, the element keeps its encoded name and
                // gets no hash.
                if (fileName != null && Binaries != null && Binaries.TryGetValue(fileName, out imagebytes))
                {
                    // compute the Hash of the imagebytes
                    StringBuilder sb = new StringBuilder(BitConverter.ToString(new SHA256Managed().ComputeHash(imagebytes)));
                    sb.Replace("-", String.Empty);

                    XmlElement element = doc.DocumentElement;
                    
                    // add the Hash attribute
                    XmlAttribute hashAttribute = doc.CreateAttribute(ModelNamespacePrefix, HashLocalName, ModelNamespaceUri);
                    hashAttribute.Value = sb.ToString();
                    element.SetAttributeNode(hashAttribute);

                    // write the data ourselves instead of relying upon doc.WriteTo
                    // since the XmlWriter.Base64Text internal buffer's size is 384 bytes.
                    // while contiguous write using WriteBase64 can be any length.
                    DocumentWriter.WriteStartElement(element.Prefix, element.LocalName, element.NamespaceURI);
                    // The attributes already on the element, including xsi:nil and the new Hash
                    // attribute, are copied before any content.
                    foreach (XmlAttribute a in element.Attributes)
                    {
                        DocumentWriter.WriteAttributeString(a.Prefix, a.LocalName, a.NamespaceURI, a.Value);
                    }

                    // write the whole imagebytes as a Base64 contiguous stream
                    DocumentWriter.WriteBase64(imagebytes, 0, imagebytes.Length);
                    DocumentWriter.WriteEndElement();
                }
                else
                {
                    // keep the element as is
                    doc.WriteTo(DocumentWriter);
                }
            }
        }

        #endregion
    }
}
