using System.Collections.Generic;
using System.Xml;

namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Filters the input XML to be transformed, rewriting the nodes as is by default
    /// while tracking the currently open elements.
    /// </summary>
    internal abstract class DocumentFilter
    {
        #region internal constants

        /// <summary>
        /// Defines the internal buffer size used to read the XML element in chunks, as to not
        /// load the whole element in memory at once.
        /// </summary>
        private const int ChunkBufferSize = 1024;

        #endregion

        #region private variables

        /// <summary>
        /// Describes whether or not the underlying reader defines <see cref="XmlReader.ReadValueChunk"/>.
        /// </summary>
        private readonly bool _canReadValueChunk;

        /// <summary>
        /// Defines the reader to be transformed.
        /// </summary>
        private readonly XmlReader _documentReader;

        /// <summary>
        /// Defines the writer containing the result of the transformation.
        /// </summary>
        private readonly XmlWriter _documentWriter;

        /// <summary>
        /// Defines the collection of binaries (images) associated to the document being transformed.
        /// </summary>
        private readonly Dictionary<string, byte[]> _binaries;

        /// <summary>
        /// Defines the stack of currently open elements.
        /// </summary>
        private readonly Stack<X5XmlElement> _elements = new Stack<X5XmlElement>();

        #endregion

        #region constructors

        public DocumentFilter(XmlReader reader, XmlWriter writer, Dictionary<string, byte[]> binaries)
        {
            _documentReader = reader;
            _documentWriter = writer;
            _binaries = binaries;
            _canReadValueChunk = reader.CanReadValueChunk;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Starts the document filtering.
        /// </summary>
        public abstract void Filter();

        #endregion

        #region procted methods

        /// <summary>
        /// Reads the current node, writes it as is
        /// into the writer, and updates the element stack.
        /// </summary>
        /// <param name="reader">the reader being transformed.</param>
        /// <param name="writer">the writer containing the produced transformation.</param>
        protected void ReadWriteXmlNode(XmlReader reader, XmlWriter writer)
        {
            // Elements are pushed here and popped on their EndElement, or at once if empty, so the
            // stack always mirrors the open ancestors of the reader's position.
            if (reader.NodeType == XmlNodeType.Element)
            {
                // push an element to the stack
                _elements.Push(new X5XmlElement(reader.NamespaceURI, reader.LocalName));

                // Prefix, local name and namespace are copied as read, so the output keeps the
                // input's prefixes and namespace bindings.
                writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);

                if (reader.MoveToFirstAttribute())
                {
                    do
                    {
                        // Attribute values are copied node by node through ReadAttributeValue so
                        // that entity references inside a value are written as references, not
                        // expanded text.
                        writer.WriteStartAttribute(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                        while (reader.ReadAttributeValue())
                        {
                            if (reader.NodeType == XmlNodeType.EntityReference)
                            {
                                writer.WriteEntityRef(reader.Name);
                            }
                            else
                            {
                                writer.WriteString(reader.Value);
                            }
                        }
                        writer.WriteEndAttribute();
                    }
                    while (reader.MoveToNextAttribute());
                }
                // The reader must be back on the element before IsEmptyElement is read, because
                // that property is false while positioned on an attribute.
                reader.MoveToElement();

                // if the element is empty, pop it from the stack and leave.
                if (reader.IsEmptyElement)
                {
                    // An empty element gets no EndElement node from the reader, so it is popped
                    // and closed here to keep the stack and the writer balanced.
                    _elements.Pop();

                    writer.WriteEndElement();
                }
            }
            else if (reader.NodeType == XmlNodeType.Text)
            {
                // When the reader cannot hand out value chunks, the whole text value is written in
                // one call.
                if (!_canReadValueChunk)
                {
                    writer.WriteString(reader.Value);
                }
                else
                {
                    int length;
                    char[] chunkBuffer = new char[ChunkBufferSize];
                    // Large text nodes are copied in blocks of ChunkBufferSize characters; the
                    // loop ends when ReadValueChunk returns 0.
                    while ((length = reader.ReadValueChunk(chunkBuffer, 0, ChunkBufferSize)) > 0)
                    {
                        writer.WriteChars(chunkBuffer, 0, length);
                    }
                }
            }
            else if (reader.NodeType == XmlNodeType.CDATA)
            {
                writer.WriteCData(reader.Value);
            }
            else if (reader.NodeType == XmlNodeType.EntityReference)
            {
                writer.WriteEntityRef(reader.Name);
            }
            else if (reader.NodeType == XmlNodeType.ProcessingInstruction || reader.NodeType == XmlNodeType.XmlDeclaration)
            {
                // The XML declaration is written through WriteProcessingInstruction, with the name
                // and value the reader gives for it.
                writer.WriteProcessingInstruction(reader.Name, reader.Value);
            }
            else if (reader.NodeType == XmlNodeType.Comment)
            {
                writer.WriteComment(reader.Value);
            }
            else if (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.SignificantWhitespace)
            {
                writer.WriteWhitespace(reader.Value);
            }
            else if (reader.NodeType == XmlNodeType.EndElement)
            {
                // Every EndElement must match an earlier push, so this pop relies on the stream
                // starting outside any element that is still open.
                _elements.Pop();

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the current element (and any sub element), writes it as is
        /// into the writer, without changing the element stack.
        /// </summary>
        /// <param name="reader">the reader being transformed.</param>
        /// <param name="writer">the writer containing the produced transformation.</param>
        protected void ReadWriteElement(XmlReader reader, XmlWriter writer)
        {
            // wrap into a stack in order to know when the element has
            // been fully read.
            Stack<bool> toProcess = new Stack<bool>();

            // initialize the loop
            toProcess.Push(false);

            // The stack starts with a false sentinel. Each start element pushes true, and each end
            // or empty element pops once. The loop stops when the sentinel is back on top, which
            // leaves the reader on the last node of the element.
            do
            {
                // The element stack of this class is pushed and popped in balance while copying,
                // so after the copy it is the same as before the call.
                ReadWriteXmlNode(reader, writer);

                // read until the initial element has been poped.
                // if an element is located, inc the stack levrel
                if (reader.NodeType == XmlNodeType.Element)
                {
                    toProcess.Push(true);
                }

                // if the current element is empty or the end of an element
                // descrease the level.
                if ((reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement) || reader.NodeType == XmlNodeType.EndElement)
                {
                    toProcess.Pop();
                }
            }
            while (toProcess.Peek() && reader.Read());
        }

        /// <summary>
        /// Peeks the element stack with to required depth
        /// </summary>
        /// <param name="depth">the depth to be peeked.</param>
        /// <returns>an array containing the stack content.</returns>
        protected X5XmlElement[] PeekElements(int depth)
        {
            // A depth of 0 or less returns null instead of an empty array, so callers must check
            // for null.
            X5XmlElement[] elements = null;
            if (depth > 0)
            {
                // initialize the array to store the peeked elements
                elements = new X5XmlElement[depth];

                // pop the required depth
                for (int i = 0; i < depth; i++)
                {
                    // When the stack is shallower than the requested depth, the remaining slots
                    // are null. For example, depth 4 with 2 open elements gives [parent,
                    // grandparent, null, null].
                    if (_elements.Count > 0)
                    {
                        // Index 0 holds the innermost open element, and higher indexes hold outer
                        // ancestors.
                        elements[i] = _elements.Pop();
                    }
                    else
                    {
                        elements[i] = null;
                    }
                }

                // put back the content in the stack
                for (int index = depth - 1; index >= 0; index--)
                {
                    // push if non null only
                    if (elements[index] != null)
                    {
                        // Pushing back from the highest index down restores the original order.
                        // Clones are pushed, and the array keeps the popped instances.
                        _elements.Push(elements[index].Clone());
                    }
                }
            }
            // The returned array is only a snapshot and is not part of the stack, so changing it
            // has no effect on the stack.
            return elements;
        }

        #endregion

        #region protected properties

        /// <summary>
        /// Gets the reader being transformed.
        /// </summary>
        protected XmlReader DocumentReader
        {
            get { return _documentReader; }
        }

        /// <summary>
        /// Gets the writer containing the produced transformation.
        /// </summary>
        protected XmlWriter DocumentWriter
        {
            get { return _documentWriter; }
        }

        /// <summary>
        /// Gets the collection of binaries (images)
        /// </summary>
        protected Dictionary<string, byte[]> Binaries
        {
            get { return _binaries; }
        }

        #endregion
    }
}
