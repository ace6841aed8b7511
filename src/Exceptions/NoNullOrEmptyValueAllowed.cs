/*
 * Thrown when a required value, such as a name, is null or empty.
 */
using System;

namespace AutomationMachine.Data.Exceptions
{
    public class NoNullOrEmptyValueAllowed : Exception
    {
        public NoNullOrEmptyValueAllowed(string message) : base(message)
        {
        }
    }
}
