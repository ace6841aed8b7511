/*
 * A version that compares, equals and hashes by Number alone, so VersionNumberIsCorrectInXml never
 * affects any of them.
 */
using System;

namespace AutomationMachine.Data.Types
{
    public class AMVersion : IComparable<AMVersion>
    {
        public int Number { get; set; }
        public bool VersionNumberIsCorrectInXml { get; set; }

        /// <summary>
        /// Ordering is by Number; a null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(AMVersion other)
        {
            return Number.CompareTo(other.Number);
        }

        public override bool Equals(object obj)
        {
            AMVersion other = obj as AMVersion;
            return !ReferenceEquals(other, null) && Number == other.Number;
        }

        public override int GetHashCode()
        {
            return Number;
        }

        public static bool operator ==(AMVersion a, AMVersion b)
        {
            // ReferenceEquals avoids re-entering this operator: two nulls are equal, and null
            // never equals an instance.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(AMVersion a, AMVersion b)
        {
            return !(a == b);
        }
    }
}
