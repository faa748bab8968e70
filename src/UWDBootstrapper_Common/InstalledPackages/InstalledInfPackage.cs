/*
 * The INFs installed for one package; the list starts empty.
 */
using System.Collections.Generic;

namespace UWDBootstrapper_Common.InstalledPackages
{
    public class InstalledInfPackage
    {
        public List<InstalledInf> InstalledInfs { get; set; } = new List<InstalledInf>();
    }
}
