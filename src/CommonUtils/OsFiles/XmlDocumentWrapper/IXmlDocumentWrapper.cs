/*
 * Exposes one XmlDocument with Load and Save by file path.
 */
using System.Xml;

namespace CommonUtils.OsFiles.XmlDocumentWrapper
{
    public interface IXmlDocumentWrapper
    {
        XmlDocument Document { get; }
        void Load(string path);
        void Save(string path);
    }
}
