/*
 * One AM server entry, with an id, a URL and an address; Uri parses Url anew on every read.
 */
using System;

namespace AutomationMachine.Data.Configuration
{
    public class AmServer
    {
        public Guid Id { get; set; }
        public string Url { get; set; }
        public string Address { get; set; }

        public Uri Uri
        {
            get { return new Uri(Url); }
        }
    }
}
