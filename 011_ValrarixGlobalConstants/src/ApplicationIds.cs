/*
 * Holds the fixed identifier of the Smartmail application as a Guid.
 */
using System;

namespace Valrarix.GlobalConstants
{
    public static class ApplicationIds
    {
        public static readonly Guid Smartmail = new Guid("{FE773ADC-6552-459E-B638-10E80325B89F}");
    }
}
