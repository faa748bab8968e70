/*
 * Runs the PnPInstaller command line: Main calls ParseCMD to register every switch and value on a
 * CommandLineParser and parse args, requires a log path unless help is asked for, points the
 * shared Logger at it, builds a PnPInstaller over a context of concrete OS services and hands both
 * to RunPnPInstaller. RunPnPInstaller handles help, Init and Run in that order and maps a REBOOT
 * result to OK when the ignore-reboot switch is set. The final code becomes the process exit code,
 * and any exception gives 1.
 */
using System;
using CommonUtils;
using CommonUtils.OsCommandLine;
using CommonUtils.OsDebugLog;
using CommonUtils.OsExecute;
using CommonUtils.OsFiles;
using CommonUtils.OsFiles.XmlDocumentWrapper;
using CommonUtils.OsSystem;
using CommonUtils.Testing;
using UWDBootstrapper_Common;
using System.IO;

namespace PnPInstaller
{
    public class PnPInstallerProgram
    {
        /// <summary>
        /// Expects a parser already filled by ParseCMD, since it only queries switches and never
        /// parses; returns the installer's code after handling help and ignore-reboot.
        /// </summary>
        public static PnPInstallerReturnCode RunPnPInstaller(IPnPInstaller pnpInstaller, ICommandLineParser cmdParser, ILogger logger)
        {
            bool help;
            // Retrieve the argument value.
            CommandLineParserReturnCode ret = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_HELP_ID, out help);
            // Any code other than CP_OK from the lookup ends the run with ERROR before the
            // installer is initialised.
            if (ret != CommandLineParserReturnCode.CP_OK)
            {
                logger.Log(LogLevel.ERROR, String.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_HELP_ID, ret));
                return PnPInstallerReturnCode.ERROR;
            }
            else if (help)
            {
                // Help is checked before Init and Run, so -h prints usage and returns OK without
                // touching any INF, whatever other arguments are present or missing.
                cmdParser.Help();
                return PnPInstallerReturnCode.OK;
            }

            // Read before Run so the REBOOT translation below can use it; a failed lookup returns
            // ERROR rather than assuming the switch is off.
            bool ignoreReboot;
            // Retrieve the argument value.
            ret = cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_IGNORE_REBOOT_ID, out ignoreReboot);
            if (ret != CommandLineParserReturnCode.CP_OK)
            {
                logger.Log(LogLevel.ERROR, String.Format("Failed to get argument \"{0}\", error code: {1}", PnPInstallerDefs.CMD_IGNORE_REBOOT_ID, ret));
                return PnPInstallerReturnCode.ERROR;
            }

            logger.Log(LogLevel.INFO, "RunPnPInstaller()");

            // Init gets the whole parser to read its own options; a non-OK code is returned
            // unchanged, so Run is never reached after a failed Init.
            PnPInstallerReturnCode res = pnpInstaller.Init(cmdParser);
            if (res != PnPInstallerReturnCode.OK)
            {
                logger.Log(LogLevel.ERROR, "Failed to initialize PnPInstaller, error code: " + res);
                return res;
            }

            logger.Log(LogLevel.INFO, "CurrentDirectory = " + Directory.GetCurrentDirectory());

            // Called with its default sleep = true.
            res = pnpInstaller.Run();

            // If we got reboot code and that was expected,
            // translate it to OK code.
            if (res == PnPInstallerReturnCode.REBOOT && ignoreReboot)
            {
                logger.Log(LogLevel.INFO, "IgnoreReboot is set, returning: " + PnPInstallerReturnCode.OK);
                res = PnPInstallerReturnCode.OK;
            }

            // OK and REBOOT both count as success here and only other codes are logged; REBOOT
            // still reaches the caller unless it was translated above.
            switch (res)
            {
                case PnPInstallerReturnCode.OK:
                case PnPInstallerReturnCode.REBOOT:
                    break;
                default:
                    logger.Log(LogLevel.ERROR, "Failed to run PnPInstaller, error code: " + res);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Registers every option on cmdParser, then parses args into it, reporting any failure as
        /// ERROR instead of throwing; cmdParser is never reassigned, so the caller's instance is
        /// the one that ends up holding the parsed values.
        /// </summary>
        public static PnPInstallerReturnCode ParseCMD(string[] args, ILogger logger, ref ICommandLineParser cmdParser)
        {
            try
            {
                /* Set the version number to the target exe.
                 * This info is set on SC.
                 * This assembly does not effect on the version or on the FileVersion. */
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                if (assembly == null)
                {
                    throw new System.ArgumentNullException("assembly");
                }
                // The FileVersion of the executing assembly's file is handed to the parser as its
                // version string.
                var assemblyVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;

                cmdParser.InitCommandLineParser(
                    PnPInstallerDefs.PROGRAM_NAME,
                    PnPInstallerDefs.PROGRAM_DESC,
                    assemblyVersion);

                // Each registration checks its code and throws AddParameterException on failure;
                // the catch below turns that into ERROR, so one failed registration skips every
                // later registration and the parse.
                if (cmdParser.AddSwitch(
                        PnPInstallerDefs.CMD_INSTALL_ID,
                        PnPInstallerDefs.CMD_INSTALL_PARAMS,
                        PnPInstallerDefs.CMD_INSTALL_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_INSTALL_ID);
                }

                if (cmdParser.AddSwitch(
                        PnPInstallerDefs.CMD_REPAIR_ID,
                        PnPInstallerDefs.CMD_REPAIR_PARAMS,
                        PnPInstallerDefs.CMD_REPAIR_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_REPAIR_ID);
                }

                if (cmdParser.AddSwitch(
                        PnPInstallerDefs.CMD_UNINSTALL_ID,
                        PnPInstallerDefs.CMD_UNINSTALL_PARAMS,
                        PnPInstallerDefs.CMD_UNINSTALL_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_UNINSTALL_ID);
                }

                // AddValue options carry a value, such as -f Files or -l LogPath, while AddSwitch
                // options are flags read with IsSwitchSet.
                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_ID,
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_PARAMS,
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_PATTERNS_ID);
                }

                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID,
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_PARAMS,
                        PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_CLEAN_UNINSTALL_CLASS_GUIDS_ID);
                }

                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_FILES_ID,
                        PnPInstallerDefs.CMD_FILES_PARAMS,
                        PnPInstallerDefs.CMD_FILES_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_FILES_ID);
                }

                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_LOG_PATH_ID,
                        PnPInstallerDefs.CMD_LOG_PATH_PARAMS,
                        PnPInstallerDefs.CMD_LOG_PATH_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_LOG_PATH_ID);
                }

                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_ID,
                        PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_PARAMS,
                        PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_PACKAGES_CACHE_PATH_ID);
                }

                if (cmdParser.AddValue(
                        PnPInstallerDefs.CMD_PACKAGE_ID_ID,
                        PnPInstallerDefs.CMD_PACKAGE_ID_PARAMS,
                        PnPInstallerDefs.CMD_PACKAGE_ID_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_PACKAGE_ID_ID);
                }

                if (cmdParser.AddSwitch(
                    PnPInstallerDefs.CMD_DRY_MODE_ID,
                    PnPInstallerDefs.CMD_DRY_MODE_PARAMS,
                    PnPInstallerDefs.CMD_DRY_MODE_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_DRY_MODE_ID);
                }

                if (cmdParser.AddSwitch(
                    PnPInstallerDefs.CMD_IGNORE_REBOOT_ID,
                    PnPInstallerDefs.CMD_IGNORE_REBOOT_PARAMS,
                    PnPInstallerDefs.CMD_IGNORE_REBOOT_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_IGNORE_REBOOT_ID);
                }

                // Help is registered like any other switch, so RunPnPInstaller and Main can query
                // CMD_HELP_ID after parsing.
                if (cmdParser.AddSwitch(
                    PnPInstallerDefs.CMD_HELP_ID,
                    PnPInstallerDefs.CMD_HELP_PARAMS,
                    PnPInstallerDefs.CMD_HELP_DESC) != CommandLineParserReturnCode.CP_OK)
                {
                    throw new AddParameterException(PnPInstallerDefs.CMD_HELP_ID);
                }

                // Parse the arguments.
                CommandLineParserReturnCode ret = cmdParser.Parse(args);
                // Parsing runs only after all options above are registered; a non-OK parse is
                // logged and returned as ERROR without throwing.
                if (ret != CommandLineParserReturnCode.CP_OK)
                {
                    logger.Log(LogLevel.ERROR, "Failed to parse arguments, error code: " + ret);
                    return PnPInstallerReturnCode.ERROR;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the assembly lookup, the version read, registration or parsing
                // are logged and reported as ERROR, so Main gets a code rather than an exception.
                logger.Log(LogLevel.ERROR, e);
                return PnPInstallerReturnCode.ERROR;
            }

            return PnPInstallerReturnCode.OK;
        }

        /// <summary>
        /// Entry point whose int result is the process exit code: the PnPInstallerReturnCode cast
        /// to int, or 1 when anything throws.
        /// </summary>
        [ExcludeFromCodeCoverage]
        static int Main(string[] args)
        {
            int retVal = 0;
            try
            {
                ICommandLineParser cmdParser = new CommandLineParser();
                // A non-OK parse result becomes the exit code directly, and no installer is
                // created.
                PnPInstallerReturnCode pnpInstallerRes = ParseCMD(args, Logger.Instance, ref cmdParser);
                if (pnpInstallerRes != PnPInstallerReturnCode.OK)
                {
                    Logger.Instance.Log(LogLevel.ERROR, "Failed to parse command line");
                    return (retVal = (int)pnpInstallerRes);
                }

                // The log path is required unless help is asked for; a missing or empty value
                // throws and ends with exit code 1 through the catch below.
                string LogPath;
                bool help;
                // The codes returned by GetValue and IsSwitchSet are not checked here; the
                // emptiness test below is what rejects a missing log path.
                cmdParser.GetValue(PnPInstallerDefs.CMD_LOG_PATH_ID, out LogPath);
                cmdParser.IsSwitchSet(PnPInstallerDefs.CMD_HELP_ID, out help);
                if (String.IsNullOrEmpty(LogPath) && !help)
                {
                    throw new MissingArgumentException("LogPath argument is missing (-l)");
                }

                // Assigned before the installer is created and run; when only -h is given, LogPath
                // may be null or empty at this point.
                Logger.Instance.LogFilePath = LogPath;

                // One concrete implementation per service, sharing the same Logger.Instance that
                // RunPnPInstaller receives.
                PnPInstaller pnpInstaller = new PnPInstaller(new PnPInstallerContext()
                {
                    Logger = Logger.Instance,
                    FileSystem = new FileSystem(new DirectoryInfoWrapper()),
                    XmlDocumentWrapperProvider = new XmlDocumentWrapperProvider(),
                    OsExecute = new OsExecute(),
                    OsSystem = new OsSystem(),
                    PnPDevice = new PnPDevice()
                });

                PnPInstallerReturnCode res = RunPnPInstaller(pnpInstaller, cmdParser, Logger.Instance);
                // As in RunPnPInstaller, OK and REBOOT pass without an error log; any other code
                // adds a general error line after the one RunPnPInstaller already wrote on each of
                // its failure paths.
                switch (res)
                {
                    case PnPInstallerReturnCode.OK:
                    case PnPInstallerReturnCode.REBOOT:
                        break;
                    default:
                        Logger.Instance.Log(LogLevel.ERROR, "Failed to run PnPInstaller");
                        break;
                }

                // REBOOT leaves as its own exit code unless the ignore-reboot switch turned it
                // into OK.
                retVal = (int)res;
            }
            catch(Exception e)
            {
                Logger.Instance.Log(LogLevel.ERROR, e);
                // Any exception, the missing log path included, yields exit code 1 whatever the
                // PnPInstallerReturnCode values are.
                retVal = 1;
            }

            return retVal;
        }
    }
}
