/*
 * Exception type the tests expect when no scripting solution opens.
 */
using System;

namespace CEScripting.Exceptions
{
    public class ScriptEnvironmentException : Exception
    {
        public ScriptEnvironmentException(string message)
            : base(message)
        {
        }
    }
}
