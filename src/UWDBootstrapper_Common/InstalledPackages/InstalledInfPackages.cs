using System.Collections.Generic;

namespace UWDBootstrapper_Common.InstalledPackages
{
    /// <summary>
    /// Packages keyed by package ID. Reading an ID that is not there adds an empty package for it.
    /// </summary>
    public class InstalledInfPackages : Dictionary<string, InstalledInfPackage>
    {
        public new InstalledInfPackage this[string packageId]
        {
            get
            {
                InstalledInfPackage package;
                if (!TryGetValue(packageId, out package))
                {
                    package = new InstalledInfPackage();
                    Add(packageId, package);
                }
                return package;
            }
        }
    }
}
