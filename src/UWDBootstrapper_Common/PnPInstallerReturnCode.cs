namespace UWDBootstrapper_Common
{
    /// <summary>
    /// ERROR is -1 so that a bitwise OR of results that holds an ERROR stays ERROR.
    /// </summary>
    public enum PnPInstallerReturnCode
    {
        SUCCESS = 0,
        OK = SUCCESS,
        ERROR = -1,
        WARNING = 2,
        INSTALLED_BUT_UNINSTALL_FAILED = 3,
        PENDING_FOR_REBOOT = 3010,
        REBOOT = PENDING_FOR_REBOOT,
    }
}
