/*
 * A collection with its version, the layers it uses and the variable values it overrides. The
 * constructor sets version 1 and empty lists, which callers fill in place.
 */
using System;
using System.Collections.Generic;

namespace AutomationMachine.Data.Types
{
    public class Collection : IAMVersionObject
    {
        public Guid Id { get; set; }
        public AMVersion Version { get; set; }
        public List<CollectionLayer> Layers { get; private set; }
        public List<OverriddenVariable> OverriddenVariables { get; private set; }

        public Collection()
        {
            Version = new AMVersion { Number = 1 };
            Layers = new List<CollectionLayer>();
            OverriddenVariables = new List<OverriddenVariable>();
        }
    }
}
