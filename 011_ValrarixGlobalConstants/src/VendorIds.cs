/*
 * Holds the vendor identifier Guid that is paired with application ids to form contexts.
 */
using System;

namespace Valrarix.GlobalConstants
{
    public static class VendorIds
    {
        public static readonly Guid Valrarix = new Guid("AE82A078-4019-43CF-8D9A-DBB9D96FB1EE");
    }
}
