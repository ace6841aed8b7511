/*
 * Wraps the Layer a collection uses, resolved by id on read.
 */
namespace AutomationMachine.Data.Types
{
    public class CollectionLayer
    {
        public Layer Layer { get; set; }
    }
}
