/*
 * An id and a version, shared by packages, layers and collections.
 */
using System;

namespace AutomationMachine.Data.Types
{
    public interface IAMVersionObject
    {
        Guid Id { get; }
        AMVersion Version { get; }
    }
}
