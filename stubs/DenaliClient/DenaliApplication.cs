// Stand-in for the Denali client (Elnerex.Denali.Client.DenaliApplication), with only the members
// that X5XmlReader calls. The schemas it is given name the MindManager namespaces to read; the
// transform writes their elements in the Denali core namespace and their attributes in the
// Denali model namespace, and leaves out the elements of any other namespace.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;

namespace Elnerex.Denali.Client
{
    /// <summary>
    /// Turns MindManager XML into Denali XML, from the schemas registered through InitializeSchemas.
    /// </summary>
    public class DenaliApplication
    {
        #region internal constants

        private const string CoreNamespacePrefix = "c";
        private const string CoreNamespaceUri = "http://schemas.elnerex.com/Denali/Core/2005";
        private const string ModelNamespacePrefix = "m";
        private const string ModelNamespaceUri = "http://schemas.elnerex.com/Denali/Model/2005";
        private const string XsiNamespaceUri = "http://www.w3.org/2001/XMLSchema-instance";
        private const string MindManagerCoreNamespaceUri = "http://schemas.elnerex.com/MindManager/Core/2003";

        #endregion

        #region private members

        /// <summary>
        /// The target namespaces of the schemas last initialized; shared by the static transform.
        /// </summary>
        private static List<string> _namespaces = new List<string>();

        /// <summary>
        /// The schemas added to this instance.
        /// </summary>
        private readonly XmlSchemaSet _schemas = new XmlSchemaSet();

        #endregion

        #region public methods

        /// <summary>
        /// Adds a schema (XSD bytes).
        /// </summary>
        public void AddSchema(byte[] schema)
        {
            using (MemoryStream stream = new MemoryStream(schema))
            {
                _schemas.Add(XmlSchema.Read(stream, null));
            }
        }

        /// <summary>
        /// Compiles the added schemas and registers their namespaces for the transform.
        /// </summary>
        public void InitializeSchemas()
        {
            _schemas.Compile();
            List<string> namespaces = new List<string>();
            foreach (XmlSchema schema in _schemas.Schemas())
            {
                namespaces.Add(schema.TargetNamespace);
            }
            _namespaces = namespaces;
        }

        /// <summary>
        /// Writes the Denali XML of the specified MindManager XML document.
        /// </summary>
        public static void GetDenaliXmlFromMindManagerXml(XPathDocument document, XmlWriter writer)
        {
            XPathNavigator navigator = document.CreateNavigator();
            if (navigator.MoveToFirstChild())
            {
                do
                {
                    if (navigator.NodeType == XPathNodeType.Element)
                    {
                        WriteElement(navigator, writer, true);
                    }
                }
                while (navigator.MoveToNext());
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Writes the element the navigator is on, and its content; the navigator comes back to it.
        /// </summary>
        private static void WriteElement(XPathNavigator navigator, XmlWriter writer, bool isTop)
        {
            if (!_namespaces.Contains(navigator.NamespaceURI))
            {
                return;
            }

            string localName = navigator.LocalName;
            if (navigator.NamespaceURI == MindManagerCoreNamespaceUri && localName == "Base64")
            {
                localName = "Data";
            }
            writer.WriteStartElement(CoreNamespacePrefix, localName, CoreNamespaceUri);
            if (isTop)
            {
                writer.WriteAttributeString("xmlns", CoreNamespacePrefix, null, CoreNamespaceUri);
                writer.WriteAttributeString("xmlns", ModelNamespacePrefix, null, ModelNamespaceUri);
            }

            if (navigator.MoveToFirstAttribute())
            {
                do
                {
                    if (navigator.NamespaceURI == XsiNamespaceUri)
                    {
                        writer.WriteAttributeString(navigator.Prefix, navigator.LocalName, XsiNamespaceUri, navigator.Value);
                    }
                    else
                    {
                        writer.WriteAttributeString(ModelNamespacePrefix,
                            navigator.LocalName == "OId" ? "Id" : navigator.LocalName, ModelNamespaceUri, navigator.Value);
                    }
                }
                while (navigator.MoveToNextAttribute());
                navigator.MoveToParent();
            }

            if (navigator.MoveToFirstChild())
            {
                do
                {
                    if (navigator.NodeType == XPathNodeType.Element)
                    {
                        WriteElement(navigator, writer, false);
                    }
                    else if (navigator.NodeType == XPathNodeType.Text)
                    {
                        writer.WriteString(navigator.Value);
                    }
                }
                while (navigator.MoveToNext());
                navigator.MoveToParent();
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
