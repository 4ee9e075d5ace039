using Xunit;

namespace Galrarix.Net.Tests
{
    public class MsgPacketTests
    {
        [Fact]
        public void TextFormReadsBack()
        {
            MsgPacket packet = new MsgPacket(7L) { Channel = (ChannelType)2, Type = (MsgType)3, SendID = 11, ReceID = 12, Content = new byte[] { 1, 2, 3 } };

            MsgPacket back = MsgPacket.ToPacket(packet.ToString());

            Assert.Equal(7L, back.ID);
            Assert.Equal((ChannelType)2, back.Channel);
            Assert.Equal((MsgType)3, back.Type);
            Assert.Equal(11, back.SendID);
            Assert.Equal(12, back.ReceID);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.Content);
        }
    }
}
