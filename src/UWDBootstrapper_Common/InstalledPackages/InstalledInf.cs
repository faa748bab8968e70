namespace UWDBootstrapper_Common.InstalledPackages
{
    public class InstalledInf
    {
        /// <summary>
        /// The INF as the command line gave it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The name the driver store published it under, oemNN.inf.
        /// </summary>
        public string PublishedName { get; set; }
    }
}
