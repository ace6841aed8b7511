/*
 * Wraps the Package a layer uses, resolved by id on read.
 */
namespace AutomationMachine.Data.Types
{
    public class LayerPackage
    {
        public Package Package { get; set; }
    }
}
