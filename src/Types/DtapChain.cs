/*
 * A named chain of environments kept in list order. The list starts empty and is filled in place,
 * because its setter is private.
 */
using System;
using System.Collections.Generic;

namespace AutomationMachine.Data.Types
{
    public class DtapChain : IAMObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<Environment> Environments { get; private set; }

        public DtapChain()
        {
            Environments = new List<Environment>();
        }
    }
}
