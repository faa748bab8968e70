/*
 * Contract for reading the OS version and sleeping for a number of milliseconds.
 */
using System;

namespace CommonUtils.OsSystem
{
    public interface IOsSystem
    {
        Version GetOSVersion();
        void Sleep(int milliseconds);
    }
}
