/*
 * Keeps the installed-package cache in memory as InstalledInfPackages and moves it to and from an
 * XML file through the injected wrapper. The file holds a root InstalledPackages element with
 * Package elements carrying an Id attribute, each holding Inf elements with Name and PublishedName
 * attributes. Load discards the in-memory cache before reading, and Save rebuilds the wrapper's
 * document from scratch, so a saved file reflects only what is in memory.
 */
using System.IO;
using System.Xml;
using CommonUtils.OsFiles.XmlDocumentWrapper;

namespace UWDBootstrapper_Common.InstalledPackages
{
    /// <summary>
    /// The cache of installed packages: which published name each INF of a package got.
    /// </summary>
    public class InstalledPackagesSettings
    {
        private const string ROOT_ELEMENT = "InstalledPackages";
        private const string PACKAGE_ELEMENT = "Package";
        private const string INF_ELEMENT = "Inf";
        private const string ID_ATTRIBUTE = "Id";
        private const string NAME_ATTRIBUTE = "Name";
        private const string PUBLISHED_NAME_ATTRIBUTE = "PublishedName";

        private readonly IXmlDocumentWrapper m_xmlDocumentWrapper;

        public InstalledPackagesSettings(IXmlDocumentWrapper xmlDocumentWrapper)
        {
            m_xmlDocumentWrapper = xmlDocumentWrapper;
            // Starts empty so Save works without a prior Load.
            InstalledINFPackages = new InstalledInfPackages();
        }

        public InstalledInfPackages InstalledINFPackages { get; private set; }

        /// <summary>
        /// An empty path or a missing file gives an empty cache.
        /// </summary>
        public void Load(string path)
        {
            // Replaced before the path check, so an empty path or missing file also clears
            // whatever was loaded before.
            InstalledINFPackages = new InstalledInfPackages();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }

            m_xmlDocumentWrapper.Load(path);
            // A bare element name selects only direct Package children of the root; any other
            // elements are ignored.
            foreach (XmlElement packageElement in m_xmlDocumentWrapper.Document.DocumentElement.SelectNodes(PACKAGE_ELEMENT))
            {
                // The indexer creates the package on first use, so Package elements sharing an Id
                // merge their Inf lists, a Package with no Inf still becomes an empty entry, and a
                // missing Id attribute reads as an empty string key.
                var package = InstalledINFPackages[packageElement.GetAttribute(ID_ATTRIBUTE)];
                foreach (XmlElement infElement in packageElement.SelectNodes(INF_ELEMENT))
                {
                    package.InstalledInfs.Add(new InstalledInf()
                    {
                        Name = infElement.GetAttribute(NAME_ATTRIBUTE),
                        PublishedName = infElement.GetAttribute(PUBLISHED_NAME_ATTRIBUTE),
                    });
                }
            }
        }

        /// <summary>
        /// An empty path writes nothing.
        /// </summary>
        public void Save(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            XmlDocument document = m_xmlDocumentWrapper.Document;
            // Clears the document the wrapper still holds from an earlier Load or Save, so the
            // declaration and root are not added twice.
            document.RemoveAll();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = document.CreateElement(ROOT_ELEMENT);
            document.AppendChild(root);
            // Packages come out in dictionary enumeration order; an empty package is written as an
            // empty Package element.
            foreach (var entry in InstalledINFPackages)
            {
                XmlElement packageElement = document.CreateElement(PACKAGE_ELEMENT);
                packageElement.SetAttribute(ID_ATTRIBUTE, entry.Key);
                root.AppendChild(packageElement);
                foreach (var inf in entry.Value.InstalledInfs)
                {
                    XmlElement infElement = document.CreateElement(INF_ELEMENT);
                    infElement.SetAttribute(NAME_ATTRIBUTE, inf.Name);
                    infElement.SetAttribute(PUBLISHED_NAME_ATTRIBUTE, inf.PublishedName);
                    packageElement.AppendChild(infElement);
                }
            }
            // The wrapper keeps this document, which the next Save clears again.
            m_xmlDocumentWrapper.Save(path);
        }
    }
}
