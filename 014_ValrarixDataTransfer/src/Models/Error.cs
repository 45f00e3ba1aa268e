namespace Valrarix.DataTransfer.Models
{
    /// <summary>
    ///     Body of an error reply.
    /// </summary>
    public class Error
    {
        public string Message { get; set; }
    }
}
