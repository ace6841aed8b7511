/*
 * Id and Name, the members ValidateObject checks for emptiness and duplicates.
 */
using System;

namespace AutomationMachine.Data.Types
{
    public interface IAMObject
    {
        Guid Id { get; }
        string Name { get; }
    }
}
