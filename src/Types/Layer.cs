/*
 * A layer with its version and the packages it uses, starting at version 1 with an empty list that
 * is filled in place.
 */
using System;
using System.Collections.Generic;

namespace AutomationMachine.Data.Types
{
    public class Layer : IAMVersionObject
    {
        public Guid Id { get; set; }
        public AMVersion Version { get; set; }
        public List<LayerPackage> Packages { get; private set; }

        public Layer()
        {
            Version = new AMVersion { Number = 1 };
            Packages = new List<LayerPackage>();
        }
    }
}
