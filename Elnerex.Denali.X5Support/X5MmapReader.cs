using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Reads the Xml content of a mmap stream.
    /// </summary>
    public class X5MmapReader : IDisposable
    {
        #region internal constants

        /// <summary>
        /// Defines the folder delimiter in Zip entries.
        /// </summary>
        private const string FolderDelimiter = "/";

        /// <summary>
        /// Defines the file extension of schema XML files.
        /// </summary>
        private const string SchemaFileExtension = ".xsd";

        /// <summary>
        /// Defines the name of the XML document in the mmap file.
        /// </summary>
        private const string DocumentXmlFilename = "Document.xml";

        /// <summary>
        /// Defines the exception message returned when the extraction of the
        /// map xml document from the specified mmap document failed.
        /// </summary>
        private const string InvalidMapDocumentMessage = "Invalid map document.";

        #endregion

        #region private members

        /// <summary>
        /// Defines the reader of the map document.
        /// </summary>
        private readonly X5XmlReader _documentReader;
        
        /// <summary>
        /// Defines the document content of the map document.
        /// </summary>
        private readonly MemoryStream _documentStream;

        /// <summary>
        /// Defines the collection of binaries referenced by the map document.
        /// </summary>
        private readonly Dictionary<string, byte[]> _binaries;

        /// <summary>
        /// Defines whether or not the reader should convert the images to the PNG format.
        /// </summary>
        private readonly bool _isConvertImageToPng;

        #endregion

        #region constructors

        /// <summary>
        /// Sets the instance with the specified data stream and starts
        /// processing the document.
        /// </summary>
        /// <param name="mapDataStream">the stream containing the map data.</param>
        public X5MmapReader(Stream mapDataStream)
            : this(mapDataStream, false)
        {
        }

        /// <summary>
        /// Sets the instance with the specified data stream and starts
        /// processing the document.
        /// </summary>
        /// <param name="mapDataStream">the stream containing the map data.</param>
        /// <param name="isConvertImageToPng">whether or not the read operation should
        /// convert the images to the PNG format.</param>
        public X5MmapReader(Stream mapDataStream, bool isConvertImageToPng)
        {
            // All the work happens in the constructor. Any failure, including a bad zip or a
            // duplicate entry name, is wrapped as InvalidDataException with this message.
            _isConvertImageToPng = isConvertImageToPng;
            try
            {
                // Disposing the ZipInputStream also closes the caller's mapDataStream, because it
                // owns its base stream by default.
                using (ZipInputStream inputZipStream = new ZipInputStream(mapDataStream))
                {
                    ExtractMapData(inputZipStream, out _documentStream, out _binaries);
                }
                // An archive without Document.xml, or with an empty one, leaves the reader null,
                // and the check below then throws.
                if (_documentStream != null && _documentStream.Length > 0)
                {
                    _documentReader = new X5XmlReader(_documentStream, _binaries, _isConvertImageToPng);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(InvalidMapDocumentMessage, ex);
            }

            if (_documentReader == null)
            {
                throw new InvalidDataException(InvalidMapDocumentMessage);
            }
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Releases all resources held by an instance of this class.
        /// </summary>
        public void Dispose()
        {
            // The document stream is disposed after the reader that reads from it.
            if (_documentReader != null)
            {
                _documentReader.Dispose();
            }

            if (_documentStream != null)
            {
                _documentStream.Dispose();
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
            // Every public member delegates to the X5XmlReader, which the constructor guarantees
            // is not null.
            _documentReader.WriteTo(writer);
        }

        /// <summary>
        /// Retrieves the Base64 based id of the map.
        /// </summary>
        /// <returns>the Base64 based map id.</returns>
        public string GetBase64MapId()
        {
            return _documentReader.GetBase64MapId();
        }

        /// <summary>
        /// Retrieves the map id.
        /// </summary>
        public Guid GetMapId()
        {
            return _documentReader.GetMapId();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Extracts the XML document and binaries from the specified zip itinput stream.
        /// </summary>
        /// <param name="zipStream">contains the zip stream.</param>
        /// <param name="documentStream">contains the xml document extracted.</param>
        /// <param name="binaries">contains the binaries extracted.</param>
        private void ExtractMapData(ZipInputStream zipStream, out MemoryStream documentStream,
            out Dictionary<string, byte[]> binaries)
        {
            binaries = null;
            documentStream = null;
            // The entries are read in archive order, and each entry's bytes must be read before
            // GetNextEntry is called.
            for (ZipEntry zipEntry = zipStream.GetNextEntry(); zipEntry != null; zipEntry = zipStream.GetNextEntry())
            {
                // we're supposed to have flat structure
                // however, there may be such thing as a empty zip entry
                // we do have to skip them as the FileInfo might filter out
                // at any sub folder if the entry name ends with slash.
                if (!zipEntry.Name.EndsWith(FolderDelimiter))
                {
                    FileInfo fi = new FileInfo(zipEntry.Name);

                    // do not copy the XSD files while transfering own by another source.
                    if (fi.Extension != SchemaFileExtension)
                    {
                        byte[] buffer = ReadEntryBytes(zipStream);
                        
                        // Only the file name is compared, so a Document.xml in any folder matches.
                        // If there are several, the last one read is used.
                        if (fi.Name == DocumentXmlFilename)
                        {
                            // initialize document stream
                            documentStream = new MemoryStream(buffer);
                        }
                        else
                        {
                            // initialize binaries
                            if (binaries == null)
                            {
                                // If no binaries are found, the dictionary stays null; the filters
                                // treat that as having no images.
                                binaries = new Dictionary<string, byte[]>();
                            }
                            binaries.Add(zipEntry.Name, buffer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the content of the current zip entry up to its end.
        /// </summary>
        /// <param name="zipStream">the zip stream positioned on the entry.</param>
        /// <returns>the bytes of the entry.</returns>
        private static byte[] ReadEntryBytes(ZipInputStream zipStream)
        {
            using (MemoryStream entryStream = new MemoryStream())
            {
                // CopyTo stops at the end of the current entry, not at the end of the archive.
                zipStream.CopyTo(entryStream);
                return entryStream.ToArray();
            }
        }

        #endregion
    }
}
