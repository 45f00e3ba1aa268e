/*
 * Builds the single accepted vendor and application context and checks other contexts against it.
 */
using System.Linq;
using GT = Valrarix.Components.GlobalTypes;

namespace Valrarix.GlobalConstants
{
    public static class ValidApplicationContexts
    {
        public static readonly GT.ApplicationContext Smartmail = new GT.ApplicationContext(VendorIds.Valrarix, ApplicationIds.Smartmail);

        /// <summary>
        /// Smartmail is declared above this array because static initializers run in textual order;
        /// otherwise this entry would be null.
        /// </summary>
        public static readonly GT.ApplicationContext[] Items = new GT.ApplicationContext[]
        {
            ValidApplicationContexts.Smartmail
        };

        public static bool IsValid(GT.ApplicationContext context) => Items.Any(vendorProduct => vendorProduct == context);
    }
}
