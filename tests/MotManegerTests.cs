/*
 * Loads small S-record files written by MotFile into MotManeger and MotManeger2 and checks which
 * 128-byte blocks each queues for sending, their addresses and data, which areas report data, and
 * the area sums shown as eight hex digits. MotManeger puts S1 records in FLASH_A and S2 records in
 * the program areas. MotManeger2 splits records between internal and external flash, and takes
 * internal records only when setIntrFlsWriteFlag(true) is called before loadMotFile. The theory
 * gives both classes the same faulty files and expects the same error code from each.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace OBDEVIO.Tests
{
    public class MotManegerTests
    {
        /// <summary>
        /// S0 header line that loading must pass over without error.
        /// </summary>
        const string HEADER = "S00F000068656C6C6F202020202000003C";

        [Fact]
        public void loadMotFile_putsS1AndS2RecordsInTheirAreasAndIgnoresS3()
        {
            string path = MotFile.write(HEADER,
                MotFile.record(1, 0xE000, MotFile.data(16, 1)),
                MotFile.record(2, 0xC0080, MotFile.data(16, 50)),
                MotFile.record(3, 0xE100, MotFile.data(16, 9)),
                "S9030000FC");
            MotManeger mot = new MotManeger(path);

            Assert.Equal(MotManeger.READ_RESULT_NORMAL, mot.loadMotFile());
            // FLASH_A with data sends all its 32 blocks, program 1 only the block that has data
            Assert.Equal(33, mot.getAllSendDataNum());
            // Blocks are 0x80 bytes apart, so FLASH_A's block 31 is at 0xE000 + 31 * 0x80 =
            // 0xEF80, and the program 1 block follows as entry 32.
            Assert.Equal(0xE000, mot.getSendWriteData(0).address);
            Assert.Equal(0xEF80, mot.getSendWriteData(31).address);
            Assert.Equal(0xC0080, mot.getSendWriteData(32).address);
            // A block holds the bytes from its own address on, so a record starting on a block
            // boundary fills its first 16 bytes.
            Assert.Equal(MotFile.data(16, 50), mot.getSendWriteData(32).data.Take(16));
            Assert.True(mot.getFlashAMotExist());
            Assert.False(mot.getFlashBMotExist());
            Assert.True(mot.getProgram1MotExist());
            Assert.False(mot.getProgram2MotExist());
            // every area is summed in full, erased bytes as 0xFF; the S3 record at 0xE100 is not in it
            Assert.Equal(((4096 - 16) * 0xFF + MotFile.data(16, 1).Sum(b => b)).ToString("X8"), mot.getFlashACheckSumString());
            // FLASH_B has no records, so all of its 4096 bytes count as 0xFF: 4096 * 0xFF =
            // 0xFF000.
            Assert.Equal("000FF000", mot.getFlashBCheckSumString());
            // Program 1 spans 0x40000 bytes, so its sum is the erased bytes plus the 16 written
            // bytes, 50 to 65.
            Assert.Equal(((0x40000 - 16) * 0xFF + MotFile.data(16, 50).Sum(b => b)).ToString("X8"), mot.getProgram1CheckSumString());
        }

        [Fact]
        public void loadMotFile2_putsRecordsInTheFlashesAndSkipsInternalUnlessFlagged()
        {
            string path = MotFile.write(HEADER,
                MotFile.record(2, 0x000100, MotFile.data(16, 1)),
                MotFile.record(3, 0xA0000000, MotFile.data(16, 7)),
                "S70500000000FA");

            MotManeger2 mot = new MotManeger2(path);
            // The flag has to be set before loading, or the record at 0x100 is left out of
            // internal flash.
            mot.setIntrFlsWriteFlag(true);
            Assert.Equal(MotManeger2.READ_RESULT_NORMAL, mot.loadMotFile());
            // internal blocks run from 0 up to the highest record address, 0x100
            Assert.Equal(4, mot.getAllSendDataNum());
            Assert.Equal(0x100u, mot.getSendWriteData(2).address);
            Assert.Equal(0xA0000000u, mot.getSendWriteData(3).address);
            Assert.Equal(MotFile.data(16, 7), mot.getSendWriteData(3).data.Take(16));
            // The internal sum covers the three queued blocks, 384 bytes with 16 written; the
            // external sum covers its one 128-byte block, 112 erased bytes plus the record.
            Assert.Equal((3 * 128 * 0xFF - 16 * 0xFF + MotFile.data(16, 1).Sum(b => b)).ToString("X8"), mot.getIntrFlsCheckSumString());
            Assert.Equal((112 * 0xFF + MotFile.data(16, 7).Sum(b => b)).ToString("X8"), mot.getExtrFlsCheckSumString());

            MotManeger2 skipped = new MotManeger2(path);
            Assert.Equal(MotManeger2.READ_RESULT_NORMAL, skipped.loadMotFile());
            // Without the flag only the external block is queued.
            Assert.Equal(1, skipped.getAllSendDataNum());
            Assert.False(skipped.getIntrFlsMotExist());
            Assert.True(skipped.getExtrFlsMotExist());
            Assert.Equal(0xA0000000u, skipped.getSendWriteData(0).address);

            // a record running into the next block queues that block, and the last 112 bytes of
            // the external range get a block of their own
            MotManeger2 tails = new MotManeger2(MotFile.write(MotFile.record(3, 0x000001F0, MotFile.data(32, 1)),
                MotFile.record(3, 0xA01FFFE0, MotFile.data(16, 7)), "S70500000000FA"));
            tails.setIntrFlsWriteFlag(true);
            Assert.Equal(MotManeger2.READ_RESULT_NORMAL, tails.loadMotFile());
            // The record at 0x1F0 runs to 0x20F, giving five internal blocks from 0 to 0x200;
            // external blocks run from 0xA0000000 to 0xA01FFF80, 0x200000 / 0x80 = 16384 of them.
            Assert.Equal(5 + 16384, tails.getAllSendDataNum());
            Assert.Equal(0x200u, tails.getSendWriteData(4).address);
            Assert.Equal(MotFile.data(32, 1).Skip(16), tails.getSendWriteData(4).data.Take(16));
            Assert.Equal(0xA01FFF80u, tails.getSendWriteData(5 + 16383).address);
            // The record at 0xA01FFFE0 starts at offset 0xE0 - 0x80 = 96 within that last block.
            Assert.Equal(MotFile.data(16, 7), tails.getSendWriteData(5 + 16383).data.Skip(96).Take(16));
        }

        [Theory]
        [InlineData("sum", MotManeger.READ_RESULT_SUMERR)]
        [InlineData("count", MotManeger.READ_RESULT_BCERR)]
        [InlineData("address", MotManeger.READ_RESULT_ADDRESSERR)]
        [InlineData("nodata", MotManeger.READ_RESULT_NONESENDDATAERR)]
        [InlineData("missing", MotManeger.READ_RESULT_FILEOPERR)]
        public void loadMotFile_returnsEachErrorCode(string fault, int expected)
        {
            string good = MotFile.record(2, 0x0E000, MotFile.data(16, 1));
            string path;
            switch (fault)
            {
                case "sum":
                    // Replacing the checksum's two hex digits with 00 leaves the byte count right
                    // but the sum wrong.
                    path = MotFile.write(good.Substring(0, good.Length - 2) + "00");
                    break;
                case "count":
                    // One extra byte beyond the stated count must give a count error rather than a
                    // sum error.
                    path = MotFile.write(good + "00");
                    break;
                case "address":
                    // 0x200000 lies outside every area that either class accepts.
                    path = MotFile.write(MotFile.record(2, 0x200000, MotFile.data(16, 1)));
                    break;
                case "nodata":
                    // Only a header and a terminator: the file reads without error but queues no
                    // block.
                    path = MotFile.write(HEADER, "S9030000FC");
                    break;
                default:
                    // A temp-folder name that is expected not to exist, so opening the file fails.
                    path = Path.Combine(Path.GetTempPath(), "missing-file.mot");
                    break;
            }

            // Both classes are checked against MotManeger's constants, so their error codes must
            // keep the same values.
            Assert.Equal(expected, new MotManeger(path).loadMotFile());
            MotManeger2 mot2 = new MotManeger2(path);
            mot2.setIntrFlsWriteFlag(true);
            Assert.Equal(expected, mot2.loadMotFile());
        }
    }
}
