namespace Valrarix.DataTransfer.Enums
{
    /// <summary>
    ///     Direction of a mail; In/Incoming/Inbound and Out/Outgoing are one value each.
    /// </summary>
    public enum MailDirection
    {
        NotSet = -1,
        Internal = 0,
        Incoming = 1,
        Outgoing = 2,
        Unknown = 3,

        In = Incoming,
        Inbound = Incoming,
        Out = Outgoing
    }
}
