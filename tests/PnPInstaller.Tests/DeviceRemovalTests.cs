/*
 * Checks that uninstall removes the device node an install created, using the real file system,
 * process, XML and pnputil classes wired as the program's entry point wires them. The work folder
 * is made current and the stubs folder put first on PATH, so the relative INF folder and the
 * pnputil that PnPDevice runs by name are the ones this run sets up. Both are restored in finally,
 * since they are process-wide and an assertion may throw.
 */
using System;
using System.IO;
using CommonUtils.OsCommandLine;
using CommonUtils.OsDebugLog;
using CommonUtils.OsExecute;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using UWDBootstrapper_Common;
using Xunit;

namespace PnPInstaller.Tests
{
    /// <summary>
    /// Devices are removed from Windows 10 20H1 on; this OS reports Linux's version, so the
    /// program's classes are joined as Main joins them with an IOsSystem that reports 20H1.
    /// </summary>
    public class DeviceRemovalTests
    {
        private const string CLASS_GUID = "{4d36e972-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// Reports build 19041, Windows 10 20H1; Sleep returns at once.
        /// </summary>
        private class Windows10_20H1 : IOsSystem
        {
            public Version GetOSVersion()
            {
                return new Version(10, 0, 19041, 0);
            }

            public void Sleep(int milliseconds)
            {
            }
        }

        /// <summary>
        /// Parses with ParseCMD, asserting success, then builds the installer and runs it; the
        /// result is the enum itself, not a process exit code, so no low-byte cut applies.
        /// </summary>
        private static PnPInstallerReturnCode RunAsMain(params string[] args)
        {
            ICommandLineParser cmdParser = new CommandLineParser();
            // The parser is passed by ref and the same variable then goes to RunPnPInstaller, so
            // whatever ParseCMD leaves in it is used.
            Assert.Equal(PnPInstallerReturnCode.OK, PnPInstallerProgram.ParseCMD(args, Logger.Instance, ref cmdParser));
            var pnpInstaller = new global::PnPInstaller.PnPInstaller(new PnPInstallerContext()
            {
                Logger = Logger.Instance,
                FileSystem = new FileSystem(new DirectoryInfoWrapper()),
                XmlDocumentWrapperProvider = new XmlDocumentWrapperProvider(),
                OsExecute = new OsExecute(),
                OsSystem = new Windows10_20H1(),
                PnPDevice = new PnPDevice()
            });
            return PnPInstallerProgram.RunPnPInstaller(pnpInstaller, cmdParser, Logger.Instance);
        }

        [Fact]
        public void UninstallRemovesTheDeviceNode()
        {
            var program = new TestProgram();
            string inf = program.WriteInf("a.inf", CLASS_GUID, "a.cat");
            string previousDirectory = Directory.GetCurrentDirectory();
            string previousPath = Environment.GetEnvironmentVariable("PATH");
            Directory.SetCurrentDirectory(program.WorkDir);
            // Stubs first, so the stub pnputil is found before any other on PATH.
            Environment.SetEnvironmentVariable("PATH", TestProgram.StubsDir + Path.PathSeparator + previousPath);
            try
            {
                Assert.Equal(PnPInstallerReturnCode.OK, RunAsMain("-i", "-f", inf, "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));
                // After install, the class enumeration lists a device whose driver is oem0.inf,
                // the line GetPnPDeviceInstance looks for.
                Assert.Equal(0, program.Run(TestProgram.PnPUtil, "/enum-devices", "/class", CLASS_GUID));
                Assert.Matches("Driver Name: +oem0\\.inf", program.Output);

                // Same arguments with -u, reading the cache the install wrote.
                Assert.Equal(PnPInstallerReturnCode.OK, RunAsMain("-u", "-f", inf, "-pi", "P", "-pc", "cache.xml", "-l", "log.txt"));

                Assert.Equal(0, program.Run(TestProgram.PnPUtil, "/enum-devices"));
                // No Instance ID line in a full enumeration means no device remains, and the
                // published copy is gone from the INF folder.
                Assert.DoesNotContain("Instance ID", program.Output);
                Assert.False(File.Exists(program.Path("INF/oem0.inf")));
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
                Environment.SetEnvironmentVariable("PATH", previousPath);
            }
        }
    }
}
