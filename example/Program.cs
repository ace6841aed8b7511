/*
 * Writes a small sample configuration to the folder named by the first command-line argument, then
 * reads it back through a second manager and prints it. The first EnvironmentDataManager adds two
 * environments, a DTAP chain that lists them in order, one AM server and the log-file retention
 * period. The second manager, built on the same path, lists the environments, chains and servers
 * and prints the retention setting.
 */
using System;
using System.Linq;
using AutomationMachine.Data.Configuration;
using AutomationMachine.Data.Types;

namespace AutomationMachine.Data.Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // args[0] is read without a check, so running with no argument throws
            // IndexOutOfRangeException before anything is written.
            EnvironmentDataManager manager = new EnvironmentDataManager(args[0]);
            Environment development = new Environment() { Id = Guid.NewGuid(), Name = "Development", Prefix = "DEV", OrderNumber = 1 };
            Environment production = new Environment() { Id = Guid.NewGuid(), Name = "Production", Prefix = "PRD", OrderNumber = 2 };
            manager.AddEnvironment(development);
            manager.AddEnvironment(production);
            DtapChain dtapChain = new DtapChain() { Id = Guid.NewGuid(), Name = "Main", Description = "Development to production" };
            // The order of adding here is the order the chain prints, joined by arrows.
            dtapChain.Environments.Add(development);
            dtapChain.Environments.Add(production);
            manager.AddDtapChain(dtapChain);
            manager.AddAmServer(new AmServer() { Id = Guid.NewGuid(), Url = "http://localhost:8080/am" });
            manager.SaveLogFileMaintenanceSettings(new LogFileMaintenanceConfiguration() { AmountOfDaysToKeepFiles = 30 });

            // A separate instance on the same path, so what is printed comes from what the first
            // manager left in that folder.
            EnvironmentDataManager reader = new EnvironmentDataManager(args[0]);
            foreach (Environment environment in reader.Environments)
                Console.WriteLine(string.Format("Environment {0} ({1})", environment.Name, environment.Prefix));
            foreach (DtapChain chain in reader.DtapChains)
                Console.WriteLine(string.Format("DTAP chain {0}: {1}", chain.Name, string.Join(" -> ", chain.Environments.Select(e => e.Name))));
            foreach (AmServer server in reader.GetAmServers())
                Console.WriteLine(string.Format("AM server {0}", server.Url));
            Console.WriteLine(string.Format("Log files are kept {0} days", reader.GetLogFileMaintenanceSettings().AmountOfDaysToKeepFiles));
        }
    }
}
