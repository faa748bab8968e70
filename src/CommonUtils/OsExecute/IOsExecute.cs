namespace CommonUtils.OsExecute
{
    public interface IOsExecute
    {
        /// <summary>
        /// Runs the program with the argument string, waits for it and returns its exit code.
        /// </summary>
        int Execute(string fileName, string arguments, out string output);
    }
}
