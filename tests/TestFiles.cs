/*
 * MotFile builds S1, S2 and S3 record lines with correct byte counts and checksums, makes data
 * with a counting pattern and writes lines to a new temp .mot file. PtyLine starts socat to link
 * two pseudo-terminals at paths in a new temp folder, can start DeviceStub under mono on the B
 * side, and kills both processes on Dispose. A test creates the PtyLine and calls startDevice
 * before pointing the program at portA.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace OBDEVIO.Tests
{
    /// <summary>
    /// Writes S-record files into a temp folder for the tests.
    /// </summary>
    static class MotFile
    {
        // One S1, S2 or S3 record with its byte count and checksum.
        public static string record(int stype, uint address, byte[] data)
        {
            // Address length in bytes is the record type plus one: 2 for S1, 3 for S2, 4 for S3.
            int addrLen = stype + 1;
            byte[] bytes = new byte[1 + addrLen + data.Length];
            // The count covers address, data and the checksum byte: S1 with 32 data bytes gives 2
            // + 32 + 1 = 35, written as 23.
            bytes[0] = (byte)(addrLen + data.Length + 1);
            for (int i = 0; i < addrLen; i++)
            {
                // Address bytes go most significant first; S2 at 0xC0100 gives C0, 01, 00.
                bytes[1 + i] = (byte)(address >> (8 * (addrLen - 1 - i)));
            }
            Array.Copy(data, 0, bytes, 1 + addrLen, data.Length);
            byte sum = 0;
            StringBuilder line = new StringBuilder("S" + stype);
            foreach (byte b in bytes)
            {
                // The byte sum wraps at 256 and the checksum is its complement, so count, address,
                // data and checksum bytes together sum to 0xFF.
                sum += b;
                line.Append(b.ToString("X2"));
            }
            return line.Append(((byte)~sum).ToString("X2")).ToString();
        }

        public static byte[] data(int length, int seed)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // Bytes count up from seed and wrap past 255; data(200, 7) gives 7 to 206.
                bytes[i] = (byte)(seed + i);
            }
            return bytes;
        }

        public static string write(params string[] lines)
        {
            // A random name keeps the files of different tests apart.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mot");
            File.WriteAllLines(path, lines);
            return path;
        }
    }

    /// <summary>
    /// A pseudo-terminal pair made by socat: the program's side is A, the device's side B, where
    /// DeviceStub can be started.
    /// </summary>
    sealed class PtyLine : IDisposable
    {
        public readonly string portA;
        public readonly string portB;
        private Process socat;
        private Process device;

        public PtyLine()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            portA = Path.Combine(dir, "A");
            portB = Path.Combine(dir, "B");
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + portA + " pty,raw,echo=0,link=" + portB) { UseShellExecute = false });
            // socat creates the links shortly after it starts, so this waits up to 500 * 10 ms = 5
            // s for both; after that the constructor returns anyway.
            for (int i = 0; i < 500 && !(File.Exists(portA) && File.Exists(portB)); i++)
            {
                Thread.Sleep(10);
            }
        }

        public void startDevice(string revision)
        {
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStub.exe");
            // The stub gets the B side and the revision it will report; output is redirected so
            // that its first line can be read.
            device = Process.Start(new ProcessStartInfo("mono", "\"" + stub + "\" " + portB + " " + revision)
                { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the stub writes its first line, so the test waits for the stub's first
            // output before driving the form.
            device.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // device is null if startDevice was never called.
            if (device != null && !device.HasExited)
            {
                device.Kill();
            }
            if (!socat.HasExited)
            {
                socat.Kill();
            }
        }
    }
}
