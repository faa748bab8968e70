/*
 * Parser result codes: SUCCESS and its alias CP_OK are 0, and the errors follow from 1 upward.
 */
namespace CommonUtils.OsCommandLine
{
    public enum CommandLineParserReturnCode
    {
        SUCCESS = 0,
        CP_OK = SUCCESS,
        ERROR_NO_COMMANDLINE_OPTIONS,
        ERROR_COMMANDLINE_OPTION_NOT_FOUND,
        ERROR_DUPLICATE_COMMANDLINE_OPTION,
        ERROR_UNKNOWN_COMMANDLINE_OPTION,
        ERROR_MISSING_COMMANDLINE_VALUE,
    }
}
