// Stand-in for the OBD device: not the device's firmware, only enough of its serial protocol for
// OBDEVIO's own classes to run against it. It answers the startup command, stores the 128-byte
// blocks of write frames, and answers the checksum ('S') and revision ('R') requests from what
// was written.
// Usage: mono DeviceStub.exe <path of its end of the line> <revision text>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceStub
{
    class Program
    {
        const byte STX = 0x02;
        const byte ETX = 0x03;
        const byte ACK = 0x06;
        const byte NAK = 0x15;

        static readonly byte[] STARTUP_PROG1 = { 0x21, 0x89, 0x01, (byte)'U', (byte)'D', (byte)'D', (byte)'D', 0x0A };
        static readonly byte[] STARTUP_PROG2 = { 0x21, 0x89, 0x01, (byte)'U', (byte)'D', (byte)'C', (byte)'M', 0x0A };
        static readonly byte[] STARTUP_RES = { 0x06, 0x89, 0x01, (byte)'U', (byte)'D', 0x0A };

        // メモリ領域（開始, 終了）: type 1 は FLASH_A, FLASH_B, プログラム1, プログラム2、type 2 は内部, 外部FLASH
        static readonly uint[,] AREAS1 = { { 0xE000, 0xEFFF }, { 0xF000, 0xFFFF }, { 0xC0000, 0xFFFFF }, { 0x10000, 0x13FFF } };
        static readonly uint[,] AREAS2 = { { 0x00000000, 0x0007FFFF }, { 0xA0000000, 0xA01FFFEF } };

        static FileStream input;
        static FileStream output;
        static int type;
        static Dictionary<uint, byte[]> blocks = new Dictionary<uint, byte[]>();

        static void Main(string[] args)
        {
            input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            string revision = args[1];
            Console.WriteLine("DeviceStub ready on " + args[0]);

            try
            {
                run(revision);
            }
            catch (IOException)
            {
                // 回線が閉じられた
            }
        }

        static void run(string revision)
        {
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b == STARTUP_PROG1[0])
                {
                    byte[] startup = new byte[STARTUP_PROG1.Length];
                    startup[0] = (byte)b;
                    readBytes(startup, 1, startup.Length - 1);
                    type = startup.SequenceEqual(STARTUP_PROG1) ? 1 : startup.SequenceEqual(STARTUP_PROG2) ? 2 : 0;
                    if (type != 0)
                    {
                        // 起動ごとに消去された状態から始める
                        blocks.Clear();
                        write(STARTUP_RES);
                    }
                }
                else if (b == STX && type != 0)
                {
                    byte[] frame = new byte[2];
                    frame[0] = STX;
                    readBytes(frame, 1, 1);
                    Array.Resize(ref frame, frame[1] + 4);
                    readBytes(frame, 2, frame.Length - 2);
                    answer(frame, revision);
                }
            }
        }

        static void answer(byte[] frame, string revision)
        {
            int length = frame[1];
            // BCC は長さとデータの XOR（ETX を含めない）
            byte bcc = 0;
            for (int i = 1; i <= length + 1; i++)
            {
                bcc ^= frame[i];
            }
            if (frame[length + 2] != ETX || frame[length + 3] != bcc)
            {
                write(new byte[] { NAK });
                return;
            }

            switch ((char)frame[2])
            {
                case 'W':
                    int addrLen = (type == 1) ? 3 : 4;
                    uint address = 0;
                    for (int i = 0; i < addrLen; i++)
                    {
                        address = (address << 8) | frame[3 + i];
                    }
                    byte[] data = new byte[128];
                    Array.Copy(frame, 3 + addrLen, data, 0, 128);
                    blocks[address] = data;
                    write(new byte[] { ACK });
                    break;
                case 'S':
                    uint[,] areas = (type == 1) ? AREAS1 : AREAS2;
                    byte[] sums = new byte[1 + areas.GetLength(0) * 4];
                    sums[0] = (byte)'S';
                    for (int a = 0; a < areas.GetLength(0); a++)
                    {
                        uint sum = getSum(areas[a, 0], areas[a, 1]);
                        for (int i = 0; i < 4; i++)
                        {
                            sums[1 + a * 4 + i] = (byte)(sum >> (24 - i * 8));
                        }
                    }
                    writeFrame(sums);
                    break;
                case 'R':
                    int revLen = (type == 1) ? 12 : 6;
                    writeFrame(Encoding.ASCII.GetBytes("R" + revision.PadRight(revLen).Substring(0, revLen)));
                    break;
            }
        }

        // 領域のバイト和: type 1 は領域全体（消去済みは 0xFF）、type 2 は書き込まれたブロックのみ
        static uint getSum(uint start, uint end)
        {
            uint sum = 0;
            uint written = 0;
            foreach (KeyValuePair<uint, byte[]> block in blocks)
            {
                if (block.Key >= start && block.Key <= end)
                {
                    foreach (byte b in block.Value)
                    {
                        sum += b;
                    }
                    written += (uint)block.Value.Length;
                }
            }
            if (type == 1)
            {
                sum += (end - start + 1 - written) * 0xFF;
            }
            return sum;
        }

        // STX, 長さ, データ, ETX, BCC（長さ・データ・ETX の XOR）
        static void writeFrame(byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = STX;
            frame[1] = (byte)payload.Length;
            Array.Copy(payload, 0, frame, 2, payload.Length);
            frame[payload.Length + 2] = ETX;
            for (int i = 1; i <= payload.Length + 2; i++)
            {
                frame[payload.Length + 3] ^= frame[i];
            }
            write(frame);
        }

        static void write(byte[] bytes)
        {
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }

        static void readBytes(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = input.Read(buffer, offset, count);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += n;
                count -= n;
            }
        }
    }
}
