/*
 * Three retention periods, in days: one for files, one for raw app report data and one for raw
 * user report data.
 */
namespace AutomationMachine.Data.Configuration
{
    public class DataHouseKeepingConfiguration
    {
        public int AmountOfDaysToKeepFiles { get; set; }
        public int AmountOfDaysToKeepRawAppReportData { get; set; }
        public int AmountOfDaysToKeepRawUserReportData { get; set; }
    }
}
