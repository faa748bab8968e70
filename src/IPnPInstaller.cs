/*
 * Contract the program drives: Init with parsed options, then Run the action.
 */
using CommonUtils.OsCommandLine;
using UWDBootstrapper_Common;

namespace PnPInstaller
{
    public interface IPnPInstaller
    {
        PnPInstallerReturnCode Init(ICommandLineParser cmdParser);
        PnPInstallerReturnCode Run(bool sleep = true);
    }
}
