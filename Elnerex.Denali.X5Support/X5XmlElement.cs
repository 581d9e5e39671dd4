namespace Elnerex.Denali.X5Support
{
    /// <summary>
    /// Describes an non mutable Xml element holding is local name and namespace.
    /// </summary>
    internal class X5XmlElement
    {
        #region private members

        /// <summary>
        /// Defines the namepsace URI of the Xml element.
        /// </summary>
        private readonly string _namespaceUri;

        /// <summary>
        /// Defines the local name of the Xml element.
        /// </summary>
        private readonly string _localName;

        #endregion

        #region constructors

        /// <summary>
        /// Sets the instance with the specified namespace URI and local name.
        /// </summary>
        /// <param name="namespaceUri">the element namespace URI.</param>
        /// <param name="localName">the element local name.</param>
        public X5XmlElement(string namespaceUri, string localName)
        {
            // There is no setter. Clone exists so that PeekElements can push back instances that
            // are separate from the array it returns.
            _namespaceUri = namespaceUri;
            _localName = localName;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a new instance from the current instance.
        /// </summary>
        /// <returns>the cloned instance.</returns>
        public X5XmlElement Clone()
        {
            // The copy shares the same strings, which is sufficient because the type exposes no
            // way to change them.
            return new X5XmlElement(_namespaceUri, _localName);
        }

        #endregion

        #region public properties

        /// <summary>
        /// Gets the element namespace URI.
        /// </summary>
        public string NamespaceUri
        {
            get { return _namespaceUri; }
        }

        /// <summary>
        /// Gets the element local name.
        /// </summary>
        public string LocalName
        {
            get { return _localName; }
        }

        #endregion
    }
}
