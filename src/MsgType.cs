namespace Galrarix.Net
{
    /// <summary>
    /// The type of a packet, sent as the one byte at index 10.
    /// </summary>
    public enum MsgType : byte
    {
    }
}
