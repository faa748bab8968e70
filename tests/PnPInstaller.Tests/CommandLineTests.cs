/*
 * Runs the program end to end through TestProgram, which writes INF files with a given class GUID
 * and catalog into a work folder, runs the installer with arguments and exposes its output and
 * files. The checks cover help, dry mode and each argument error, by exit code, console output and
 * the files left behind.
 */
using System.IO;
using Xunit;

namespace PnPInstaller.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// 255 is -1, the value of PnPInstallerReturnCode.ERROR, cut to its low 8 bits.
        /// </summary>
        private const int ERROR_EXIT = 255;

        [Fact]
        public void HelpPrintsTheOptionsAndExitsZero()
        {
            var program = new TestProgram();

            // Help exits 0 even with other arguments present; its option list carries the
            // dash-prefixed alias pairs printed by CommandLineParser.Help.
            Assert.Equal(0, program.RunPnPInstaller("-h", "-l", "log.txt"));
            Assert.Contains("PnPInstaller", program.Output);
            Assert.Contains("-cucg, -cleanuninstallclassguids", program.Output);
            Assert.Contains("Show this help message", program.Output);
        }

        [Fact]
        public void DryModePublishesNothingAndCachesThePackage()
        {
            var program = new TestProgram();
            // Two INFs of one class, one nested in a subfolder of the folder passed with -f.
            program.WriteInf("drivers/a.inf", "{4d36e972-e325-11ce-bfc1-08002be10318}", "a.cat");
            program.WriteInf("drivers/sub/b.inf", "{4d36e972-e325-11ce-bfc1-08002be10318}", "b.cat");

            Assert.Equal(0, program.RunPnPInstaller("-i", "-dry", "-f", "drivers", "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));

            // Dry mode creates no INF folder under the work folder, yet still writes the package
            // to the cache and notes dry mode in the log.
            Assert.False(Directory.Exists(program.Path("INF")));
            Assert.Contains("<Package Id=\"P\"", File.ReadAllText(program.Path("cache.xml")));
            Assert.Contains("Running in dry mode", File.ReadAllText(program.Path("log.txt")));
        }

        [Fact]
        public void ArgumentErrorsFailTheRun()
        {
            var program = new TestProgram();
            string inf = program.WriteInf("a.inf", "{4d36e972-e325-11ce-bfc1-08002be10318}", "a.cat");

            // None of -i, -u or -r is given, so the mode check fails.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-f", inf, "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));
            Assert.Contains("Need install/repair/uninstall argument", program.Output);

            // A named INF that doesn't exist fails the run; this check is reached without -pc.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-i", "-f", "missing.inf", "-pi", "P", "-l", "log.txt"));
            Assert.Contains("File doesn't exist: missing.inf", program.Output);

            // Uninstall needs the cache path, so -u without -pc fails.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-u", "-f", inf, "-pi", "P", "-l", "log.txt"));
            Assert.Contains("The value \"packagesCachePath\" is not set", program.Output);

            // -cup without -cucg: the two clean uninstall options must come together.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-r", "-f", inf, "-pi", "P", "-pc", "cache.xml", "-cup", "old*.cat", "-l", "log.txt"));
            Assert.Contains("Both clean uninstall values should be either set or unset", program.Output);

            // -x makes CommandLineParser.Parse fail.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-i", "-x", "-l", "log.txt"));
            Assert.Contains("Failed to parse arguments", program.Output);

            // -f as the last argument has no value, the ERROR_MISSING_COMMANDLINE_VALUE case of
            // Parse.
            Assert.Equal(ERROR_EXIT, program.RunPnPInstaller("-i", "-f"));
            Assert.Contains("Failed to parse arguments", program.Output);

            // Without -l the run exits 1, not 255 like the other argument errors.
            Assert.Equal(1, program.RunPnPInstaller("-i", "-f", inf, "-pi", "P"));
            Assert.Contains("LogPath argument is missing", program.Output);
        }
    }
}
