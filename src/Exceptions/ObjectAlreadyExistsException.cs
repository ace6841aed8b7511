/*
 * Thrown when a name is already used by another object of the same kind, compared ignoring case.
 */
using System;

namespace AutomationMachine.Data.Exceptions
{
    public class ObjectAlreadyExistsException : Exception
    {
        public ObjectAlreadyExistsException(string message) : base(message)
        {
        }
    }
}
