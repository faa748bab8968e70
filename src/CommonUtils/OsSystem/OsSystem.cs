/*
 * Reports the running OS version from Environment.OSVersion and sleeps by blocking the current
 * thread.
 */
using System;
using System.Threading;

namespace CommonUtils.OsSystem
{
    public class OsSystem : IOsSystem
    {
        public Version GetOSVersion()
        {
            return Environment.OSVersion.Version;
        }

        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
