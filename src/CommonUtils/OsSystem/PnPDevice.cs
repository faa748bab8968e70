/*
 * Drives the pnputil tool through an OsExecute it creates itself. RunPnPUtil runs it and restores
 * its non-failure exit codes, and GetPnPDeviceInstance builds on it to enumerate one device class
 * and scan the text output. That output is read as "Field: value" lines, where a device's Instance
 * ID line comes before its Driver Name line.
 */
using System;

namespace CommonUtils.OsSystem
{
    public class PnPDevice : IPnPDevice
    {
        private const string PNPUTIL = "pnputil";
        private const string INSTANCE_ID_FIELD = "Instance ID";
        private const string DRIVER_NAME_FIELD = "Driver Name";

        /// <summary>
        /// pnputil's exit codes that are not failures: more items, marked for deletion, reboot
        /// required.
        /// </summary>
        private static readonly int[] PNPUTIL_NON_FAILURE_CODES = { 0x103, 0x430, 0xBC2 };

        private readonly CommonUtils.OsExecute.IOsExecute m_osExecute;

        public PnPDevice()
        {
            m_osExecute = new CommonUtils.OsExecute.OsExecute();
        }

        public int RunPnPUtil(string arguments, out string output)
        {
            int exitCode = m_osExecute.Execute(PNPUTIL, arguments, out output);
            // Outside Windows a process exit code keeps only its low 8 bits, so pnputil's codes
            // above 255 are restored from them.
            if (!OperatingSystem.IsWindows())
            {
                foreach (int code in PNPUTIL_NON_FAILURE_CODES)
                {
                    // For example 0xBC2 (3010) exits as 0xC2 (194) outside Windows and is returned
                    // as 3010 again; any other code passes through unchanged.
                    if (exitCode == (code & 0xFF))
                    {
                        return code;
                    }
                }
            }
            return exitCode;
        }

        public string GetPnPDeviceInstance(string classGuid, string publishedInf)
        {
            string output;
            // Any non-zero exit, including the non-failure codes, gives an empty result.
            if (RunPnPUtil("/enum-devices /class \"" + classGuid + "\"", out output) != 0)
            {
                return string.Empty;
            }

            string instanceId = string.Empty;
            // Splitting on '\n' leaves a trailing '\r' on each line, which the Trim calls remove.
            foreach (var line in output.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }

                string field = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                // Field names match exactly and case-sensitively; the latest instance ID is kept
                // so the Driver Name line that follows can be tied to it.
                if (field == INSTANCE_ID_FIELD)
                {
                    instanceId = value;
                }
                else if (field == DRIVER_NAME_FIELD && string.Equals(value, publishedInf, StringComparison.OrdinalIgnoreCase))
                {
                    return instanceId;
                }
            }
            return string.Empty;
        }
    }
}
