// Stand-in for the device, not its firmware: it listens on loopback, reads the commands
// that Form1.CreateTCPCommand sends (20-byte header, then the payload) and rebuilds the
// image that FormUpgrade sends with COMMAND_UPGRADE_FIRMWARE.
// Usage: mono DeviceStub.exe <port> <output file>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace HHD264
{
    static class DeviceStub
    {
        const uint COMMAND_UPGRADE_FIRMWARE = 0;

        static uint ReadUInt32(byte[] Buffer, int Index)
        {
            return (uint)(Buffer[Index] << 24 | Buffer[Index + 1] << 16 | Buffer[Index + 2] << 8 | Buffer[Index + 3]);
        }

        static byte[] ReadBytes(BinaryReader Reader, uint Count)
        {
            byte[] Buffer = Reader.ReadBytes((int)Count);
            if (Buffer.Length < Count)
            {
                throw new EndOfStreamException("Connection closed before the image was whole");
            }
            return Buffer;
        }

        static void Main(string[] args)
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            Listener.Start();
            Console.WriteLine("Listening on port {0}", args[0]);
            using (TcpClient Client = Listener.AcceptTcpClient())
            using (BinaryReader Reader = new BinaryReader(Client.GetStream()))
            {
                byte[] Image = null;
                uint Received = 0;
                while (Image == null || Received < Image.Length)
                {
                    byte[] Header = ReadBytes(Reader, 20);
                    byte[] Payload = ReadBytes(Reader, ReadUInt32(Header, 4));
                    if (ReadUInt32(Header, 0) != COMMAND_UPGRADE_FIRMWARE)
                    {
                        continue;
                    }
                    uint ChunkSize = ReadUInt32(Payload, 9);
                    if (Image == null)
                    {
                        Image = new byte[ReadUInt32(Payload, 1)];
                    }
                    Array.Copy(Payload, 13, Image, ReadUInt32(Payload, 5), ChunkSize);
                    Received += ChunkSize;
                }
                File.WriteAllBytes(args[1], Image);
                Console.WriteLine("Got {0} bytes", Received);
            }
            Listener.Stop();
        }
    }
}
