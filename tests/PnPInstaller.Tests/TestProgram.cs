/*
 * Gives each test a fresh temporary folder, with helpers to write INF files there, read the
 * package cache back, and run processes in it. Run puts the stubs folder ahead of the inherited
 * PATH, so a program that looks up pnputil by name finds the stub. RunPnPInstaller starts the
 * built PnPInstaller.dll through dotnet, and Output keeps the standard output of the latest run.
 * StubsDir is found once by walking up from the test output folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using UWDBootstrapper_Common.InstalledPackages;

namespace PnPInstaller.Tests
{
    /// <summary>
    /// Runs the built program as a user does, in a fresh folder, with stubs/ on PATH.
    /// </summary>
    public class TestProgram
    {
        public static readonly string StubsDir = FindStubsDir();
        public static readonly string PnPUtil = System.IO.Path.Combine(StubsDir, "pnputil");

        public TestProgram()
        {
            // CreateTempSubdirectory makes a new, uniquely named folder for each instance, so
            // tests never see each other's files.
            WorkDir = Directory.CreateTempSubdirectory("pnpinstaller").FullName;
        }

        public string WorkDir { get; private set; }

        public string Output { get; private set; }

        public string Path(string name)
        {
            return System.IO.Path.Combine(WorkDir, name);
        }

        /// <summary>
        /// Writes an INF with the given [Version] values and extra lines, and returns its path.
        /// </summary>
        public string WriteInf(string name, string classGuid, string catalogFile, string extra = "")
        {
            string path = Path(name);
            // Creating the parent folder lets name contain subfolders, such as "drv/x.inf".
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            // For example, WriteInf("x.inf", "{g}", "x.cat") writes a [Version] section with
            // Signature, ClassGuid={g} and CatalogFile=x.cat, followed by extra unchanged.
            File.WriteAllText(path, "[Version]\nSignature=\"$Windows NT$\"\nClassGuid=" + classGuid + "\nCatalogFile=" + catalogFile + "\n" + extra);
            return path;
        }

        public InstalledInfPackages ReadCache(string name)
        {
            var settings = new InstalledPackagesSettings(new XmlDocumentWrapperProvider().GetXmlDocumentWrapper());
            settings.Load(Path(name));
            return settings.InstalledINFPackages;
        }

        public int Run(string fileName, params string[] args)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                WorkingDirectory = WorkDir,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            // PathSeparator is ';' on Windows and ':' elsewhere; listing StubsDir first makes its
            // stubs win over same-named tools further along PATH.
            startInfo.Environment["PATH"] = StubsDir + System.IO.Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");

            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to the end before waiting, because waiting first could
                // block once the child fills the pipe buffer.
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public int RunPnPInstaller(params string[] args)
        {
            string[] all = new string[args.Length + 1];
            // The program's dll is expected next to the test assembly, so
            // RunPnPInstaller("install", "x.inf") runs dotnet <base>/PnPInstaller.dll install
            // x.inf.
            all[0] = System.IO.Path.Combine(AppContext.BaseDirectory, "PnPInstaller.dll");
            args.CopyTo(all, 1);
            return Run("dotnet", all);
        }

        private static string FindStubsDir()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs parent folders until one holds src/PnPInstaller.csproj, treating that folder
            // as the repository root.
            while (!File.Exists(System.IO.Path.Combine(dir.FullName, "src", "PnPInstaller.csproj")))
            {
                dir = dir.Parent;
            }
            return System.IO.Path.Combine(dir.FullName, "stubs");
        }
    }
}
