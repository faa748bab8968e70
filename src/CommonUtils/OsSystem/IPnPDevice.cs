namespace CommonUtils.OsSystem
{
    public interface IPnPDevice
    {
        /// <summary>
        /// Runs pnputil with the arguments and returns its exit code.
        /// </summary>
        int RunPnPUtil(string arguments, out string output);

        /// <summary>
        /// The instance ID of the device of the class whose driver is the published INF, or an
        /// empty string.
        /// </summary>
        string GetPnPDeviceInstance(string classGuid, string publishedInf);
    }
}
