// Stands in for Microsoft SQL Server: builds the TDS tokens a SQL Server sends and cuts them into
// packets of the size agreed at login.
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsWriter
    {
        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

        private readonly Stream stream;
        private MemoryStream buffer = new MemoryStream();
        private byte packetId;

        public int PacketSize = 4096;

        public TdsWriter(Stream stream)
        {
            this.stream = stream;
        }

        public void U8(int value) { buffer.WriteByte((byte)value); }
        public void U16(int value) { U8(value); U8(value >> 8); }
        public void I32(int value) { U16(value); U16(value >> 16); }
        public void I64(long value) { I32((int)value); I32((int)(value >> 32)); }
        public void Bytes(byte[] data) { buffer.Write(data, 0, data.Length); }
        public void Unicode(string text) { Bytes(Encoding.Unicode.GetBytes(text)); }
        public void BVarChar(string text) { U8(text.Length); Unicode(text); }

        public void Done(int status, long count)
        {
            U8(0xFD);
            U16(status);
            U16(0);
            I64(count);
        }

        /// <summary>ERROR (class 11 and up) or INFO token.</summary>
        public void Message(int number, int level, string text, string server, int line)
        {
            U8(level > 10 ? 0xAA : 0xAB);
            U16(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            I32(number);
            U8(1);
            U8(level);
            U16(text.Length);
            Unicode(text);
            BVarChar(server);
            BVarChar("");
            I32(line);
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            U8(0xE3);
            U16(3 + (newValue.Length + oldValue.Length) * 2);
            U8(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>A value in PLP form (the MAX types): total length, one chunk, terminator.</summary>
        public void Plp(byte[] data)
        {
            if (data == null)
            {
                I64(-1);
                return;
            }
            I64(data.Length);
            if (data.Length > 0)
            {
                I32(data.Length);
                Bytes(data);
            }
            I32(0);
        }

        /// <summary>Sends every full packet collected so far; the rest waits for more or for End.</summary>
        public void Pump()
        {
            int payload = PacketSize - 8;
            if (buffer.Length < payload)
            {
                return;
            }
            byte[] all = buffer.ToArray();
            int at = 0;
            for (; all.Length - at >= payload; at += payload)
            {
                Send(all, at, payload, false);
            }
            buffer = new MemoryStream();
            buffer.Write(all, at, all.Length - at);
        }

        /// <summary>Sends what is left as the last packet of the reply.</summary>
        public void End()
        {
            Pump();
            Send(buffer.ToArray(), 0, (int)buffer.Length, true);
            buffer = new MemoryStream();
        }

        private void Send(byte[] data, int offset, int count, bool last)
        {
            byte[] packet = new byte[count + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[5] = 0x33;
            packet[6] = ++packetId;
            Array.Copy(data, offset, packet, 8, count);
            lock (stream)
            {
                stream.Write(packet, 0, packet.Length);
            }
        }
    }
}
