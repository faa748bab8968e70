/*
 * Returns a new XmlDocumentWrapper, with its own empty document, on every call.
 */
namespace CommonUtils.OsFiles.XmlDocumentWrapper
{
    public class XmlDocumentWrapperProvider : IXmlDocumentWrapperProvider
    {
        public IXmlDocumentWrapper GetXmlDocumentWrapper()
        {
            return new XmlDocumentWrapper();
        }
    }
}
