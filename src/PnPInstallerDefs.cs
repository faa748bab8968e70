/*
 * Holds the program name, the usage text and every command-line option as three strings: an ID for
 * looking the option up after parsing, a '|'-separated list of names, and a description. ParseCMD
 * registers each option from these, and RunPnPInstaller and Main later query the help,
 * ignore-reboot and log path IDs.
 */
namespace PnPInstaller
{
    public static class PnPInstallerDefs
    {
        public const string PROGRAM_NAME = "PnPInstaller";
        /// <summary>
        /// The usage line marks -i, -u and -r as alternatives and -f and -l as needed, but Main
        /// enforces only -l, and only when -h is absent.
        /// </summary>
        public const string PROGRAM_DESC = "This program is a wrapper for pnputil, it can install, uninstall or repair an INF installation.\nPnPInstaller {-i | -u | -r} -f Files -l LogPath [-h]";

        public const string CMD_INSTALL_ID = "install";
        public const string CMD_INSTALL_PARAMS = "i|install";
        public const string CMD_INSTALL_DESC = "Install INF";

        public const string CMD_REPAIR_ID = "repair";
        public const string CMD_REPAIR_PARAMS = "r|repair";
        public const string CMD_REPAIR_DESC = "Repair INF";

        public const string CMD_UNINSTALL_ID = "uninstall";
        public const string CMD_UNINSTALL_PARAMS = "u|uninstall";
        public const string CMD_UNINSTALL_DESC = "Uninstall INF";

        /// <summary>
        /// Registered with AddValue, so the clean-uninstall patterns and class GUIDs each arrive as
        /// one string value, not as a switch.
        /// </summary>
        public const string CMD_CLEAN_UNINSTALL_PATTERNS_ID = "cleanuninstallpatterns";
        public const string CMD_CLEAN_UNINSTALL_PATTERNS_PARAMS = "cup|cleanuninstallpatterns";
        public const string CMD_CLEAN_UNINSTALL_PATTERNS_DESC = "Catalog patterns for clean uninstall";

        public const string CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID = "cleanuninstallclassguids";
        public const string CMD_CLEAN_UNINSTALL_CLASS_GUIDS_PARAMS = "cucg|cleanuninstallclassguids";
        public const string CMD_CLEAN_UNINSTALL_CLASS_GUIDS_DESC = "Class GUIDs for clean uninstall";

        /// <summary>
        /// The files value may name INF files, directories or ZIPs, as the description says, all
        /// passed through a single option.
        /// </summary>
        public const string CMD_FILES_ID = "files";
        public const string CMD_FILES_PARAMS = "f|files";
        public const string CMD_FILES_DESC = "INF files / Directories that contain INFs / ZIPs that contain INFs";

        /// <summary>
        /// Main reads this value after parsing and assigns it to Logger.Instance.LogFilePath before
        /// the installer runs.
        /// </summary>
        public const string CMD_LOG_PATH_ID = "logPath";
        public const string CMD_LOG_PATH_PARAMS = "l|logpath";
        public const string CMD_LOG_PATH_DESC = "Path to log file";

        public const string CMD_PACKAGES_CACHE_PATH_ID = "packagesCachePath";
        public const string CMD_PACKAGES_CACHE_PATH_PARAMS = "pc|packagescachepath";
        public const string CMD_PACKAGES_CACHE_PATH_DESC = "Packages cache file path";

        public const string CMD_PACKAGE_ID_ID = "packageId";
        public const string CMD_PACKAGE_ID_PARAMS = "pi|packageid";
        public const string CMD_PACKAGE_ID_DESC = "Package ID";

        public const string CMD_DRY_MODE_ID = "drymode";
        public const string CMD_DRY_MODE_PARAMS = "dry|drymode";
        public const string CMD_DRY_MODE_DESC = "Don't install/uninstall INFs";

        public const string CMD_IGNORE_REBOOT_ID = "ignorereboot";
        /// <summary>
        /// The only option with a single name and no short alias.
        /// </summary>
        public const string CMD_IGNORE_REBOOT_PARAMS = "ignorereboot";
        public const string CMD_IGNORE_REBOOT_DESC = "Don't return reboot request if needed";

        public const string CMD_HELP_ID = "help";
        public const string CMD_HELP_PARAMS = "h|help";
        public const string CMD_HELP_DESC = "Show this help message";

        /// <summary>
        /// Wildcard for file names that begin with oem and end in .inf.
        /// </summary>
        public const string PUBLISHED_NAME_WILDCARD = "oem*.inf";
    }
}
