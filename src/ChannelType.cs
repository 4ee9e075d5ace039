namespace Galrarix.Net
{
    /// <summary>
    /// The channel of a packet, sent as the one byte at index 9.
    /// </summary>
    public enum ChannelType : byte
    {
    }
}
