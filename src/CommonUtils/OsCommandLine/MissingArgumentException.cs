/*
 * Exception holding just a message, which it passes straight to the base Exception.
 */
using System;

namespace CommonUtils.OsCommandLine
{
    public class MissingArgumentException : Exception
    {
        public MissingArgumentException(string message) : base(message)
        {
        }
    }
}
