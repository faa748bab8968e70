/*
 * Runs a program without a shell or window, captures its standard output as one string and returns
 * its exit code.
 */
using System.Diagnostics;

namespace CommonUtils.OsExecute
{
    public class OsExecute : IOsExecute
    {
        public int Execute(string fileName, string arguments, out string output)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };

            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so a child that fills the pipe
                // buffer cannot block while the parent waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
