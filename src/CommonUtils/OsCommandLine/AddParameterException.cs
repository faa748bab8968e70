/*
 * Exception that carries only a message, handed unchanged to the base Exception class.
 */
using System;

namespace CommonUtils.OsCommandLine
{
    public class AddParameterException : Exception
    {
        public AddParameterException(string message) : base(message)
        {
        }
    }
}
