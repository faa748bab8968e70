namespace CommonUtils.OsCommandLine
{
    /// <summary>
    /// Options are added with an ID, a PARAMS string of aliases separated by '|' and a
    /// description; they are written "-alias" on the command line and looked up by ID.
    /// </summary>
    public interface ICommandLineParser
    {
        CommandLineParserReturnCode InitCommandLineParser(string name, string description, string version);
        CommandLineParserReturnCode AddSwitch(string id, string aliases, string description);
        CommandLineParserReturnCode AddValue(string id, string aliases, string description);
        CommandLineParserReturnCode Parse(string[] args);
        CommandLineParserReturnCode IsSwitchSet(string id, out bool isSet);
        CommandLineParserReturnCode IsValueSet(string id, out bool isSet);
        CommandLineParserReturnCode GetValue(string id, out string value);
        void Help();
    }
}
