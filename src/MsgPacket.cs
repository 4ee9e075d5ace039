/*
 * Frames a message as bytes and parses it back: a 0xff marker, an 8-byte ID, one byte each for
 * channel and type, 4-byte sender and receiver IDs, an optional body, and a closing 0xfe. ToBytes
 * builds the frame and ToString passes it through MdConvert. ToPacket and ToSimplePacket read a
 * frame back only after IsOK has checked its markers and length, and return null otherwise. The
 * Get and Set helpers treat Content as a record at fixed offsets: an endpoint, a total page count,
 * a file length and a UTF-8 file name.
 */
using System;
using System.Net;
using System.Linq;
using System.Text;

namespace Galrarix.Net
{
    public class MsgPacket
    {
        private const int INDEX_ID = 1;
        private const int INDEX_CHANNEL = 9;
        private const int INDEX_TYPE = 10;
        private const int INDEX_SENDID = 11;
        private const int INDEX_RECEID = 15;
        public const int INDEX_CONTENT = 19;

        /// <summary>
        /// The 19 header bytes plus the 0xfe trailer; a packet with no body is exactly this long.
        /// </summary>
        public const int FIXED_LENGTH = 20;

        public MsgPacket()
        {
            // The first eight bytes of a new Guid serve as a random message ID.
            this.ID = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
        }

        public MsgPacket(long msgId)
        {
            // Zero means no ID was given, so a random one is drawn.
            if (msgId == 0)
            {
                this.ID = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
            }
            else
            {
                this.ID = msgId;
            }
        }

        public MsgPacket(MsgType type)
        {
            // No ID is drawn here, so ID stays 0.
            this.Type = type;
        }

        public Int64 ID { get; private set; }

        public ChannelType Channel { get; set; }

        public MsgType Type { get; set; }

        public Int32 SendID { get; set; }

        public Int32 ReceID { get; set; }

        public byte[] Content { get; set; }


        /// <summary>
        /// Page is sent only when there is no Content, as four bytes just before the trailer.
        /// </summary>
        public int Page { get; set; }

        public byte[] ToBytes()
        {
            byte[] buf;

            if (Content != null && Content.Length > 0)
            {
                buf = new byte[Content.Length + FIXED_LENGTH];
                Array.Copy(Content, 0, buf, INDEX_CONTENT, Content.Length);
            }
            else if (Page > 0)
            {
                // The 20-byte frame plus 4 page bytes: the page lands at 24 - 5 = 19, the content
                // offset, and the trailer at 23.
                buf = new byte[24];
                Array.Copy(BitConverter.GetBytes(Page), 0, buf, buf.Length - 5, 4);
            }
            else
            {
                buf = new byte[FIXED_LENGTH];
            }

            buf[0] = 0xff;
            buf[buf.Length - 1] = 0xfe;

            // BitConverter uses host byte order, so both ends must share it for numbers to read
            // back.
            Array.Copy(BitConverter.GetBytes(this.ID), 0, buf, INDEX_ID, 8);

            buf[INDEX_CHANNEL] = (byte)Channel;
            buf[INDEX_TYPE] = (byte)Type;

            Array.Copy(BitConverter.GetBytes(this.SendID), 0, buf, INDEX_SENDID, 4);
            Array.Copy(BitConverter.GetBytes(this.ReceID), 0, buf, INDEX_RECEID, 4);

            return buf;
        }

        public override string ToString()
        {
            return Galrarix.MdConvert.ToBase64String(this.ToBytes());
        }

        public static bool IsOK(byte[] msgBuffer)
        {
            // A null buffer, one shorter than 20 bytes, or one without both markers fails this
            // check.
            return msgBuffer != null && msgBuffer.Length >= FIXED_LENGTH && msgBuffer[0] == 0xff && msgBuffer[msgBuffer.Length - 1] == 0xfe;
        }

        public static MsgPacket ToPacket(string msgString)
        {
            return ToPacket(Galrarix.MdConvert.FromBase64String(msgString));
        }
        /// <summary>
        /// ToPacket
        /// </summary>
        public static MsgPacket ToPacket(byte[] msgBuffer)
        {
            if (!IsOK(msgBuffer)) return null;

            MsgPacket packet = new MsgPacket();
            packet.ID = BitConverter.ToInt64(msgBuffer, INDEX_ID);
            packet.Channel = (ChannelType)msgBuffer[INDEX_CHANNEL];
            packet.Type = (MsgType)msgBuffer[INDEX_TYPE];
            packet.SendID = BitConverter.ToInt32(msgBuffer, INDEX_SENDID);
            packet.ReceID = BitConverter.ToInt32(msgBuffer, INDEX_RECEID);

            // Everything between the header and the trailer becomes Content; a 24-byte page-only
            // frame yields 4 bytes.
            if (msgBuffer.Length > FIXED_LENGTH)
            {
                packet.Content = new byte[msgBuffer.Length - FIXED_LENGTH];
                Array.Copy(msgBuffer, INDEX_CONTENT, packet.Content, 0, packet.Content.Length);

                if (packet.Content.Length >= 4)
                {
                    // Page comes from the last four Content bytes, whatever they hold, which
                    // recovers what ToBytes wrote for a page-only frame.
                    packet.Page = BitConverter.ToInt32(packet.Content, packet.Content.Length - 4);
                }
            }

            return packet;
        }

        /// <summary>
        /// ToSimplePacket
        /// </summary>
        public static MsgPacket ToSimplePacket(string msgString)
        {
            return ToSimplePacket(Galrarix.MdConvert.FromBase64String(msgString));
        }
        /// <summary>
        /// ToSimplePacket
        /// </summary>
        public static MsgPacket ToSimplePacket(byte[] msgBuffer)
        {
            if (!IsOK(msgBuffer)) return null;

            MsgPacket packet = new MsgPacket();
            // Only ID, Type, SendID and Page are read; Channel and ReceID keep their defaults and
            // Content stays null.
            packet.ID = BitConverter.ToInt64(msgBuffer, INDEX_ID);
            packet.Type = (MsgType)msgBuffer[INDEX_TYPE];

            packet.SendID = BitConverter.ToInt32(msgBuffer, INDEX_SENDID);
            if (msgBuffer.Length >= 24)
            {
                // Length - 5 skips the trailer and lands on the same four bytes ToPacket reads as
                // Page.
                packet.Page = BitConverter.ToInt32(msgBuffer, msgBuffer.Length - 5);
            }

            return packet;
        }
        public IPEndPoint GetIPEndPoint()
        {
            if (Content == null || Content.Length < 12) return null;

            // Bytes 0-7 hold the address and bytes 8-11 the port, as SetIPEndPoint writes them.
            long address = BitConverter.ToInt64(Content, 0);
            int port = BitConverter.ToInt32(Content, 8);

            return new IPEndPoint(address, port);
        }

        public void SetIPEndPoint(IPEndPoint endPoint)
        {
            // Content must already be at least 12 bytes long; otherwise nothing is written and no
            // error is raised.
            if (Content == null || Content.Length < 12) return;

            byte[] addressBytes = endPoint.Address.GetAddressBytes();
            // Only a 4-byte IPv4 address reads back; a wider one would be cut short, so it is refused.
            if (addressBytes.Length != 4) throw new ArgumentException("Only an IPv4 endpoint fits the content.", nameof(endPoint));
            // Clearing bytes 4-7 keeps the long read by GetIPEndPoint within the 32-bit range of
            // an IPv4 address.
            Array.Clear(Content, 0, 8);
            Array.Copy(addressBytes, 0, Content, 0, Math.Min(addressBytes.Length, 8));
            Array.Copy(BitConverter.GetBytes(endPoint.Port), 0, Content, 8, 4);
        }

        public int GetTotalPage()
        {
            if (Content == null || Content.Length < 16) return 0;

            // Bytes 12-15, after the endpoint.
            int totalPage = BitConverter.ToInt32(Content, 12);

            return totalPage;
        }

        public long GetFileLength()
        {
            if (Content == null || Content.Length < 24) return 0;

            // Bytes 16-23, after the total page count.
            long fileLength = BitConverter.ToInt64(Content, 16);

            return fileLength;
        }

        public string GetFileName()
        {
            // A name needs at least one byte past offset 24; otherwise the empty string is
            // returned.
            if (Content == null || Content.Length <= 24) return "";

            return Encoding.UTF8.GetString(this.Content, 24, Content.Length - 24);

        }
    }
}
