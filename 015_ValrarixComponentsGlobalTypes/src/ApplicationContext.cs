/*
 * Identifies a vendor and application pair by two GUIDs and gives it value equality. Equals, the
 * == and != operators and the hash all compare VendorId and ApplicationId, so two equal contexts
 * match as dictionary keys.
 */
using System;

namespace Valrarix.Components.GlobalTypes
{
    /// <summary>
    ///     The vendor and application a licence is issued for; two contexts with the same ids are equal.
    /// </summary>
    public sealed class ApplicationContext : IEquatable<ApplicationContext>
    {
        public ApplicationContext(Guid vendorId, Guid applicationId)
        {
            VendorId = vendorId;
            ApplicationId = applicationId;
        }

        public Guid VendorId { get; }

        public Guid ApplicationId { get; }

        public bool Equals(ApplicationContext other) => !(other is null) && VendorId == other.VendorId && ApplicationId == other.ApplicationId;

        public override bool Equals(object obj) => Equals(obj as ApplicationContext);

        /// <summary>
        /// Multiplication binds tighter than XOR, so this is (VendorId hash * 397) ^ ApplicationId
        /// hash, and swapping the two ids usually changes the hash.
        /// </summary>
        public override int GetHashCode() => VendorId.GetHashCode() * 397 ^ ApplicationId.GetHashCode();

        public static bool operator ==(ApplicationContext left, ApplicationContext right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ApplicationContext left, ApplicationContext right) => !(left == right);
    }
}
