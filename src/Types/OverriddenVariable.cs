/*
 * One variable id, with the value a collection gives it.
 */
using System;

namespace AutomationMachine.Data.Types
{
    public class OverriddenVariable
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
    }
}
