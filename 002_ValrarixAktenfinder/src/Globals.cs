namespace Valrarix.Aktenfinder
{
    /// <summary>
    /// The add-in's global objects, as the VSTO designer provides them: the running add-in, set
    /// when Outlook creates it.
    /// </summary>
    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
