/*
 * A package known only by its id and version, starting at version 1.
 */
using System;

namespace AutomationMachine.Data.Types
{
    public class Package : IAMVersionObject
    {
        public Guid Id { get; set; }
        public AMVersion Version { get; set; }

        public Package()
        {
            Version = new AMVersion { Number = 1 };
        }
    }
}
