/*
 * Base for every reply reader here. The constructor loads the XML, registers the nfe, sig and nfe4
 * prefixes and then calls the subclass parse, so derived classes only map XPath results to
 * properties. The helpers return a default instead of throwing when a node is missing. Null or
 * empty input leaves Document and NamespaceManager null and skips parse entirely.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace NFeModelo55Emissor.Xml.Parse
{
    public abstract class Parse
    {
        public Parse(string xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                Document = new XmlDocument();
                // Malformed XML makes LoadXml throw an XmlException, which propagates out of the
                // subclass constructor.
                Document.LoadXml(xml);
                // setNamespace must run before parse, because every XPath in the subclasses uses
                // these prefixes.
                setNamespace();
                // parse runs from the base constructor, before any derived constructor body.
                // Derived field initializers have already run by then, which is why the lists in
                // ParseDocumentoFiscal exist at this point.
                parse();
            }
        }

        private void setNamespace()
        {
            NamespaceManager = new XmlNamespaceManager(Document.NameTable);
            NamespaceManager.AddNamespace("nfe", "http://www.portalfiscal.inf.br/nfe");
            NamespaceManager.AddNamespace("sig", "http://www.w3.org/2000/09/xmldsig#");
            NamespaceManager.AddNamespace("nfe4", "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4");
        }

        public XmlDocument Document { get; protected set; }
        public XmlNamespaceManager NamespaceManager { get; private set; }
        protected abstract void parse();

        public string Xml
        {
            get
            {
                if (Document == null)
                    return "";
                return Document.OuterXml;
            }
        }

        /// <summary>
        /// Returns the first match of each path that matched, in path order, and returns an empty
        /// array, never null, when nothing matches.
        /// </summary>
        protected XmlNode[] getAll(string[] xPaths)
        {
            var list = new List<XmlNode>();
            foreach (var path in xPaths)
            {
                var value = Document.SelectSingleNode(path, NamespaceManager);
                if (value != null)
                {
                    list.Add(value);
                }
            }
            return list.ToArray();
        }

        protected string getInnerText(XmlNode parent, string path)
        {
            return getInnerValue<string>(parent, path, "");
        }

        /// <summary>
        /// Missing parents or nodes, empty text and failed conversions all return the default.
        /// Conversion uses the current culture, so numbers and dates depend on the thread culture.
        /// </summary>
        protected T getInnerValue<T>(XmlNode parent, string path, T defaultValue)
        {
            var node = parent?.SelectSingleNode(path, NamespaceManager);
            if (node == null || string.IsNullOrEmpty(node.InnerText))
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(node.InnerText, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        protected string getAttributeValue(XmlNode parent, string path, string attribute)
        {
            var node = parent.SelectSingleNode(path, NamespaceManager);
            if (node != null)
            {
                return node.Attributes[attribute].Value;
            }
            return "";
        }
    }
}
