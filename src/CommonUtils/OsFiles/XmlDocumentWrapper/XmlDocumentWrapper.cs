/*
 * Holds one XmlDocument for its whole life: Load fills it from a file, callers edit the same
 * instance through Document, and Save writes it out.
 */
using System.Xml;

namespace CommonUtils.OsFiles.XmlDocumentWrapper
{
    public class XmlDocumentWrapper : IXmlDocumentWrapper
    {
        private readonly XmlDocument m_document = new XmlDocument();

        public XmlDocument Document
        {
            get { return m_document; }
        }

        public void Load(string path)
        {
            m_document.Load(path);
        }

        public void Save(string path)
        {
            m_document.Save(path);
        }
    }
}
