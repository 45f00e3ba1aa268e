/*
 * Maps a context name to a product by substring match, trying ScanMacs before InsoMacs and falling
 * back to WinMacs.
 */
using System;
using System.Linq;
using Valrarix.Components.GlobalTypes;

namespace Valrarix.Components.IniFileAccess
{
    public static class ProductHelper
    {
        /// <summary>
        /// The match is case-sensitive, and a null context throws NullReferenceException from
        /// Contains.
        /// </summary>
        public static RagProduct ContextNameToProduct(string context)
        {
            if (context.Contains("ScanMacs"))
            {
                return RagProduct.ScanMacs;
            }
            if (context.Contains("InsoMacs"))
            {
                return RagProduct.InsoMacs;
            }
            return RagProduct.WinMacs;
        }


    }
}
