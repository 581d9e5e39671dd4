using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Elnerex.Denali.Client;

namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Streams the XML content of a mm (not mmap) document stream in the Denali Xml format.
    /// </summary>
    public class X5XmlReader : IDisposable
    {
        #region internal constants

        /// <summary>
        /// Defines the name of the MindManager core Xml schema.
        /// </summary>
        private const string MindManagerCoreSchema = "MindManagerCore.xml";

        /// <summary>
        /// Defines the name of the MindManager delta Xml schema.
        /// </summary>
        private const string MindManagerDeltaSchema = "MindManagerDelta.xml";

        /// <summary>
        /// Defines the name of the MindManager primitive Xml schema.
        /// </summary>
        private const string MindManagerPrimitiveSchema = "MindManagerPrimitive.xml";

        /// <summary>
        /// Defines the name of the MindManager application Xml schema.
        /// </summary>
        private const string MindManagerApplicationSchema = "MindManagerApplication.xml";

        /// <summary>
        /// Defines the format of the XML resource assembly name.
        /// </summary>
        private const string SchemaResourceNameFormat = "Elnerex.Denali.X5Support.{0}";

        /// <summary>
        /// Defines the XML local name of the Map element.
        /// </summary>
        private const string MapLocalName = "Map";

        /// <summary>
        /// Defines the XML local name of the Id element.
        /// </summary>
        private const string IdLocalName = "Id";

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

        /// <summary>
        /// Defines the message returned when propoting a map whose XML is empty.
        /// </summary>
        private const string EmptyXmlMessage = "Transformed XML content is empty.";

        /// <summary>
        /// Defines the message returned when an Id element cannot be matched.
        /// </summary>
        private const string MapIdNotFoundMessage = "Map ID not found.";

        #endregion

        #region private members

        /// <summary>
        /// Defines the Base64 encoded map id.
        /// </summary>
        private string _base64MapId;

        /// <summary>
        /// Defines the Denali Xml transformed document.
        /// </summary>
        private MemoryStream _denaliDocumentStream;

        /// <summary>
        /// Defines the stream containing the Xml Map document.
        /// </summary>
        private readonly Stream _mapDocumentStream;

        /// <summary>
        /// Defines the collection of binary referenced by the map document.
        /// </summary>
        private readonly Dictionary<string, byte[]> _binaries;

        /// <summary>
        /// Defines whether or not the reader should convert the images to the PNG format.
        /// </summary>
        private readonly bool _isConvertImageToPng;

        /// <summary>
        /// Defines whether or not the application schema files have been resolved.
        /// </summary>
        private static bool _isSchemaInitialized;

        #endregion

        #region constructors

        /// <summary>
        /// Sets the instance with the specified stream containing the map document.
        /// </summary>
        /// <param name="mapDocumentStream">the stream containing the map document.</param>
        public X5XmlReader(Stream mapDocumentStream)
            : this(mapDocumentStream, null, false)
        {
        }

        /// <summary>
        /// Sets the instance with the specified stream containing the map document.
        /// </summary>
        /// <param name="mapDocumentStream">the stream containing the map document.</param>
        /// <param name="isConvertImageToPng">whether or not the read operation should
        /// convert the images to the PNG format.</param>
        public X5XmlReader(Stream mapDocumentStream, bool isConvertImageToPng)
            : this(mapDocumentStream, null, isConvertImageToPng)
        {
        }

        /// <summary>
        /// Sets the instance with the specified stream containing the map
        /// document and the collection of binaries referenced by the map.
        /// </summary>
        /// <param name="mapDocumentStream">the stream containing the map document.</param>
        /// <param name="binaries">the collection of binaries (images)
        /// referenced by the map document.</param>
        public X5XmlReader(Stream mapDocumentStream, Dictionary<string, byte[]> binaries)
            : this(mapDocumentStream, binaries, false)
        {
        }

        /// <summary>
        /// Sets the instance with the specified stream containing the map
        /// document and the collection of binaries referenced by the map.
        /// </summary>
        /// <param name="mapDocumentStream">the stream containing the map document.</param>
        /// <param name="binaries">the collection of binaries (images)
        /// referenced by the map document.</param>
        /// <param name="isConvertImageToPng">whether or not the read operation should
        /// convert the images to the PNG format.</param>
        public X5XmlReader(Stream mapDocumentStream, Dictionary<string, byte[]> binaries, bool isConvertImageToPng)
        {
            // The map stream is read only once, on the first call that needs the transformed
            // document. Later calls use the cached result.
            _mapDocumentStream = mapDocumentStream;
            _binaries = binaries;
            _isConvertImageToPng = isConvertImageToPng;

            // This flag is static, so the schemas are loaded once per process. The check and set
            // are not locked against concurrent constructors.
            if (!_isSchemaInitialized)
            {
                DenaliApplication denaliApplication = new DenaliApplication();
                denaliApplication.AddSchema(GetResourceStreamBytes(
                    String.Format(SchemaResourceNameFormat, MindManagerCoreSchema)));
                denaliApplication.AddSchema(GetResourceStreamBytes(
                    String.Format(SchemaResourceNameFormat, MindManagerDeltaSchema)));
                denaliApplication.AddSchema(GetResourceStreamBytes(
                    String.Format(SchemaResourceNameFormat, MindManagerPrimitiveSchema)));
                denaliApplication.AddSchema(GetResourceStreamBytes(
                    String.Format(SchemaResourceNameFormat, MindManagerApplicationSchema)));
                // All four schemas are added before InitializeSchemas is called.
                denaliApplication.InitializeSchemas();
                _isSchemaInitialized = true;
            }
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Releases all resources held by an instance of this class.
        /// </summary>
        public void Dispose()
        {
            // The input map stream is not disposed here; it remains owned by the caller.
            if (_denaliDocumentStream != null)
            {
                _denaliDocumentStream.Dispose();
                _denaliDocumentStream = null;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Streams the transformed content of the map document to the specified writer.
        /// </summary>
        /// <param name="writer">the writer receiving the transformed map.</param>
        public void WriteTo(XmlWriter writer)
        {
            // The first call builds and caches the transformed document, and every call rewinds it
            // so that WriteTo can be called repeatedly.
            PrepareDenaliDocumentStream();

            XmlReaderSettings settings = new XmlReaderSettings();
            // The transformed output was written as a fragment, so it is read back with Fragment
            // conformance.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // An XmlReader created over a Stream does not close that stream by default, so the
            // cached document survives this using block.
            using (XmlReader reader = XmlReader.Create(_denaliDocumentStream, settings))
            {
                DenaliDocumentFilter documentFilter = new DenaliDocumentFilter(reader, writer, _binaries);
                documentFilter.Filter();
            }
        }

        /// <summary>
        /// Retrieves the Base64 based id of the map.
        /// </summary>
        /// <returns>the Base64 based map id.</returns>
        public string GetBase64MapId()
        {
            // The id is cached after the first successful search, so later calls do not read the
            // stream again.
            if (_base64MapId == null)
            {
                PrepareDenaliDocumentStream();

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                using (XmlReader reader = XmlReader.Create(_denaliDocumentStream, settings))
                {
                    do
                    {
                        if (reader.NodeType == XmlNodeType.Element &&
                            reader.NamespaceURI == CoreNamespaceUri && reader.LocalName == MapLocalName)
                        {
                            // Only the attributes of the first matching Map element are searched.
                            // The outer break stops at that element even when it has no Id.
                            while(reader.MoveToNextAttribute())
                            {
                                if (reader.NamespaceURI == ModelNamespaceUri && reader.LocalName == IdLocalName &&
                                    reader.ReadAttributeValue())
                                {
                                    // After ReadAttributeValue the reader is on the attribute's
                                    // text node, so Value is the id string.
                                    _base64MapId = reader.Value;
                                    break;
                                }
                            }
                            break;
                        }
                    }
                    while (reader.Read());
                }

                if (_base64MapId == null)
                {
                    // A missing Map element and a Map element without a model Id attribute both
                    // end here.
                    throw new InvalidDataException(MapIdNotFoundMessage);
                }
            }
            return _base64MapId;
        }

        /// <summary>
        /// Retrieves the map id.
        /// </summary>
        public Guid GetMapId()
        {
            // The Base64 id must decode to exactly 16 bytes for the Guid constructor, which means
            // 24 Base64 characters. Any other length throws.
            return new Guid(Convert.FromBase64String(GetBase64MapId()));
        }

        #endregion

        #region private methods

        private void PrepareDenaliDocumentStream()
        {
            if (_denaliDocumentStream == null)
            {
                // The field is set only once the transformation has completed, so a failed one
                // leaves nothing cached.
                MemoryStream denaliDocumentStream;
                GetDenaliDocument(out denaliDocumentStream);
                _denaliDocumentStream = denaliDocumentStream;
            }

            // An empty transform result is cached, and rejected on every call.
            if (_denaliDocumentStream.Length <= 0)
            {
                throw new InvalidDataException(EmptyXmlMessage);
            }

            // The document is rewound on every call because each reader created over it starts
            // wherever the previous one stopped.
            _denaliDocumentStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Retrieves the transformed XML document, after having transformed the
        /// XML content to filter out the embedded binaries (images).
        /// </summary>
        /// <param name="denaliDocumentStream">the stream containing the transformed document.</param>
        private void GetDenaliDocument(out MemoryStream denaliDocumentStream)
        {
            using (MemoryStream mapDocumentStream = new MemoryStream())
            {
                // create the processed document
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                // This reader is created over the caller's map stream and, by default, leaves that
                // stream open.
                using (XmlReader reader = XmlReader.Create(_mapDocumentStream))
                using (XmlWriter filteredWriter = XmlWriter.Create(mapDocumentStream, settings))
                {
                    // Binaries may be replaced by PNG versions during this pass. The later Denali
                    // pass reads the same dictionary, so the hashes are taken over the converted
                    // bytes.
                    MapDocumentFilter documentFilter = new MapDocumentFilter(reader, filteredWriter,
                        _binaries, _isConvertImageToPng);
                    documentFilter.Filter();
                }
                // The filtered map is rewound so that the XPathDocument reads it from the start.
                mapDocumentStream.Seek(0, SeekOrigin.Begin);
                TransformMapDocument(mapDocumentStream, out denaliDocumentStream);
            }
        }

        /// <summary>
        /// Transforms a map document into its equivalent xml Denali content.
        /// </summary>
        /// <param name="mapDocumentStream">the XML map document to be translated.</param>
        /// <param name="denaliDocumentStream">the Denali xml document containing the result of the transformation
        /// operator.</param>
        private void TransformMapDocument(Stream mapDocumentStream, out MemoryStream denaliDocumentStream)
        {
            denaliDocumentStream = new MemoryStream();
            // XPathDocument loads the whole filtered map into memory before the transformation
            // starts.
            System.Xml.XPath.XPathDocument document = new System.Xml.XPath.XPathDocument(mapDocumentStream);
            
            XmlWriterSettings settings = new XmlWriterSettings();
            // The Denali output is written as a fragment, and the readers in WriteTo and
            // GetBase64MapId read it back the same way.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            // No byte order mark, so an empty transformation result leaves the stream empty.
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(denaliDocumentStream, settings))
            {
                DenaliApplication.GetDenaliXmlFromMindManagerXml(document, writer);
            }
        }

        /// <summary>
        /// Retrieves the byte array of the specified resource.
        /// </summary>
        /// <param name="resourceName">the name of the resource to be retrieved.</param>
        /// <returns>the byte bay of the specified resource name.</returns>
        private byte[] GetResourceStreamBytes(string resourceName)
        {
            byte[] content = null;
            // GetManifestResourceStream returns null for a name that is not embedded, and the
            // Length access would then throw.
            using (Stream stream = GetType().Assembly.GetManifestResourceStream(resourceName))
            {
                content = new byte[stream.Length];
                // A single Read call is relied on to fill the whole buffer.
                stream.Read(content, 0, content.Length);
            }
            return content;
        }

        #endregion
    }
}
