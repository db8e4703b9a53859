/*
 * Round-trips Preference through a Preference.ini in a fresh temp folder set as appPath. The tests
 * check that saveConfigFile and readConfigFile return an empty string on success and that every
 * key comes back unchanged. Comment, blank and section lines must be passed over, and a missing
 * file or an empty port must leave the defaults.
 */
using System.IO;
using System.Text;
using Xunit;

namespace OBDEVIO.Tests
{
    public class PreferenceTests
    {
        static string newFolder()
        {
            // A random folder per test keeps each test's Preference.ini apart from the others.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void saveThenRead_givesBackEveryKey()
        {
            Preference saved = new Preference();
            saved.appPath = newFolder();
            saved.comport = "COM7";
            // The name holds non-ASCII characters and an '=', so reading must keep everything
            // after the key's '=' and decode the text in the encoding it was saved in.
            saved.filename1 = @"C:\ファーム\main=1.mot";
            saved.filename2 = "sub.mot";
            saved.ipaddr = "10.1.2.3";
            saved.tcp_port = "4000";
            saved.comm_select = "1";
            Assert.Equal("", saved.saveConfigFile());

            Preference read = new Preference();
            read.appPath = saved.appPath;
            Assert.Equal("", read.readConfigFile());
            Assert.Equal("COM7", read.comport);
            Assert.Equal(@"C:\ファーム\main=1.mot", read.filename1);
            Assert.Equal("sub.mot", read.filename2);
            Assert.Equal("10.1.2.3", read.ipaddr);
            Assert.Equal("4000", read.tcp_port);
            Assert.Equal("1", read.comm_select);
        }

        [Fact]
        public void readConfigFile_skipsBlankAndCommentLines()
        {
            Preference pref = new Preference();
            pref.appPath = newFolder();
            File.WriteAllText(pref.appPath + @"\Preference.ini",
                ";comport=COM9\r\n\r\n[Serial]\r\ncomport=COM3\r\n;filename1=x.mot\r\nfilename2=\r\n", Encoding.GetEncoding("shift_jis"));

            Assert.Equal("", pref.readConfigFile());
            Assert.Equal("COM3", pref.comport);
            Assert.Equal("", pref.filename1);
            Assert.Equal("", pref.filename2);

            // an empty port keeps the default
            Preference empty = new Preference();
            empty.appPath = pref.appPath;
            File.WriteAllText(empty.appPath + @"\Preference.ini", "comport=\r\n");
            Assert.Equal("", empty.readConfigFile());
            Assert.Equal("COM1", empty.comport);
        }

        [Fact]
        public void readConfigFile_missingFileReturnsMessageAndKeepsDefaults()
        {
            Preference pref = new Preference();
            pref.appPath = newFolder();

            // A missing file gives a nonempty message instead of an exception, and the default
            // values stay in place.
            Assert.NotEqual("", pref.readConfigFile());
            Assert.Equal("COM1", pref.comport);
            Assert.Equal("192.168.0.2", pref.ipaddr);
            Assert.Equal("20554", pref.tcp_port);
        }
    }
}
