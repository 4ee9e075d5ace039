using System;

namespace Galrarix
{
    /// <summary>
    /// The text form of a packet: standard Base64 of its bytes.
    /// </summary>
    public static class MdConvert
    {
        public static string ToBase64String(byte[] buffer)
        {
            return Convert.ToBase64String(buffer);
        }

        public static byte[] FromBase64String(string text)
        {
            return Convert.FromBase64String(text);
        }
    }
}
