/*
 * The single retention period, in days, for log files.
 */
namespace AutomationMachine.Data.Configuration
{
    public class LogFileMaintenanceConfiguration
    {
        public int AmountOfDaysToKeepFiles { get; set; }
    }
}
