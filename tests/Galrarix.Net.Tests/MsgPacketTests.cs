/*
 * Checks MsgPacket's byte layout with xUnit: a 0xff start byte, an 8-byte ID at 1, the channel at
 * 9, the type at 10, SendID at 11 and ReceID at 15. These are followed by either the content or a
 * 4-byte page, then a 0xfe end byte. Other tests cover refusing malformed buffers, the Base64 text
 * form, and the endpoint and file-offer fields carried in content.
 */
using System;
using System.Net;
using System.Text;
using Xunit;

namespace Galrarix.Net.Tests
{
    public class MsgPacketTests
    {
        /// <summary>
        /// Sets both content and page, with a distinct value for each field, so each one can be
        /// found at its own offset.
        /// </summary>
        private static MsgPacket Sample()
        {
            return new MsgPacket(0x0102030405060708L) { Channel = (ChannelType)2, Type = (MsgType)3, SendID = 11, ReceID = 12, Content = new byte[] { 9, 8, 7 }, Page = 5 };
        }

        [Fact]
        public void ToBytesWritesEachForm()
        {
            // A packet with both content and page sends only the content.
            byte[] buf = Sample().ToBytes();
            // 23 is 19 header bytes plus 3 content bytes plus the end byte; the page of 5 adds
            // nothing.
            Assert.Equal(23, buf.Length);
            Assert.Equal(0xff, buf[0]);
            Assert.Equal(0x0102030405060708L, BitConverter.ToInt64(buf, 1));
            Assert.Equal(new byte[] { 2, 3 }, buf[9..11]);
            Assert.Equal(11, BitConverter.ToInt32(buf, 11));
            Assert.Equal(12, BitConverter.ToInt32(buf, 15));
            Assert.Equal(new byte[] { 9, 8, 7, 0xfe }, buf[19..]);

            buf = new MsgPacket((MsgType)3) { Page = 5 }.ToBytes();
            // 24 is the 19 header bytes plus the 4-byte page plus the end byte.
            Assert.Equal(24, buf.Length);
            Assert.Equal(5, BitConverter.ToInt32(buf, 19));
            Assert.Equal(0xfe, buf[23]);

            buf = new MsgPacket().ToBytes();
            // 20 bytes, the header plus the end byte, is the smallest packet.
            Assert.Equal(20, buf.Length);
            Assert.True(buf[0] == 0xff && buf[19] == 0xfe);
        }

        [Fact]
        public void BytesThatAreNotAPacketAreRefused()
        {
            byte[] wrongFirst = new MsgPacket().ToBytes();
            byte[] wrongLast = new MsgPacket().ToBytes();
            // Both markers are in place but the buffer is one byte shorter than the smallest
            // packet, so only the length check can refuse it.
            byte[] tooShort = new byte[19];
            wrongFirst[0] = 0;
            wrongLast[19] = 0;
            tooShort[0] = 0xff;
            tooShort[18] = 0xfe;

            // Null is included to show that each method returns false or null for it rather than
            // throwing.
            foreach (byte[] buf in new[] { null, tooShort, wrongFirst, wrongLast })
            {
                Assert.False(MsgPacket.IsOK(buf));
                Assert.Null(MsgPacket.ToPacket(buf));
                Assert.Null(MsgPacket.ToSimplePacket(buf));
            }
            Assert.True(MsgPacket.IsOK(new MsgPacket().ToBytes()));
        }

        [Fact]
        public void ToPacketReadsEveryField()
        {
            MsgPacket packet = Sample();
            MsgPacket back = MsgPacket.ToPacket(packet.ToBytes());
            Assert.Equal((packet.ID, packet.Channel, packet.Type, packet.SendID, packet.ReceID), (back.ID, back.Channel, back.Type, back.SendID, back.ReceID));
            Assert.Equal(packet.Content, back.Content);

            // A packet with neither content nor page parses back with null Content, not an empty
            // array.
            Assert.Null(MsgPacket.ToPacket(new MsgPacket().ToBytes()).Content);
            Assert.Equal(5, MsgPacket.ToPacket(new MsgPacket { Page = 5 }.ToBytes()).Page);
        }

        [Fact]
        public void ToSimplePacketReadsIdTypeSendIdAndPage()
        {
            MsgPacket packet = Sample();
            packet.Content = null;

            MsgPacket back = MsgPacket.ToSimplePacket(packet.ToBytes());

            Assert.Equal((packet.ID, packet.Type, packet.SendID, packet.Page), (back.ID, back.Type, back.SendID, back.Page));
            // ToSimplePacket leaves Channel and ReceID at their defaults, which shows the fields
            // it does not read.
            Assert.Equal((ChannelType)0, back.Channel);
            Assert.Equal(0, back.ReceID);
        }

        [Fact]
        public void TextFormReadsBack()
        {
            MsgPacket packet = Sample();
            string text = packet.ToString();

            Assert.Equal(Convert.ToBase64String(packet.ToBytes()), text);
            Assert.Equal(packet.ToBytes(), MsgPacket.ToPacket(text).ToBytes());
            MsgPacket simple = MsgPacket.ToSimplePacket(text);
            Assert.Equal((packet.ID, packet.Type, packet.SendID), (simple.ID, simple.Type, simple.SendID));
        }

        [Fact]
        public void EndPointIsWrittenAndReadBack()
        {
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, 9000);
            MsgPacket packet = new MsgPacket { Content = new byte[12] };
            // Stale bytes behind the 4-byte address must be cleared.
            Array.Fill(packet.Content, (byte)1);
            // The endpoint takes 8 address bytes and a 4-byte port. Loopback writes only 4 address
            // bytes, so the 1s left in bytes 4-7 must be cleared, or the read-back would not
            // match.
            packet.SetIPEndPoint(endPoint);
            Assert.Equal(endPoint, packet.GetIPEndPoint());

            // An IPv6 address does not fit the 8 address bytes: it is refused, not cut short.
            Assert.Throws<ArgumentException>(() => packet.SetIPEndPoint(new IPEndPoint(IPAddress.Parse("2001:db8::1"), 9000)));
            // The refused call leaves the earlier endpoint in place.
            Assert.Equal(endPoint, packet.GetIPEndPoint());

            // With content shorter than 12 bytes, the set writes nothing, so the content stays all
            // zero and the get returns null.
            packet.Content = new byte[11];
            packet.SetIPEndPoint(endPoint);
            Assert.Equal(new byte[11], packet.Content);
            Assert.Null(packet.GetIPEndPoint());
        }

        [Fact]
        public void FileOfferIsReadFromContent()
        {
            byte[] content = new byte[24];
            BitConverter.GetBytes(3).CopyTo(content, 12);
            BitConverter.GetBytes(2500L).CopyTo(content, 16);
            // Each é is two UTF-8 bytes, so the name is decoded from the bytes after index 24
            // rather than counted by characters.
            MsgPacket packet = new MsgPacket { Content = [.. content, .. Encoding.UTF8.GetBytes("résumé.txt")] };

            Assert.Equal((3, 2500L, "résumé.txt"), (packet.GetTotalPage(), packet.GetFileLength(), packet.GetFileName()));

            // 15 bytes lack index 15 of the page count, so every getter falls back: 0, 0 and an
            // empty name.
            packet.Content = new byte[15];
            Assert.Equal((0, 0L, ""), (packet.GetTotalPage(), packet.GetFileLength(), packet.GetFileName()));
        }
    }
}
