/*
 * Checks the frames CommandManager and CommandManager2 build and the replies they parse, using mot
 * files made by MotFile. Each write test loads one record, calls setWriteCommand twice and checks
 * the frame's header, data, ETX and BCC, then confirms that setLastWriteCommand rebuilds the same
 * bytes. The other tests feed hand-built 'S', 'R' and WERR replies to both managers and compare
 * what they return.
 */
using System;
using System.Linq;
using Xunit;

namespace OBDEVIO.Tests
{
    public class CommandManagerTests
    {
        // BCC as the device checks it: the length byte and the payload
        static byte bcc(byte[] frame)
        {
            // XORs indexes 1 through frame[1] + 1 and leaves out ETX at frame[1] + 2; for the
            // one-byte 'S' request this gives 0x01 ^ 'S'.
            byte b = 0;
            for (int i = 1; i <= frame[1] + 1; i++)
            {
                b ^= frame[i];
            }
            return b;
        }

        static byte[] reply(params uint[] sums)
        {
            // Builds an 'S' reply: STX, a length of 1 plus 4 per sum, 'S', then each sum
            // big-endian, with ETX and BCC left zero. Four sums give length 17 in a 21-byte array.
            byte[] cmd = new byte[3 + sums.Length * 4 + 2];
            cmd[0] = 0x02;
            cmd[1] = (byte)(1 + sums.Length * 4);
            cmd[2] = (byte)'S';
            for (int i = 0; i < sums.Length; i++)
            {
                cmd[3 + i * 4] = (byte)(sums[i] >> 24);
                cmd[4 + i * 4] = (byte)(sums[i] >> 16);
                cmd[5 + i * 4] = (byte)(sums[i] >> 8);
                cmd[6 + i * 4] = (byte)sums[i];
            }
            return cmd;
        }

        [Fact]
        public void setWriteCommand_framesEachBlockAndLastRebuildsIt()
        {
            CommandManager manager = new CommandManager(MotFile.write(MotFile.record(1, 0xE080, MotFile.data(128, 3))));
            Assert.True(manager.loadMotFile() >= 0);
            byte[] cmd = new byte[137];

            manager.setWriteCommand(ref cmd);
            manager.setWriteCommand(ref cmd);
            Assert.Equal(2, manager.getWriteCommandNowIndex());
            // The address takes three bytes here, so 0xE080 appears as 00 E0 80 and the length is
            // 1 + 3 + 128 = 132. Data starts at index 6, ETX is at 6 + 128 = 134 and BCC at 135.
            Assert.Equal(new byte[] { 0x02, 132, (byte)'W', 0x00, 0xE0, 0x80 }, cmd.Take(6));
            Assert.Equal(MotFile.data(128, 3), cmd.Skip(6).Take(128));
            Assert.Equal(0x03, cmd[134]);
            Assert.Equal(bcc(cmd), cmd[135]);

            byte[] again = new byte[137];
            // The rebuilt frame must match the one just sent byte for byte, with the index
            // unchanged, because MainForm resends it on NAK.
            manager.setLastWriteCommand(ref again);
            Assert.Equal(cmd, again);
            Assert.Equal(2, manager.getWriteCommandNowIndex());
        }

        [Fact]
        public void setWriteCommand2_framesFourByteAddressAndLastRebuildsIt()
        {
            CommandManager2 manager = new CommandManager2(MotFile.write(MotFile.record(3, 0xA0000080, MotFile.data(128, 5))));
            Assert.True(manager.loadMotFile() >= 0);
            byte[] cmd = new byte[137];

            manager.setWriteCommand(ref cmd);
            manager.setWriteCommand(ref cmd);
            Assert.Equal(2, manager.getWriteCommandNowIndex());
            // A four-byte address shifts everything by one: length 133, data at 7, ETX at 135 and
            // BCC at 136, which fills the 137-byte buffer.
            Assert.Equal(new byte[] { 0x02, 133, (byte)'W', 0xA0, 0x00, 0x00, 0x80 }, cmd.Take(7));
            Assert.Equal(MotFile.data(128, 5), cmd.Skip(7).Take(128));
            Assert.Equal(0x03, cmd[135]);
            Assert.Equal(bcc(cmd), cmd[136]);

            byte[] again = new byte[137];
            manager.setLastWriteCommand(ref again);
            Assert.Equal(cmd, again);
        }

        [Fact]
        public void checksumAndRevisionCommands_areOneByteFrames()
        {
            byte[] cmd = new byte[137];
            CommandManager.setChecksumCommand(ref cmd);
            // The expected BCC, 0x01 ^ 'S', leaves ETX out, as bcc does; the revision request from
            // CommandManager2 has the same form.
            Assert.Equal(new byte[] { 0x02, 0x01, (byte)'S', 0x03, 0x01 ^ (byte)'S' }, cmd.Take(5));
            CommandManager2.setRevisionCommand(ref cmd);
            Assert.Equal(new byte[] { 0x02, 0x01, (byte)'R', 0x03, 0x01 ^ (byte)'R' }, cmd.Take(5));
        }

        [Fact]
        public void checksumResult_comparesOnlyLoadedAreas()
        {
            CommandManager manager = new CommandManager(MotFile.write(MotFile.record(1, 0xE000, MotFile.data(16, 1))));
            Assert.True(manager.loadMotFile() >= 0);
            uint a = manager.getFlashACheckSum();

            // FLASH_A is the only loaded area, so the zero sums for the other three do not matter;
            // raising the FLASH_A sum by one turns the result into an error.
            manager.setRcvdCheckSum(reply(a, 0, 0, 0));
            Assert.Equal(a, manager.getRecvdCheckSumFlashA());
            Assert.False(manager.getCheckSumResultError());
            manager.setRcvdCheckSum(reply(a + 1, 0, 0, 0));
            Assert.True(manager.getCheckSumResultError());

            CommandManager2 manager2 = new CommandManager2(MotFile.write(MotFile.record(3, 0xA0000000, MotFile.data(16, 1))));
            Assert.True(manager2.loadMotFile() >= 0);
            uint extr = manager2.getExtrFlsCheckSum();
            // Only external flash is loaded, so an arbitrary internal flash sum such as 12345
            // still passes.
            manager2.setRcvdCheckSum(reply(12345, extr));
            Assert.Equal(extr, manager2.getRecvdCheckSumExtrFls());
            Assert.False(manager2.getCheckSumResultError());
            manager2.setRcvdCheckSum(reply(0, extr - 1));
            Assert.True(manager2.getCheckSumResultError());
        }

        [Fact]
        public void setRcvdRevision_readsTwelveOrSixCharacters()
        {
            // The frame carries 14 characters after 'R'; CommandManager must return the first 12
            // and CommandManager2 the first 6.
            byte[] cmd = new byte[] { 0x02, 13, (byte)'R' }.Concat(System.Text.Encoding.ASCII.GetBytes("AB1234567890XY")).ToArray();
            CommandManager manager = new CommandManager("");
            manager.setRcvdRevision(cmd);
            Assert.Equal("AB1234567890", manager.getRcvdRevision());
            CommandManager2 manager2 = new CommandManager2("");
            manager2.setRcvdRevision(cmd);
            Assert.Equal("AB1234", manager2.getRcvdRevision());
        }

        [Theory]
        [InlineData("WERR", 0x30, 0x30)]
        [InlineData("WERR", 0x31, 0x31)]
        [InlineData("WERR", 0x32, 0x32)]
        [InlineData("WERR", 0x33, 0x33)]
        [InlineData("WERR", 0x34, 0xFF)]
        [InlineData("WXRR", 0x30, 0xFF)]
        public void getWriteErrCode_passesKnownCodes(string head, byte code, byte expected)
        {
            // Builds STX, a length of 5 (the four-letter head plus the code), the head, the code,
            // ETX and a zero BCC; a code outside 0x30 to 0x33, or a head other than WERR, must
            // give 0xFF from both managers.
            byte[] cmd = new byte[] { 0x02, 5 }.Concat(System.Text.Encoding.ASCII.GetBytes(head)).Concat(new byte[] { code, 0x03, 0x00 }).ToArray();
            Assert.Equal(expected, CommandManager.getWriteErrCode(cmd));
            Assert.Equal(expected, CommandManager2.getWriteErrCode(cmd));
        }
    }
}
