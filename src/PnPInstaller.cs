/*
 * Installs or uninstalls a set of driver INF packages through PnPUtil, and records the published
 * names each package produced so a later uninstall can find them. Init must run first: it reads
 * the action switches, INF paths, package id, cache path and optional clean-uninstall filters from
 * the command line, then checks that every INF exists. Run then acts on the chosen action,
 * optionally purging matching older drivers before installing, rescans devices and pauses. Install
 * and uninstall both load and save the XML cache at m_infCachePath. DryMode skips every PnPUtil
 * call, and each skipped call reports exit code 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CommonUtils;
using CommonUtils.OsCommandLine;
using CommonUtils.OsDebugLog;
using CommonUtils.OsExecute;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using UWDBootstrapper_Common;
using UWDBootstrapper_Common.InstalledPackages;


namespace PnPInstaller
{
    /// <summary>
    /// Holds the state that Init fills and Run consumes; each instance works on the single package
    /// id read by Init.
    /// </summary>
    public class PnPInstaller : IPnPInstaller
    {
        /// <summary>
        /// True only when both the catalog-pattern and class-GUID options were given; Run then
        /// first removes published INFs that match both lists.
        /// </summary>
        private bool m_cleanUninstall;
        /// <summary>
        /// Wildcard patterns tested against an INF's catalog file name; they come from a
        /// comma-separated option whose entries are not trimmed.
        /// </summary>
        private List<string> m_cleanUninstallCatPatterns;
        /// <summary>
        /// Class GUID strings compared to an INF's class GUID by exact, case-sensitive string
        /// equality.
        /// </summary>
        private List<string> m_cleanUninstallClassGuids;
        private IFileSystem m_fileSystem;
        /// <summary>
        /// Path of the XML cache of installed packages; it stays null when the option is absent,
        /// which Init allows only for INSTALL.
        /// </summary>
        private string m_infCachePath;
        /// <summary>
        /// Source INF paths collected by Init, with folders already expanded; the same strings are
        /// stored as names in the cache and looked up again on uninstall.
        /// </summary>
        private List<string> m_infs;
        /// <summary>
        /// Stays UNKNOWN until InitInstallMode succeeds; Run returns ERROR for UNKNOWN.
        /// </summary>
        private InstallAction m_installAction;
        private ILogger m_logger;
        private IOsExecute m_osExecute;
        private IOsSystem m_osSystem;
        private IPnPDevice m_pnpDevice;
        /// <summary>
        /// Key of this package's entry in the installed-packages cache.
        /// </summary>
        private string m_packageId;
        private IXmlDocumentWrapperProvider m_xmlDocumentWrapperProvider;

        /// <summary>
        /// When true, no PnPUtil call is made and each wrapper returns 0 with empty output, so runs
        /// take the success path without touching drivers.
        /// </summary>
        public bool DryMode { get; set; }

        /// <summary>
        /// Folder whose top level is scanned for published INFs when related drivers are purged.
        /// </summary>
        private readonly string WINDOWS_INF_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "INF");
        /// <summary>
        /// From this OS version on, UninstallINF also looks up and removes the device instance tied
        /// to an INF.
        /// </summary>
        private readonly Version Win10_20H1 = new Version(10, 0, 19041, 0);

        /// <summary>
        /// Copies the services out of the context; Run cannot do its work until Init has succeeded.
        /// </summary>
        public PnPInstaller(IPnPInstallerContext pnpInstallerContext)
        {
            m_installAction = InstallAction.UNKNOWN;
            m_logger = pnpInstallerContext.Logger;
            m_fileSystem = pnpInstallerContext.FileSystem;
            m_xmlDocumentWrapperProvider = pnpInstallerContext.XmlDocumentWrapperProvider;
            m_osExecute = pnpInstallerContext.OsExecute;
            m_osSystem = pnpInstallerContext.OsSystem;
            m_pnpDevice = pnpInstallerContext.PnPDevice;
            m_infs = new List<string>();
            m_cleanUninstall = false;
        }

        /// <summary>
        /// Runs the three setup steps in order and returns the first failing code. The action must
        /// be known before values are read, because the cache-path requirement depends on it, and
        /// files can only be validated once m_infs has been filled.
        /// </summary>
        public PnPInstallerReturnCode Init(ICommandLineParser cmdParser)
        {
            m_logger.Log(LogLevel.VERBOSE, "Init()");

            // Init the mode of installation
            var initInstallModeResult = InitInstallMode(cmdParser);
            if (initInstallModeResult != PnPInstallerReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, "Failed to initialize installation mode, error code: " + initInstallModeResult.ToString());
                return initInstallModeResult;
            }

            // Init all the fields that Run() method requires
            var initPnpInstallerValuesResult = InitPnpInstallerValues(cmdParser);
            if (initPnpInstallerValuesResult != PnPInstallerReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, "Failed to initialize infs array, error code: " + initPnpInstallerValuesResult.ToString());
                return initPnpInstallerValuesResult;
            }

            // Validate all the files
            var validateFilesResult = ValidateFiles();
            if (validateFilesResult != PnPInstallerReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, "Failed to validate files");
                return validateFilesResult;
            }

            return PnPInstallerReturnCode.SUCCESS;
        }

        /// <summary>
        /// Adds the INF to the driver store and installs it on devices. The exit code is returned
        /// raw, and the PnPUtil output comes back in result for published-name parsing; in dry mode
        /// result stays empty.
        /// </summary>
        protected int InstallINF(string inf, out string result)
        {
            var exitCode = 0;
            result = string.Empty;

            Logger.Instance.Log(LogLevel.VERBOSE, "Installing INF: " + inf);
            if (!DryMode)
            {
                // The path is quoted so that a path with spaces stays one argument.
                exitCode = m_pnpDevice.RunPnPUtil(string.Concat("/add-driver \"", inf, "\" /install"), out result);
            }

            return exitCode;
        }

        /// <summary>
        /// Installs each INF in order and rebuilds this package's cache entry from the published
        /// names it gets. A hard failure returns ERROR at once, before the cache is saved, so INFs
        /// already installed in this call are not recorded. A reboot-pending code is kept and
        /// returned only if no later INF fails.
        /// </summary>
        protected PnPInstallerReturnCode InstallInfs(List<string> infs)
        {
            PnPInstallerReturnCode result = PnPInstallerReturnCode.SUCCESS;
            string pnpUtilResult;
            string publishedName;

            // The cache is loaded before any install so that other packages' entries are still
            // present when it is saved at the end.
            var installedInfsSettings = new InstalledPackagesSettings(m_xmlDocumentWrapperProvider.GetXmlDocumentWrapper());
            installedInfsSettings.Load(m_infCachePath);

            var installedInfPackageObj = installedInfsSettings.InstalledINFPackages[m_packageId];
            // The package's INF list is replaced, not merged, so a repair records only what this
            // run installs. The indexer adds an empty package for an m_packageId it doesn't hold.
            installedInfPackageObj.InstalledInfs = new List<InstalledInf>();

            m_logger.Log(LogLevel.INFO, "Installing Infs");
            foreach (var inf in infs)
            {
                m_logger.Log(LogLevel.INFO, "Installing " + inf);
                int exitCode = InstallINF(inf, out pnpUtilResult);
                // These two codes count as success that needs a reboot, 0x103 counts as plain
                // success, and any other non-zero code aborts. Example: codes 0, 0xBC2, 0 return
                // PENDING_FOR_REBOOT; codes 0, 5 return ERROR at the second INF.
                if ((exitCode == 0x430) || exitCode == 0xBC2)
                {
                    result = PnPInstallerReturnCode.PENDING_FOR_REBOOT;
                }
                else if ((exitCode != 0) && (exitCode != 0x103))
                {
                    m_logger.Log(LogLevel.ERROR, "Failed to install INF, error code: " + exitCode.ToString());
                    return PnPInstallerReturnCode.ERROR;
                }

                /// Get the published name of the INF
                var getRetVal = GetPublishedName(pnpUtilResult, out publishedName);
                if(getRetVal != PnPInstallerReturnCode.SUCCESS)
                {
                    m_logger.Log(LogLevel.ERROR, "Failed to get INF's published name, error code: " + getRetVal.ToString());
                    // No return from here since for some drivers PnPUtil doesn't return a published name in output
                }
                /// Save the INF

                if (!string.IsNullOrEmpty(publishedName))
                {
                    m_logger.Log(LogLevel.VERBOSE, "publishedName = " + publishedName);
                    var item = new InstalledInf();
                    item.Name = inf;
                    item.PublishedName = publishedName;
                    installedInfPackageObj.InstalledInfs.Add(item);
                }
            }
            // Save also runs in dry mode; the entry is then left with an empty INF list.
            installedInfsSettings.Save(m_infCachePath);
            return result;
        }

        /// <summary>
        /// Asks PnPUtil to rescan hardware after drivers were added or removed; returns 0 in dry
        /// mode.
        /// </summary>
        protected int RefreshDevices()
        {
            int exitCode = 0;
            Logger.Instance.Log(LogLevel.VERBOSE, "Refreshing devices");
            if (!DryMode)
            {
                string result;
                exitCode = m_pnpDevice.RunPnPUtil("/scan-devices", out result);
            }
            return exitCode;
        }

        /// <summary>
        /// Performs the action chosen by Init, with INSTALL and REPAIR taking the same path.
        /// UNINSTALL never returns ERROR because its failures are downgraded to WARNING. The rescan
        /// and pause follow every valid action, and a failed rescan does not change the returned
        /// code. Pass sleep as false to skip the pause.
        /// </summary>
        public PnPInstallerReturnCode Run(bool sleep = true)
        {
            m_logger.Log(LogLevel.VERBOSE, "Run()");

            PnPInstallerReturnCode errorCode;
            var infs = string.Join(", ", m_infs);

            if ((m_installAction == InstallAction.INSTALL) || (m_installAction == InstallAction.REPAIR))
            {
                // Installation or repair of a package involves an uninstallation step as well
                PnPInstallerReturnCode uninstallErrorCode = PnPInstallerReturnCode.ERROR;
                if (m_cleanUninstall)
                {
                    m_logger.Log(LogLevel.VERBOSE, "Uninstalling related INFs: " + infs);
                    // Try to remove left overs from previous versions
                    uninstallErrorCode = UninstallRelatedInfs(m_cleanUninstallCatPatterns, m_cleanUninstallClassGuids);
                    if (uninstallErrorCode == PnPInstallerReturnCode.ERROR)
                    {
                        m_logger.Log(LogLevel.ERROR, "Failed to uninstall related INFs");
                    }
                }

                m_logger.Log(LogLevel.VERBOSE, "Installing: " + infs);
                errorCode = InstallInfs(m_infs);

                // Example: the purge returns ERROR and the install returns PENDING_FOR_REBOOT; the
                // result becomes INSTALLED_BUT_UNINSTALL_FAILED, so the reboot hint is not
                // reported. An install ERROR is kept as it is.
                if (m_cleanUninstall && (errorCode != PnPInstallerReturnCode.ERROR) && (uninstallErrorCode == PnPInstallerReturnCode.ERROR))
                {
                    errorCode = PnPInstallerReturnCode.INSTALLED_BUT_UNINSTALL_FAILED;
                }
            }
            else if (m_installAction == InstallAction.UNINSTALL)
            {
                m_logger.Log(LogLevel.VERBOSE, "Uninstalling: " + infs);
                errorCode = UninstallInfs(m_infs);
                // The downgrade makes an uninstall run end with WARNING instead of ERROR, whatever
                // failed inside UninstallInfs.
                if (errorCode == PnPInstallerReturnCode.ERROR)
                {
                    m_logger.Log(LogLevel.WARNING, "Ignoring uninstall error");
                    errorCode = PnPInstallerReturnCode.WARNING;
                }
            }
            else
            {
                // Shouldn't never be the case since the check is done in InitInstallMode()
                m_logger.Log(LogLevel.ERROR, "Invalid mode: " + m_installAction.ToString());
                return PnPInstallerReturnCode.ERROR;
            }

            if (RefreshDevices() != 0)
            {
                m_logger.Log(LogLevel.ERROR, "Refresh devices failed");
                // No return from here, cause it's likely to fail on VMs for now, but the error is not too relevant
            }

            if (sleep && !DryMode)
            {
                // Sleep for a sec for future A/B package installer to notify Device Stack's start period.
                // Without this delay Package Installer sometimes get notified before DS, and will fail on detection.
                m_osSystem.Sleep(1000);
            }

            m_logger.Log(LogLevel.VERBOSE, "Finish");

            return errorCode;
        }

        /// <summary>
        /// Removes a driver package by its published name, as recorded in the cache or found in the
        /// INF folder, not by a source path; the name is passed unquoted.
        /// </summary>
        protected int DeleteDriver(String inf)
        {
            int exitCode = 0;
            if (!DryMode)
            {
                string result;
                exitCode = m_pnpDevice.RunPnPUtil("/delete-driver " + inf + " /uninstall /f", out result);
            }
            return exitCode;
        }

        /// <summary>
        /// Removes one device node by its instance path, which is quoted so spaces stay inside one
        /// argument; returns 0 in dry mode.
        /// </summary>
        protected int RemoveDevice(String deviceInstance)
        {
            int exitCode = 0;
            if (!DryMode)
            {
                string result;
                exitCode = m_pnpDevice.RunPnPUtil("/remove-device \"" + deviceInstance + "\"", out result);

            }
            return exitCode;
        }

        /// <summary>
        /// Uninstalls one published INF and, on newer OS builds, also removes the device it served.
        /// Exit codes are read as in installation, and a failed device removal turns even a
        /// reboot-pending result into ERROR.
        /// </summary>
        protected PnPInstallerReturnCode UninstallINF(string inf)
        {
            string deviceInstancePath = string.Empty;
            PnPInstallerReturnCode result = PnPInstallerReturnCode.SUCCESS;

            // Check if the OS is greater or equal than Win10_20H1 to search the Device Instance Path of the specific PnP device
            // to remove it after being uninstalled
            Version osVersion = m_osSystem.GetOSVersion();
            Logger.Instance.Log(LogLevel.VERBOSE, string.Format("OS version: {0}", osVersion));
            // The class GUID is read from the published INF file, so the device lookup is done
            // before DeleteDriver removes the package.
            if (osVersion >= Win10_20H1)
            {
                string infPath = Path.Combine(m_fileSystem.PublishedINFsPath, inf);
                string classGuid = m_fileSystem.GetClassGuidFromINF(infPath);
                deviceInstancePath = m_pnpDevice.GetPnPDeviceInstance(classGuid, inf);
            }

            Logger.Instance.Log(LogLevel.VERBOSE, "Uninstalling INF: " + inf);
            var exitCode = DeleteDriver(inf);
            if ((exitCode == 0x430) || exitCode == 0xBC2)
            {
                result = PnPInstallerReturnCode.PENDING_FOR_REBOOT;
            }
            else if ((exitCode != 0) && (exitCode != 0x103))
            {
                m_logger.Log(LogLevel.ERROR, "Failed to delete driver, error code: " + exitCode.ToString());
                return PnPInstallerReturnCode.ERROR;
            }

            // Empty on builds older than Win10_20H1; there only the driver package is removed.
            if (!string.IsNullOrEmpty(deviceInstancePath))
            {
                var removeDeviceError = RemoveDevice(deviceInstancePath);
                if (removeDeviceError != 0)
                {
                    m_logger.Log(LogLevel.ERROR, "Failed to remove device, error code: " + removeDeviceError.ToString());
                    return PnPInstallerReturnCode.ERROR;
                }
            }

            return result;
        }

        /// <summary>
        /// Uninstalls only the INFs that this package's cache entry lists and whose published copy
        /// is unchanged. It then drops the whole package entry from the cache, whether or not
        /// anything was removed. The returned code is the one from the last INF handed to
        /// UninstallINF, or SUCCESS if none was.
        /// </summary>
        protected PnPInstallerReturnCode UninstallInfs(List<string> infs)
        {
            var result = PnPInstallerReturnCode.SUCCESS;
            var publishedName = string.Empty;
            var continueUninstall = false;

            var installedInfsSettings = new InstalledPackagesSettings(m_xmlDocumentWrapperProvider.GetXmlDocumentWrapper());
            installedInfsSettings.Load(m_infCachePath);

            m_logger.Log(LogLevel.INFO, "Uninstalling Infs if needed");
            // Non-zero PnPUtil return code is valid here in case of uninstallation. The situation of calling
            // the same Uninstall commands twice should be considered as a correct usecase and not as an error
            // Also check if inf have a PublishedName for this packages. Found will be returned in publishedName variable.
            foreach (var inf in infs)
            {
                // If the check returns ERROR or sets continueUninstall to false, the INF is
                // skipped without logging an error here.
                if ((ContinueUninstallCheck(inf, installedInfsSettings, out continueUninstall, out publishedName)
                    == PnPInstallerReturnCode.SUCCESS) && continueUninstall)
                {
                    m_logger.Log(LogLevel.INFO, "Uninstalling " + publishedName);
                    result = UninstallINF(publishedName);
                }
            }

            // Remove current installedInf package from our cached inf packages info
            installedInfsSettings.InstalledINFPackages.Remove(m_packageId);
            installedInfsSettings.Save(m_infCachePath);

            return result;
        }

        /// <summary>
        /// Purges older drivers by uninstalling each published INF in the Windows INF folder whose
        /// catalog file matches at least one pattern and whose class GUID equals one of the listed
        /// GUIDs. An INF missing either value never matches. Any exception during the scan or an
        /// uninstall stops the remaining work and returns ERROR.
        /// </summary>
        protected PnPInstallerReturnCode UninstallRelatedInfs(List<string> catPatterns, List<string> classGuids)
        {
            PnPInstallerReturnCode result = PnPInstallerReturnCode.SUCCESS;

            var infsToUninstall = new List<string>();

            try
            {
                var infs = m_fileSystem.GetFilesFromDirectory(WINDOWS_INF_DIR, PnPInstallerDefs.PUBLISHED_NAME_WILDCARD, SearchOption.TopDirectoryOnly);
                foreach (var inf in infs)
                {
                    bool matchCat = false;
                    bool matchClass = false;
                    string catalogFile = m_fileSystem.GetCatalogFileFromINF(inf);
                    if (!string.IsNullOrEmpty(catalogFile))
                    {
                        // Each pattern is turned into a regex and tested against the catalog file
                        // name, and one hit is enough.
                        if (catPatterns.ToList().Where(x => new Regex(StringUtils.WildCardToRegex(x)).IsMatch(catalogFile)).ToList().Count() > 0)
                        {
                            matchCat = true;
                        }
                    }

                    string classGuid = m_fileSystem.GetClassGuidFromINF(inf);
                    if (!string.IsNullOrEmpty(classGuid))
                    {
                        if (classGuids.ToList().Where(x => x == classGuid).ToList().Count() > 0)
                        {
                            matchClass = true;
                        }
                    }

                    if (matchCat && matchClass)
                    {
                        // Only the file name is kept because UninstallINF joins it to the
                        // published INF folder itself and passes it to PnPUtil.
                        infsToUninstall.Add(Path.GetFileName(inf));
                    }
                }

                foreach (var inf in infsToUninstall)
                {
                    // Every matched INF is attempted even after an earlier one failed, and their
                    // codes are merged with a bitwise OR.
                    result |= UninstallINF(inf);
                }
            }
            catch (Exception e)
            {
                m_logger.Log(LogLevel.ERROR, e);
                result = PnPInstallerReturnCode.ERROR;
            }

            return result;
        }

        /// <summary>
        /// Allows an uninstall only when four conditions hold: the cache file exists, this
        /// package's entry lists the INF under the same path string, the recorded published INF
        /// still exists, and its MD5 equals the source INF's. If the content no longer matches, the
        /// published name is left alone. An exception, for example from hashing, returns ERROR with
        /// continueUninstall false.
        /// </summary>
        private PnPInstallerReturnCode ContinueUninstallCheck(string inf, InstalledPackagesSettings installedInfsSettings, out bool continueUninstall, out string publishedName)
        {
            m_logger.Log(LogLevel.VERBOSE, "ContinueUninstallCheck(" + inf + ", out, out)");
            continueUninstall = false;
            publishedName = string.Empty;

            try
            {
                string infMd5 = m_fileSystem.CalculateMD5(inf);
                m_logger.Log(LogLevel.VERBOSE, "infMd5 = " + infMd5);

                if (m_fileSystem.FileExists(m_infCachePath))
                {
                    foreach (var entry in installedInfsSettings.InstalledINFPackages)
                    {
                        if (entry.Key == m_packageId)
                        {
                            var installedInfPackageObj = entry.Value;
                            if (installedInfPackageObj == null)
                            {
                                throw new ArgumentNullException("installedInfPackageObj");
                            }
                            foreach (var tempInf in installedInfPackageObj.InstalledInfs)
                            {
                                // The comparison is ordinal and case-sensitive, so the INF must be
                                // given with the same path text that was used at install time.
                                if (tempInf != null && tempInf.Name == inf)
                                {
                                    m_logger.Log(LogLevel.VERBOSE, "PublishedName = " + tempInf.PublishedName);
                                    var publishedNamePath = Path.Combine(InstalledPackagesDefs.WINDOWS_INFS_DIR, tempInf.PublishedName);
                                    if (!m_fileSystem.FileExists(publishedNamePath))
                                    {
                                        break;
                                    }

                                    string publishedNameMd5 = m_fileSystem.CalculateMD5(publishedNamePath);
                                    m_logger.Log(LogLevel.VERBOSE, "publishedNameMd5 = " + publishedNameMd5);
                                    if (infMd5 != publishedNameMd5)
                                    {
                                        break;
                                    }

                                    publishedName = tempInf.PublishedName;
                                    continueUninstall = true;
                                    break;
                                }
                            }
                            // Stops after this package's entry whether or not the INF was found in
                            // it.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Log(LogLevel.ERROR, e);
                return PnPInstallerReturnCode.ERROR;
            }

            // No return from here since the uninstallation can continue even if there is no an entry for this package
            return PnPInstallerReturnCode.SUCCESS;
        }

        /// <summary>
        /// Takes the first part of the PnPUtil output that matches the published-name wildcard,
        /// ignoring case. Empty output, as in dry mode, gives SUCCESS with an empty name; non-empty
        /// output without a match gives ERROR.
        /// </summary>
        private PnPInstallerReturnCode GetPublishedName(string pnpUtilResult, out string publishedName)
        {
            publishedName = string.Empty;

            if ((!string.IsNullOrEmpty(pnpUtilResult)))
            {
                // Get the published name of the package, e.g. "oem##.inf"
                var regex = StringUtils.WildCardToRegex(PnPInstallerDefs.PUBLISHED_NAME_WILDCARD);
                Match m = Regex.Match(pnpUtilResult, regex, RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    m_logger.Log(LogLevel.ERROR, "Failed to find oem*.inf in PnPUtil result.");
                    return PnPInstallerReturnCode.ERROR;
                }

                publishedName = m.Value;
            }

            return PnPInstallerReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sets the action from the install, uninstall and repair switches. If several are given,
        /// install wins, then uninstall, then repair; for example -u with -r gives UNINSTALL. A
        /// failed switch lookup returns ERROR, and the dry-mode switch can only turn DryMode on,
        /// never off.
        /// </summary>
        private PnPInstallerReturnCode InitInstallMode(ICommandLineParser cmdParser)
        {
            m_logger.Log(LogLevel.VERBOSE, "InitInstallMode()");

            var getSwitchStatus = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_INSTALL_ID, out bool isInstallSwitchSet);
            if (getSwitchStatus != CommandLineParserReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_INSTALL_ID, getSwitchStatus));
                return PnPInstallerReturnCode.ERROR;
            }

            getSwitchStatus = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_UNINSTALL_ID, out bool isUninstallSwitchSet);
            if (getSwitchStatus != CommandLineParserReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_UNINSTALL_ID, getSwitchStatus));
                return PnPInstallerReturnCode.ERROR;
            }

            getSwitchStatus = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_REPAIR_ID, out bool isRepairSwitchSet);
            if (getSwitchStatus != CommandLineParserReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_REPAIR_ID, getSwitchStatus));
                return PnPInstallerReturnCode.ERROR;
            }

            if ((!isInstallSwitchSet) && (!isUninstallSwitchSet) && (!isRepairSwitchSet))
            {
                m_logger.Log(LogLevel.ERROR, "Need install/repair/uninstall argument (-i, -r, -u)");
                return PnPInstallerReturnCode.ERROR;
            }
            else if (isInstallSwitchSet)
            {
                m_installAction = InstallAction.INSTALL;
            }
            else if (isUninstallSwitchSet)
            {
                m_installAction = InstallAction.UNINSTALL;
            }
            else if (isRepairSwitchSet)
            {
                m_installAction = InstallAction.REPAIR;
            }

            getSwitchStatus = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_DRY_MODE_ID, out bool isDryModeSwitchSet);
            if (getSwitchStatus != CommandLineParserReturnCode.SUCCESS)
            {
                m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_DRY_MODE_ID, getSwitchStatus));
                return PnPInstallerReturnCode.ERROR;
            }

            if (isDryModeSwitchSet)
            {
                m_logger.Log(LogLevel.VERBOSE, "Running in dry mode");
                DryMode = true;
            }

            return PnPInstallerReturnCode.SUCCESS;
        }

        /// <summary>
        /// Reads and checks every value Run needs. The two clean-uninstall options may be left off
        /// the command line, since ERROR_NO_COMMANDLINE_OPTIONS is accepted for them, but they must
        /// be given together. Files and package id are always required, and the cache path is
        /// required for every action except INSTALL.
        /// </summary>
        private PnPInstallerReturnCode InitPnpInstallerValues(ICommandLineParser cmdParser)
        {
            m_logger.Log(LogLevel.VERBOSE, "InitPnpInstallerValues()");

            var getValueStatus = cmdParser.IsValueSet(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_ID, out bool cleanUninstallValuesSet);
            switch (getValueStatus)
            {
                case CommandLineParserReturnCode.SUCCESS:
                case CommandLineParserReturnCode.ERROR_NO_COMMANDLINE_OPTIONS:
                    {
                        getValueStatus = cmdParser.IsValueSet(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID, out bool cleanUninstallClassGuidsValueSet);
                        switch (getValueStatus)
                        {
                            case CommandLineParserReturnCode.SUCCESS:
                            case CommandLineParserReturnCode.ERROR_NO_COMMANDLINE_OPTIONS:
                                {
                                    if (cleanUninstallValuesSet != cleanUninstallClassGuidsValueSet)
                                    {
                                        m_logger.Log(LogLevel.ERROR, "Both clean uninstall values should be either set or unset");
                                        return PnPInstallerReturnCode.ERROR;
                                    }

                                    getValueStatus = cmdParser.IsValueSet(PnPInstallerDefs.CMD_FILES_ID, out bool filesValueSet);
                                    if (getValueStatus != CommandLineParserReturnCode.SUCCESS)
                                    {
                                        m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_FILES_ID, getValueStatus));
                                        return PnPInstallerReturnCode.ERROR;
                                    }
                                    if (!filesValueSet)
                                    {
                                        m_logger.Log(LogLevel.ERROR, "The value \"files\" is not set");
                                        return PnPInstallerReturnCode.ERROR;
                                    }

                                    getValueStatus = cmdParser.IsValueSet(PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_ID, out bool packagesCachePathValueSet);
                                    if (getValueStatus != CommandLineParserReturnCode.SUCCESS)
                                    {
                                        m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_ID, getValueStatus));
                                        return PnPInstallerReturnCode.ERROR;
                                    }
                                    // Fresh install (INSTALL) is the only action allowed without a
                                    // cache path. InstallInfs loads and saves m_infCachePath
                                    // whatever the action; with no path the cache starts empty
                                    // and is not written.
                                    if (((m_installAction == InstallAction.UNKNOWN) || (m_installAction == InstallAction.UNINSTALL) || (m_installAction == InstallAction.REPAIR))
                                        && (!packagesCachePathValueSet))
                                    {
                                        m_logger.Log(LogLevel.ERROR, "The value \"packagesCachePath\" is not set");
                                        return PnPInstallerReturnCode.ERROR;
                                    }

                                    if (packagesCachePathValueSet)
                                    {
                                        // A cache path option that is present but empty is
                                        // rejected.
                                        cmdParser.GetValue(PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_ID, out m_infCachePath);
                                        if (string.IsNullOrEmpty(m_infCachePath))
                                        {
                                            m_logger.Log(LogLevel.ERROR, "m_infCachePath is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }
                                    }

                                    getValueStatus = cmdParser.IsValueSet(PnPInstallerDefs.CMD_PACKAGE_ID_ID, out bool packageIdValueSet);
                                    if (getValueStatus != CommandLineParserReturnCode.SUCCESS)
                                    {
                                        m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_PACKAGE_ID_ID, getValueStatus));
                                        return PnPInstallerReturnCode.ERROR;
                                    }
                                    if (!packageIdValueSet)
                                    {
                                        m_logger.Log(LogLevel.ERROR, "The value \"packageId\" is not set");
                                        return PnPInstallerReturnCode.ERROR;
                                    }

                                    if (filesValueSet)
                                    {
                                        cmdParser.GetValue(PnPInstallerDefs.CMD_FILES_ID, out string filesString);
                                        if (string.IsNullOrEmpty(filesString))
                                        {
                                            m_logger.Log(LogLevel.ERROR, "filesString is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }

                                        // Example: 'drivers','x.sys','a.INF' becomes drivers,
                                        // x.sys and a.INF once quotes are trimmed. If drivers is a
                                        // folder, every .inf below it is added; a.INF is added
                                        // because the extension check ignores case; x.sys is
                                        // dropped without an error. Spaces around entries are
                                        // kept.
                                        var infsFiles = new List<string>(filesString.Split(','));
                                        for (int i = 0; i < infsFiles.Count; i++)
                                        {
                                            infsFiles[i] = infsFiles[i].Trim('\'');
                                            if (m_fileSystem.DirectoryExists(infsFiles[i]))
                                            {
                                                var files = m_fileSystem.GetFilesFromDirectory(infsFiles[i], "*.inf", SearchOption.AllDirectories);
                                                m_infs.AddRange(files);
                                            }
                                            else if (string.Compare(Path.GetExtension(infsFiles[i]), ".inf", true, CultureInfo.InvariantCulture) == 0)
                                            {
                                                m_infs.Add(infsFiles[i]);
                                            }
                                        }

                                        // Fails when no entry produced an INF path; whether single
                                        // files exist is checked later by ValidateFiles.
                                        if (m_infs.Count() == 0)
                                        {
                                            m_logger.Log(LogLevel.ERROR, "m_infs is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }
                                    }

                                    if (cleanUninstallValuesSet && cleanUninstallClassGuidsValueSet )
                                    {
                                        m_cleanUninstall = true;

                                        cmdParser.GetValue(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_ID, out string cleanUninstallCatPatternsString);
                                        if (string.IsNullOrEmpty(cleanUninstallCatPatternsString))
                                        {
                                            m_logger.Log(LogLevel.ERROR, "cleanUninstallCatPatternsString is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }

                                        // Patterns keep any spaces around them, because the
                                        // entries are not trimmed.
                                        m_cleanUninstallCatPatterns = new List<string>(cleanUninstallCatPatternsString.Split(','));
                                        if (m_cleanUninstallCatPatterns.Count() == 0)
                                        {
                                            m_logger.Log(LogLevel.ERROR, "cleanUninstallCatPatternsString is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }

                                        cmdParser.GetValue(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID, out string cleanUninstallClassGuidsString);
                                        if (string.IsNullOrEmpty(cleanUninstallClassGuidsString))
                                        {
                                            m_logger.Log(LogLevel.ERROR, "cleanUninstallClassGuidsString is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }

                                        m_cleanUninstallClassGuids = new List<string>(cleanUninstallClassGuidsString.Split(','));
                                        if (m_cleanUninstallClassGuids.Count() == 0)
                                        {
                                            m_logger.Log(LogLevel.ERROR, "m_cleanUninstallClassGuids is empty");
                                            return PnPInstallerReturnCode.ERROR;
                                        }
                                    }

                                    cmdParser.GetValue(PnPInstallerDefs.CMD_PACKAGE_ID_ID, out m_packageId);
                                    if (string.IsNullOrEmpty(m_packageId))
                                    {
                                        m_logger.Log(LogLevel.ERROR, "m_packageId is empty");
                                        return PnPInstallerReturnCode.ERROR;
                                    }
                                    return PnPInstallerReturnCode.SUCCESS;
                                }
                            case CommandLineParserReturnCode.ERROR_COMMANDLINE_OPTION_NOT_FOUND:
                            default:
                                m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID, getValueStatus));
                                return PnPInstallerReturnCode.ERROR;
                        }
                    }
                case CommandLineParserReturnCode.ERROR_COMMANDLINE_OPTION_NOT_FOUND:
                default:
                    m_logger.Log(LogLevel.ERROR, string.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_ID, getValueStatus));
                    return PnPInstallerReturnCode.ERROR;
            }
        }

        /// <summary>
        /// Confirms each collected INF path exists and stops at the first missing one; an exception
        /// from the file system also gives ERROR.
        /// </summary>
        private PnPInstallerReturnCode ValidateFiles()
        {
            try
            {
                m_logger.Log(LogLevel.VERBOSE, "ValidateFiles()");

                // Validate files
                for (int i = 0; i < m_infs.Count; i++)
                {
                    if (!m_fileSystem.FileExists(m_infs[i]))
                    {
                        m_logger.Log(LogLevel.ERROR, "File doesn't exist: " + m_infs[i]);
                        return PnPInstallerReturnCode.ERROR;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.Log(LogLevel.ERROR, e);
                return PnPInstallerReturnCode.ERROR;
            }

            return PnPInstallerReturnCode.SUCCESS;
        }
    }
}
