/*
 * Drives a CsSerial through a pseudo-terminal pair and records each ReceiveEvent in a blocking
 * queue, so every check waits at most five seconds for its event. The tests cover the results of
 * open and send, the raw startup reply, framed reception with a BCC check and lone control bytes
 * after changePortSetting, and the character timeout for a frame that is cut short.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Xunit;

namespace OBDEVIO.Tests
{
    /// <summary>
    /// CsSerial on the A end of a pty pair; the test writes the device's bytes on the B end.
    /// </summary>
    public class CsSerialTests : IDisposable
    {
        private PtyLine line = new PtyLine();
        private CsSerial serial = new CsSerial();
        private FileStream device;
        // each event as text, or as its length, BCC flag and a copy of the bytes
        private BlockingCollection<Tuple<string, int, bool, byte[]>> events = new BlockingCollection<Tuple<string, int, bool, byte[]>>();

        public CsSerialTests()
        {
            // mBytes is cloned at event time because the receive buffer is overwritten by the next
            // reception before the test reads it.
            serial.ReceiveEvent += (sender, e) => events.Add(Tuple.Create(e.text, e.mLength, e.mBccErr,
                e.mBytes == null ? null : (byte[])e.mBytes.Clone()));
        }

        public void Dispose()
        {
            // Closes the serial side first, then the device stream, then the pty pair.
            serial.disConnection();
            if (device != null)
            {
                device.Close();
            }
            line.Dispose();
        }

        private void open()
        {
            // openConnection returns false on success, so this asserts that the A end opened.
            Assert.False(serial.openConnection(line.portA, "9600", "8", "1", "None", "None"));
            device = new FileStream(line.portB, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
        }

        private void deviceSends(params byte[] bytes)
        {
            device.Write(bytes, 0, bytes.Length);
            device.Flush();
        }

        private Tuple<string, int, bool, byte[]> next()
        {
            Tuple<string, int, bool, byte[]> e;
            // A missing event fails the test after 5000 ms instead of hanging it.
            Assert.True(events.TryTake(out e, 5000), "no receive event");
            return e;
        }

        [Fact]
        public void openConnection_failsOnMissingPortAndSendNeedsConnection()
        {
            // True here means failure; send then returns false while no connection is open, and
            // true once open() succeeds.
            Assert.True(serial.openConnection("/nonexistent/port", "9600", "8", "1", "None", "None"));
            Assert.False(serial.send(new byte[] { 0x06 }, 1));
            open();
            Assert.True(serial.send(new byte[] { 0x06 }, 1));
        }

        [Fact]
        public void startupReply_comesAsOneEventOfSixBytes()
        {
            open();
            // The reply is split across two writes, yet exactly one event of length 6 must arrive,
            // so CsSerial has to join the pieces before raising it.
            deviceSends(0x06, 0x89, 0x01);
            deviceSends((byte)'U', (byte)'D', 0x0A);

            Tuple<string, int, bool, byte[]> e = next();
            Assert.Equal(6, e.Item2);
            Assert.Equal(Command.STARTUP_RES, e.Item4.Take(6));
        }

        [Fact]
        public void framedReception_checksBccAndPassesControlBytesAlone()
        {
            open();
            Assert.False(serial.changePortSetting("9600", "8", "1", "None", "None"));

            // BCC over length, payload and ETX
            deviceSends(0x02, 0x02, (byte)'R', (byte)'1', 0x03, 0x02 ^ (byte)'R' ^ (byte)'1' ^ 0x03);
            Tuple<string, int, bool, byte[]> e = next();
            Assert.False(e.Item3);
            Assert.Equal(new byte[] { 0x02, 0x02, (byte)'R', (byte)'1', 0x03 }, e.Item4.Take(5));

            // The same frame with a zero BCC still raises an event, but with mBccErr set.
            deviceSends(0x02, 0x02, (byte)'R', (byte)'1', 0x03, 0x00);
            Assert.True(next().Item3);

            foreach (byte code in new byte[] { 0x06, 0x15, 0x04 })
            {
                deviceSends(code);
                e = next();
                Assert.Equal(0, e.Item2);
                Assert.Equal(code, e.Item4[0]);
            }
        }

        [Fact]
        public void frameCutShort_endsInCharacterTimeout()
        {
            open();
            serial.changePortSetting("9600", "8", "1", "None", "None");
            // The length byte promises five payload bytes but only 'S' follows, so the event
            // carries the text "characterTimeout" instead of bytes.
            deviceSends(0x02, 0x05, (byte)'S');

            Assert.Equal("characterTimeout", next().Item1);
        }

        [Fact]
        public void portConstructor_assemblesFramesAndTimesOutToo()
        {
            // Replacing serial drops the handler attached in the test constructor, so a new one is
            // attached; it queues null bytes because only the text is checked.
            serial = new CsSerial(1);
            serial.ReceiveEvent += (sender, e) => events.Add(Tuple.Create(e.text, e.mLength, e.mBccErr, (byte[])null));
            open();
            serial.changePortSetting("9600", "8", "1", "None", "None");
            deviceSends(0x02, 0x05, (byte)'S');

            Assert.Equal("characterTimeout", next().Item1);
        }
    }
}
