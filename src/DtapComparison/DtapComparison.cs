/*
 * Outcomes for one item compared between a source and a target.
 */
namespace AutomationMachine.Data.DtapComparison
{
    public enum DtapComparison
    {
        Added,
        Changed,
        Removed,
        Different
    }
}
