/*
 * An environment as held in memory: its identity, display values, folder path and the packages,
 * layers and collections read beneath it. The constructor starts the version at 1 and creates
 * empty lists, so they are never null. The list setters are private, so callers fill the lists in
 * place.
 */
using System;
using System.Collections.Generic;
using AutomationMachine.Data.Types;

namespace AutomationMachine.Data
{
    public class Environment : IAMObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public int OrderNumber { get; set; }
        public string Path { get; set; }
        public AMVersion Version { get; set; }
        public List<Collection> Collections { get; private set; }
        public List<Layer> Layers { get; private set; }
        public List<Package> Packages { get; private set; }

        public Environment()
        {
            Version = new AMVersion { Number = 1 };
            Collections = new List<Collection>();
            Layers = new List<Layer>();
            Packages = new List<Package>();
        }
    }
}
