/*
 * Hands out IXmlDocumentWrapper instances on request.
 */
namespace CommonUtils.OsFiles.XmlDocumentWrapper
{
    public interface IXmlDocumentWrapperProvider
    {
        IXmlDocumentWrapper GetXmlDocumentWrapper();
    }
}
