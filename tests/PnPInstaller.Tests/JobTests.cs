/*
 * End-to-end checks of the install, uninstall and repair jobs through TestProgram: the oemNN.inf
 * copies published in the INF folder, the package cache, a source that changed after install, and
 * the reboot exit code. Each test starts from a new TestProgram and ties a published copy back to
 * its source by comparing file text.
 */
using System.IO;
using System.Linq;
using UWDBootstrapper_Common.InstalledPackages;
using Xunit;

namespace PnPInstaller.Tests
{
    public class JobTests
    {
        private const string CLASS_GUID = "{4d36e972-e325-11ce-bfc1-08002be10318}";
        /// <summary>
        /// A second class, for INFs that must fall outside a class filter.
        /// </summary>
        private const string OTHER_CLASS_GUID = "{4d36e97d-e325-11ce-bfc1-08002be10318}";
        /// <summary>
        /// 3010 is 0xBC2, so its low 8 bits give 194, the exit code seen for a reboot.
        /// </summary>
        private const int REBOOT_EXIT = 3010 & 0xFF;

        [Fact]
        public void InstallPublishesEachInfAndCachesItsPublishedName()
        {
            var program = new TestProgram();
            // One INF named directly, one in drivers and one in a subfolder of it with another
            // class, so -f "a.inf,drivers" mixes a file with a recursively searched folder.
            program.WriteInf("a.inf", CLASS_GUID, "a.cat");
            program.WriteInf("drivers/b.inf", CLASS_GUID, "b.cat");
            program.WriteInf("drivers/sub/c.inf", OTHER_CLASS_GUID, "c.cat");

            Assert.Equal(0, program.RunPnPInstaller("-i", "-f", "a.inf,drivers", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));

            var infs = program.ReadCache("cache.xml")["P"].InstalledInfs;
            // All three land under P with distinct published names, and each published copy has
            // the same text as its source.
            Assert.Equal(3, infs.Count);
            Assert.Equal(3, infs.Select(x => x.PublishedName).Distinct().Count());
            foreach (var inf in infs)
            {
                Assert.Matches("^oem[0-9]+\\.inf$", inf.PublishedName);
                Assert.Equal(File.ReadAllText(program.Path(inf.Name)), File.ReadAllText(program.Path("INF/" + inf.PublishedName)));
            }

            program.WriteInf("d.inf", CLASS_GUID, "d.cat");
            // A run without -pc still publishes, making four oem*.inf files, but leaves the cache
            // without package Q.
            Assert.Equal(0, program.RunPnPInstaller("-i", "-f", "d.inf", "-pi", "Q", "-l", "log.txt"));
            Assert.Equal(4, Directory.GetFiles(program.Path("INF"), "oem*.inf").Length);
            Assert.False(program.ReadCache("cache.xml").ContainsKey("Q"));
        }

        [Fact]
        public void UninstallRemovesThePublishedCopiesAndThePackage()
        {
            var program = new TestProgram();
            program.WriteInf("a.inf", CLASS_GUID, "a.cat");
            program.WriteInf("drivers/b.inf", CLASS_GUID, "b.cat");
            // Shared so install and uninstall name the same sources, package and cache.
            string[] args = { "-f", "a.inf,drivers", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt" };
            Assert.Equal(0, program.RunPnPInstaller(new[] { "-i" }.Concat(args).ToArray()));

            // Uninstall removes both published copies and the package entry, leaving an empty
            // cache.
            Assert.Equal(0, program.RunPnPInstaller(new[] { "-u" }.Concat(args).ToArray()));
            Assert.Empty(Directory.GetFiles(program.Path("INF"), "oem*.inf"));
            Assert.Empty(program.ReadCache("cache.xml"));

            // A second uninstall of a package no longer cached still exits 0.
            Assert.Equal(0, program.RunPnPInstaller(new[] { "-u" }.Concat(args).ToArray()));
        }

        [Fact]
        public void UninstallKeepsAStoreInfWhoseSourceChanged()
        {
            var program = new TestProgram();
            program.WriteInf("a.inf", CLASS_GUID, "a.cat");
            Assert.Equal(0, program.RunPnPInstaller("-i", "-f", "a.inf", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));
            string published = program.ReadCache("cache.xml")["P"].InstalledInfs.Single().PublishedName;

            // Rewritten with another catalog, so the source no longer matches its published copy.
            program.WriteInf("a.inf", CLASS_GUID, "a2.cat");
            Assert.Equal(0, program.RunPnPInstaller("-u", "-f", "a.inf", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));

            // The changed source keeps the published copy in place, yet the package still leaves
            // the cache.
            Assert.True(File.Exists(program.Path("INF/" + published)));
            Assert.Empty(program.ReadCache("cache.xml"));
        }

        [Fact]
        public void RepairRemovesRelatedInfsThenInstalls()
        {
            var program = new TestProgram();
            // related matches both old*.cat and CLASS_GUID; otherClass matches the catalog pattern
            // in another class; otherCatalog is in the class but its catalog matches neither
            // pattern.
            string related = program.WriteInf("old1.inf", CLASS_GUID, "old1.cat");
            string otherClass = program.WriteInf("old2.inf", OTHER_CLASS_GUID, "old2.cat");
            string otherCatalog = program.WriteInf("other.inf", CLASS_GUID, "other.cat");
            foreach (var inf in new[] { related, otherClass, otherCatalog })
            {
                // Published straight through the pnputil stub, so they sit in the store but in no
                // cache.
                Assert.Equal(0, program.Run(TestProgram.PnPUtil, "/add-driver", inf, "/install"));
            }
            program.WriteInf("new.inf", CLASS_GUID, "new.cat");

            // -cup takes a comma list of catalog wildcards and -cucg the class GUIDs; of the
            // three, only the INF matching both is removed before new.inf is installed.
            Assert.Equal(0, program.RunPnPInstaller("-r", "-f", "new.inf", "-pi", "P", "-pc", "cache.xml", "-cup", "old*.cat,x.cat", "-cucg", CLASS_GUID, "-l", "log.txt"));

            var store = Directory.GetFiles(program.Path("INF"), "oem*.inf").Select(File.ReadAllText).ToList();
            // Three copies remain: the two partial matches and new.inf.
            Assert.Equal(3, store.Count);
            Assert.DoesNotContain(File.ReadAllText(related), store);
            Assert.Contains(File.ReadAllText(otherClass), store);
            Assert.Contains(File.ReadAllText(otherCatalog), store);
            // The cache lists only new.inf, none of the INFs removed by the repair.
            InstalledInf installed = program.ReadCache("cache.xml")["P"].InstalledInfs.Single();
            Assert.Equal("new.inf", installed.Name);
            Assert.Equal(File.ReadAllText(program.Path("new.inf")), File.ReadAllText(program.Path("INF/" + installed.PublishedName)));
        }

        [Fact]
        public void RebootDirectiveGivesRebootUnlessIgnored()
        {
            var program = new TestProgram();
            // The extra text adds an [Install] section whose Reboot line carries a ';' comment.
            program.WriteInf("a.inf", CLASS_GUID, "a.cat", "[Install]\n  Reboot ; restart after the copy\n");

            // A Reboot directive ends the install with the reboot code, and the INF is still
            // cached.
            Assert.Equal(REBOOT_EXIT, program.RunPnPInstaller("-i", "-f", "a.inf", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));
            Assert.Single(program.ReadCache("cache.xml")["P"].InstalledInfs);

            // -ignorereboot turns the same install into exit 0 and prints that the flag is set.
            Assert.Equal(0, program.RunPnPInstaller("-i", "-f", "a.inf", "-pi", "P", "-pc", "cache.xml", "-ignorereboot", "-l", "log.txt"));
            Assert.Contains("IgnoreReboot is set", program.Output);
        }
    }
}
