/*
 * Tests two library parts directly, without starting the program: reading [Version] values from
 * INF files through FileSystem, and saving and reloading the installed-packages cache through
 * InstalledPackagesSettings. Each test writes its files into its own fresh folder from
 * TestProgram.
 */
using System.IO;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using UWDBootstrapper_Common.InstalledPackages;
using Xunit;

namespace PnPInstaller.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void InfVersionValuesIgnoreCaseCommentsAndOtherSections()
        {
            var program = new TestProgram();
            string inf = program.Path("a.inf");
            // The file puts decoy ClassGuid and CatalogFile keys in a comment, in [Strings] and in
            // [Install], and writes the real ones with an odd-case spaced header, upper-case keys,
            // padding and trailing comments, so only section-aware, case-insensitive, trimmed
            // parsing passes.
            File.WriteAllText(inf,
                "; ClassGuid={00000000-0000-0000-0000-000000000000}\n" +
                "[Strings]\nCatalogFile=wrong.cat\n" +
                "[ version ] ; the header\n" +
                "  CLASSGUID = {4d36e972-e325-11ce-bfc1-08002be10318} ; net\n" +
                "catalogfile=a.cat\n" +
                "[Install]\nClassGuid=wrong\n");
            string noVersion = program.Path("b.inf");
            File.WriteAllText(noVersion, "[Install]\nCatalogFile=b.cat\n");
            var fileSystem = new FileSystem(new DirectoryInfoWrapper());

            Assert.Equal("{4d36e972-e325-11ce-bfc1-08002be10318}", fileSystem.GetClassGuidFromINF(inf));
            Assert.Equal("a.cat", fileSystem.GetCatalogFileFromINF(inf));
            // b.inf has a CatalogFile key but no [Version] section, and the expected result is an
            // empty string rather than "b.cat".
            Assert.Equal(string.Empty, fileSystem.GetCatalogFileFromINF(noVersion));
        }

        [Fact]
        public void CacheReadsBackWhatWasSaved()
        {
            var program = new TestProgram();
            string cache = program.Path("cache.xml");
            var provider = new XmlDocumentWrapperProvider();
            var saved = new InstalledPackagesSettings(provider.GetXmlDocumentWrapper());
            // cache.xml does not exist yet in the fresh folder, so this Load starts from a missing
            // file.
            saved.Load(cache);
            // "P" and "Q" are indexed before anything adds them, so the test relies on the indexer
            // supplying an entry for a new key.
            saved.InstalledINFPackages["P"].InstalledInfs.Add(new InstalledInf() { Name = "a.inf", PublishedName = "oem3.inf" });
            saved.InstalledINFPackages["Q"].InstalledInfs.Add(new InstalledInf() { Name = "b.inf", PublishedName = "oem4.inf" });
            // Removing "Q" before saving checks that a removal reaches the file: the reload must
            // list only "P".
            saved.InstalledINFPackages.Remove("Q");
            saved.Save(cache);

            var loaded = new InstalledPackagesSettings(provider.GetXmlDocumentWrapper());
            loaded.Load(cache);

            Assert.Equal(new[] { "P" }, loaded.InstalledINFPackages.Keys);
            InstalledInf inf = Assert.Single(loaded.InstalledINFPackages["P"].InstalledInfs);
            Assert.Equal("a.inf", inf.Name);
            Assert.Equal("oem3.inf", inf.PublishedName);
        }
    }
}
