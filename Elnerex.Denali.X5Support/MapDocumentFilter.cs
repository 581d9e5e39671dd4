using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;

namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Filters the input XML to be transformed. May replace the Uri element by Base64, according
    /// to whether or not the element is a pointer to the embedded image data file.
    /// </summary>
    internal class MapDocumentFilter : DocumentFilter
    {
        #region internal constants

        /// <summary>
        /// Defines the prefix of the URIs pointing to an embedded binary file.
        /// </summary>
        private const string BinaryUriPrefix = "mmarch://";

        /// <summary>
        /// Defines the XML local name of the element to substituted with Base64 element,
        /// if it is valid.
        /// </summary>
        private const string UriLocalName = "Uri";

        /// <summary>
        /// Defines the XML local name of the Nil attribute.
        /// </summary>
        private const string NilLocalName = "nil";

        /// <summary>
        /// Defines the XML local name of the element that substitutes the Uri element.
        /// </summary>
        private const string Base64LocalName = "Base64";

        /// <summary>
        /// Defines the XML local name of the Topic element.
        /// </summary>
        private const string TopicLocalName = "Topic";

        /// <summary>
        /// Defines the XML local name of the OneImage element.
        /// </summary>
        private const string OneImageLocalName = "OneImage";

        /// <summary>
        /// Defines the XML local name of the Image element.
        /// </summary>
        private const string ImageLocalName = "Image";

        /// <summary>
        /// Defines the XML local name of the ImageData element.
        /// </summary>
        private const string ImageDataLocalName = "ImageData";

        /// <summary>
        /// Defines the XML local name of the Map element.
        /// </summary>
        private const string MapLocalName = "Map";

        /// <summary>
        /// Defines the XML local name of the StyleGroup element.
        /// </summary>
        private const string StyleGroupLocalName = "StyleGroup";

        /// <summary>
        /// Defines the XML local name of the BackgroundImageData element.
        /// </summary>
        private const string BackgroundImageDataLocalName = "BackgroundImageData";

        /// <summary>
        /// Defines the XML namespace prefix of the MindManager XML application namespace.
        /// </summary>
        private const string ApplicationNamespacePrefix = "ap";

        /// <summary>
        /// Defines the XML namespace of the MindManager XML application namespace.
        /// </summary>
        private const string ApplicationNamespaceUri = "http://schemas.elnerex.com/MindManager/Application/2003";

        /// <summary>
        /// Defines the XML namespace prefix of the MindManager XML core namespace.
        /// </summary>
        private const string CoreNamespacePrefix = "cor";

        /// <summary>
        /// Defines the XML namespace of the MindManager XML core namespace.
        /// </summary>
        private const string CoreNamespaceUri = "http://schemas.elnerex.com/MindManager/Core/2003";

        /// <summary>
        /// Defines the XML namespace prefix of the W3c Schema Instance namespace.
        /// </summary>
        private const string XsiNamespacePrefix = "xsi";

        /// <summary>
        /// Defines the XML namespace of the W3c Schema Instance namespace.
        /// </summary>
        private const string XsiNamespaceUri = "http://www.w3.org/2001/XMLSchema-instance";

        #endregion

        #region private variables

        /// <summary>
        /// This is true when images found inside image data should be re-encoded as PNG before they
        /// are embedded.
        /// </summary>
        private readonly bool _isConvertImageToPng;

        #endregion

        #region constructors

        public MapDocumentFilter(XmlReader reader, XmlWriter writer, Dictionary<string, byte[]> binaries, bool isConvertImageToPng)
            : base(reader, writer, binaries)
        {
            _isConvertImageToPng = isConvertImageToPng;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Starts the document filtering.
        /// </summary>
        public override void Filter()
        {
            // This is a do/while because the reader may already be on the first node. A reader
            // that has not started has NodeType None, which falls through as a no-op.
            do
            {
                // handle the Uri and Base64 elements
                if (DocumentReader.NodeType == XmlNodeType.Element &&
                    DocumentReader.NamespaceURI == CoreNamespaceUri && DocumentReader.LocalName == UriLocalName)
                {
                    // The whole Uri element is consumed here and the reader is left on its end
                    // tag; the Read in the loop condition then moves past it.
                    ReadWriteUriElement();
                }
                else if (DocumentReader.NodeType == XmlNodeType.Element &&
                    DocumentReader.NamespaceURI == CoreNamespaceUri && DocumentReader.LocalName == Base64LocalName)
                {
                    ReadWriteBase64Element();
                }
                else
                {
                    // read and rewrite as is
                    ReadWriteXmlNode(DocumentReader, DocumentWriter);
                }
            }
            while (DocumentReader.Read());
        }

        #endregion

        #region private methods

        /// <summary>
        /// Transforms any match Uri element to a Base64 element.
        /// </summary>
        private void ReadWriteUriElement()
        {
            using (MemoryStream elementStream = new MemoryStream())
            {
                // write the element into the stream
                XmlWriterSettings settings = new XmlWriterSettings();
                // Fragment conformance lets the subtree be written on its own, without an XML
                // declaration or document checks.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.Encoding = Encoding.UTF8;
                // The writer is disposed before the stream is rewound so that all buffered output
                // reaches the stream.
                using (XmlWriter elementWriter = XmlWriter.Create(elementStream, settings))
                {
                    ReadWriteElement(DocumentReader, elementWriter);
                }
                elementStream.Seek(0, SeekOrigin.Begin);

                // load as an XmlDocument in order to get its underlying value
                XmlDocument doc = new XmlDocument();
                // The copied subtree has a single root element, so it loads as a complete
                // document.
                doc.Load(elementStream);

                // replace it with a Base64 element if it is valid
                string innerText = doc.DocumentElement.InnerText;
                if (innerText != null && innerText.StartsWith(BinaryUriPrefix))
                {
                    // strip the prefix
                    string fileName = innerText.Substring(BinaryUriPrefix.Length);

                    // check if the binary is empty
                    bool isBinaryEmpty = IsBinaryNullOrEmpty(fileName);

                    XmlElement replacementElement = doc.CreateElement(CoreNamespacePrefix,
                        Base64LocalName, CoreNamespaceUri);

                    XmlAttribute nilAttribute = doc.CreateAttribute(XsiNamespacePrefix,
                        NilLocalName, XsiNamespaceUri);
                    // Nil is true when the binaries map is null, has no such key, or holds zero
                    // bytes. In that case the Base64 element is written with no content.
                    nilAttribute.Value = isBinaryEmpty ? "true" : "false";
                    replacementElement.SetAttributeNode(nilAttribute);

                    if (!isBinaryEmpty)
                    {
                        // The Base64 content is the UTF-8 file name, not the image bytes; the
                        // Denali filter decodes this name later to find the binary. For example,
                        // the name "a" becomes "YQ==".
                        replacementElement.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));

                        // The ancestor check works on the stack as it was before the Uri element,
                        // because ReadWriteElement leaves the stack unchanged. ancestors[0] is
                        // therefore the Uri element's direct parent.
                        if (_isConvertImageToPng && IsInsideImageData)
                        {
                            // try converting the image
                            byte[] pngBinary;
                            // The key is known to exist here because a missing key makes
                            // isBinaryEmpty true. On success the converted image replaces the
                            // entry in the shared dictionary, so later readers of the map see the
                            // PNG bytes.
                            if (ConvertImageToPng(Binaries[fileName], out pngBinary))
                            {
                                // replace the original image with the PNG image
                                Binaries[fileName] = pngBinary;
                            }
                        }
                    }

                    // replace the uri document by the Base64 element
                    doc.ReplaceChild(replacementElement, doc.DocumentElement);
                }
                // This is the single write point for both cases: the replaced Base64 element or
                // the original Uri element.
                doc.WriteTo(DocumentWriter);
            }
        }

        /// <summary>
        /// Transforms any match Base64 element to a Base64 element with a PNG image source.
        /// </summary>
        private void ReadWriteBase64Element()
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
                doc.Load(elementStream);

                // convert the embedded image if it is valid
                string innerText = doc.DocumentElement.InnerText;
                // An empty or whitespace-free missing value skips conversion, and the element is
                // copied unchanged.
                if (!String.IsNullOrEmpty(innerText))
                {
                    // if the element is inside an image data and the PNG conversion
                    // of such image has been requested, convert the image to PNG.
                    if (_isConvertImageToPng && IsInsideImageData)
                    {
                        // try converting the image
                        byte[] imageBytes = Convert.FromBase64String(innerText);
                        byte[] pngBinary;
                        // If no PNG encoder is available, the original bytes stay in the element.
                        if (ConvertImageToPng(imageBytes, out pngBinary))
                        {
                            // replace the original image with the PNG image
                            doc.DocumentElement.InnerText = Convert.ToBase64String(pngBinary);
                        }
                    }
                }
                doc.WriteTo(DocumentWriter);
            }
        }

        /// <summary>
        /// Convert an image binary to the PNG format.
        /// </summary>
        /// <param name="imageBytes">the source image bytes.</param>
        /// <param name="pngImageBytes">the PNG image bytes.</param>
        /// <returns>whether or not the convertion was successful.</returns>
        private bool ConvertImageToPng(byte[] imageBytes, out byte[] pngImageBytes)
        {
            // pngImageBytes stays null unless the encoder is found and the save completes, and
            // that null is what drives the return value.
            pngImageBytes = null;
            MemoryStream imageStream = new MemoryStream();
            try
            {
                using (MemoryStream binaryImageStream = new MemoryStream(imageBytes))
                // create an Image from the original image format
                using (Image image = Image.FromStream(binaryImageStream))
                {
                    // retrieve the encoder matching the PNG type
                    ImageCodecInfo imageCodec = GetEncoderInfo("image/png");
                    if (imageCodec != null)
                    {
                        // use 32bit and non interlaced scanning
                        EncoderParameters pngEncoderParameters = new EncoderParameters(2);
                        // The encoder is asked for a 32-bit colour depth.
                        pngEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 32L);
                        // The encoder is asked for non-interlaced scanning.
                        pngEncoderParameters.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ScanMethod, (long)EncoderValue.ScanMethodNonInterlaced);

                        // save as a PNG image stream
                        image.Save(imageStream, imageCodec, pngEncoderParameters);
                        imageStream.Flush();

                        // return the content as a byte array
                        pngImageBytes = imageStream.ToArray();
                    }
                }
            }
            finally
            {
                imageStream.Dispose();
            }
            return pngImageBytes != null;
        }

        /// <summary>
        /// Retrieves the encoder information matching the specified mimetype.
        /// </summary>
        /// <param name="mimeType">the mimetype for which to retrieve the information.</param>
        /// <returns>the encoder information, null if the mimetype does not have any encoder.</returns>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo encoderInfo = null;
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; ++i)
            {
                // The comparison is an exact, case-sensitive string match against the codec's MIME
                // type. The first matching encoder is used.
                if (encoders[i].MimeType == mimeType)
                {
                    encoderInfo = encoders[i];
                    break;
                }
            }
            return encoderInfo;
        }

        /// <summary>
        /// Determines if the specified element is match the required namespace and local name.
        /// </summary>
        /// <param name="element">the element to be compared.</param>
        /// <param name="namespaceUri">the required namespace URI.</param>
        /// <param name="localName">the required local name.</param>
        /// <returns>true or false.</returns>
        private bool IsMatchElement(X5XmlElement element, string namespaceUri, string localName)
        {
            // A null element, which PeekElements returns for missing ancestors, never matches.
            return (element != null && element.NamespaceUri == namespaceUri && element.LocalName == localName);
        }

        /// <summary>
        /// Determines if the binary file is null or empty.
        /// </summary>
        /// <param name="binaryFileName">the binary file to be queried.</param>
        /// <returns>true or false.</returns>
        private bool IsBinaryNullOrEmpty(string binaryFileName)
        {
            byte[] bin;
            // A null dictionary, such as when a plain XML map was given without binaries, counts
            // as empty.
            if ((Binaries == null) || (!Binaries.TryGetValue(binaryFileName, out bin)))
            {
                bin = null;
            }
            return (bin == null || bin.Length == 0);
        }

        #endregion

        #region private properties

        /// <summary>
        /// Describes if the current element is a descendant of Topic/OneImage/Image/ImageData.
        /// </summary>
        private bool IsInsideTopicImageData
        {
            get
            {
                bool isDescandant = false;
                // Index 0 is the direct parent and index 3 is the great-great-grandparent.
                X5XmlElement[] ancestors = PeekElements(4);
                if (ancestors != null)
                {
                    X5XmlElement topicParent = ancestors[3];
                    X5XmlElement oneImageParent = ancestors[2];
                    X5XmlElement imageParent = ancestors[1];
                    X5XmlElement imageDataParent = ancestors[0];

                    // With fewer than four open ancestors, the null slots make this false.
                    isDescandant = IsMatchElement(topicParent, ApplicationNamespaceUri, TopicLocalName) &&
                        IsMatchElement(oneImageParent, ApplicationNamespaceUri, OneImageLocalName) &&
                        IsMatchElement(imageParent, ApplicationNamespaceUri, ImageLocalName) &&
                        IsMatchElement(imageDataParent, ApplicationNamespaceUri, ImageDataLocalName);
                }
                return isDescandant;
            }
        }

        /// <summary>
        /// Describes if the current element is a descendant of Map/StyleGroup/BackgroundImageData.
        /// </summary>
        private bool IsInsideBackgroundImageData
        {
            get
            {
                bool isDescandant = false;
                // Index 0 is the direct parent and index 2 is its grandparent. The three-level
                // chain must end exactly at the parent.
                X5XmlElement[] ancestors = PeekElements(3);
                if (ancestors != null)
                {
                    X5XmlElement mapParent = ancestors[2];
                    X5XmlElement styleGroupParent = ancestors[1];
                    X5XmlElement backgroundImageDataParent = ancestors[0];

                    isDescandant = IsMatchElement(mapParent, ApplicationNamespaceUri, MapLocalName) &&
                        IsMatchElement(styleGroupParent, ApplicationNamespaceUri, StyleGroupLocalName) &&
                        IsMatchElement(backgroundImageDataParent, ApplicationNamespaceUri, BackgroundImageDataLocalName);
                }
                return isDescandant;
            }
        }

        /// <summary>
        /// Describes if the current element is inside an image data ( topic image data
        /// or background image data )
        /// </summary>
        private bool IsInsideImageData
        {
            // The topic check is evaluated first. Each check takes its own snapshot of the stack.
            get { return IsInsideTopicImageData || IsInsideBackgroundImageData; }
        }

        #endregion
    }
}
