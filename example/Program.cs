/*
 * Prints each command-line argument as packet text, or, when there are none, builds a file-offer
 * packet and a page packet and prints their text forms. Each text is then parsed back with
 * MsgPacket.ToPacket and its fields are printed. Texts that do not parse are reported and skipped.
 */
using System;
using System.Net;
using System.Text;

namespace Galrarix.Net.Example
{
    public class Program
    {
        /// <summary>
        /// Prints each packet text given, or two of its own, and what MsgPacket reads from it.
        /// </summary>
        public static void Main(string[] args)
        {
            string[] texts = args;

            if (texts.Length == 0)
            {
                // A file offer: endpoint 0-11, total pages 12-15, file length 16-23, file name from 24.
                byte[] fileName = Encoding.UTF8.GetBytes("notes.txt");
                MsgPacket offer = new MsgPacket();
                // Content is sized as the 24 fixed bytes plus the name bytes, so the name fills
                // the tail. For example, "notes.txt" is 9 UTF-8 bytes, which gives 33.
                offer.Content = new byte[24 + fileName.Length];
                offer.SetIPEndPoint(new IPEndPoint(IPAddress.Loopback, 9000));
                // The total page count 3 goes at 12-15 and the file length 2500 at 16-23, both in
                // BitConverter's byte order.
                Array.Copy(BitConverter.GetBytes(3), 0, offer.Content, 12, 4);
                Array.Copy(BitConverter.GetBytes(2500L), 0, offer.Content, 16, 8);
                Array.Copy(fileName, 0, offer.Content, 24, fileName.Length);

                MsgPacket page = new MsgPacket();
                page.Page = 2;

                texts = new string[] { offer.ToString(), page.ToString() };
            }

            foreach (string text in texts)
            {
                Console.WriteLine(text);

                MsgPacket packet = MsgPacket.ToPacket(text);
                if (packet == null)
                {
                    Console.WriteLine("  not a packet");
                    continue;
                }

                Console.WriteLine("  ID {0}, Channel {1}, Type {2}, SendID {3}, ReceID {4}, Page {5}",
                    packet.ID, packet.Channel, packet.Type, packet.SendID, packet.ReceID, packet.Page);
                // The page-only packet comes back with null Content, as the tests check, so its
                // file fields are not read.
                if (packet.Content != null)
                {
                    Console.WriteLine("  EndPoint {0}, TotalPage {1}, FileLength {2}, FileName {3}",
                        packet.GetIPEndPoint(), packet.GetTotalPage(), packet.GetFileLength(), packet.GetFileName());
                }
            }
        }
    }
}
