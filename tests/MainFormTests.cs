/*
 * Drives the main window end to end: each test fills the form's text boxes, presses a button
 * through runForm and reads back the log text box. The write tests point the form at the A side of
 * a PtyLine, where the DeviceStub process answers on the B side. runForm pumps the message loop
 * until the expected text appears, so every assertion depends on what MainForm writes to its log.
 * The settings test relies on names typed in one window reappearing in a new one, and then deletes
 * the stored file.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OBDEVIO.Tests
{
    /// <summary>
    /// The main window under Xvfb, writing to DeviceStub on a pty pair.
    /// </summary>
    public class MainFormTests
    {
        // Shows a MainForm, lets the test fill and press it, and pumps messages until the log
        // holds the text or 30 s have passed; returns the log.
        static string runForm(Action<MainForm> press, string until)
        {
            MainForm form = new MainForm();
            form.Show();
            press(form);
            // The 30 s limit stops a hung write from blocking the run; on timeout the log is still
            // returned, so the assertions fail and show whatever was logged.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!form.textBoxLog.Text.Contains(until) && DateTime.Now < end)
            {
                // DoEvents lets the form handle queued messages, including any log updates, while
                // this thread waits; Sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // One more pass after the loop takes in messages queued after the last check; with an
            // empty until it is the only pass, since any text contains the empty string.
            Application.DoEvents();
            string log = form.textBoxLog.Text;
            form.Close();
            return log;
        }

        [Fact]
        public void write1_writesFlashAAndProgram1ThenChecksSumAndRevision()
        {
            // FLASH_A gets 32 bytes at 0xE010 and program 1 gets 200 bytes at 0xC0100 to 0xC01C7,
            // covering the 128-byte blocks at 0xC0100 and 0xC0180; with FLASH_A's 32 blocks that
            // makes the 34 blocks asserted below.
            string path = MotFile.write(MotFile.record(1, 0xE010, MotFile.data(32, 1)), MotFile.record(2, 0xC0100, MotFile.data(200, 7)));
            using (PtyLine line = new PtyLine())
            {
                // The stub is given the revision string that the form must later log back.
                line.startDevice("OBD1-REV0102");
                string log = runForm(form =>
                {
                    form.textBoxPort.Text = line.portA;
                    form.textBoxFile1.Text = path;
                    form.buttonWrite1.PerformClick();
                }, "revision:");

                Assert.Contains("blocks: 34", log);
                Assert.Contains("checksum OK", log);
                Assert.Contains("revision: OBD1-REV0102", log);
            }
        }

        [Fact]
        public void write2_writesInternalAndExternalFlashThenChecksSumAndRevision()
        {
            // One S3 record in internal flash at 0x100 and one in external flash at 0xA0000400;
            // the check box must be set or the internal record is skipped, as setIntrFlsWriteFlag
            // shows in MotManegerTests.
            string path = MotFile.write(MotFile.record(3, 0x00000100, MotFile.data(64, 3)), MotFile.record(3, 0xA0000400, MotFile.data(64, 9)));
            using (PtyLine line = new PtyLine())
            {
                line.startDevice("REV002");
                string log = runForm(form =>
                {
                    form.textBoxPort.Text = line.portA;
                    form.textBoxFile2.Text = path;
                    form.checkBoxIntrFls.Checked = true;
                    form.buttonWrite2.PerformClick();
                }, "revision:");

                Assert.Contains("internal flash sum", log);
                Assert.Contains("external flash sum", log);
                Assert.Contains("checksum OK", log);
                Assert.Contains("revision: REV002", log);
            }
        }

        [Fact]
        public void typedNames_comeBackInNextWindow()
        {
            // An empty until ends the wait at once, so the window is only shown, filled and
            // closed.
            runForm(form =>
            {
                form.textBoxPort.Text = "/dev/ttyUSB7";
                form.textBoxFile1.Text = "first.mot";
                form.textBoxFile2.Text = "second.mot";
            }, "");

            MainForm next = new MainForm();
            next.Show();
            Assert.Equal("/dev/ttyUSB7", next.textBoxPort.Text);
            Assert.Equal("first.mot", next.textBoxFile1.Text);
            Assert.Equal("second.mot", next.textBoxFile2.Text);
            next.Close();
            // Removing the stored settings keeps these names out of windows opened by later tests.
            File.Delete(Application.StartupPath + @"\Preference.ini");
        }

        [Fact]
        public void errorPaths_badFileOpensNoPortAndBadPortIsLogged()
        {
            string log = runForm(form =>
            {
                form.textBoxPort.Text = "/nonexistent/port";
                // A lone record whose byte count 0x13 does not match the two bytes after it, so
                // loading fails with READ_RESULT_BCERR before any port is tried, as the
                // DoesNotContain check confirms.
                form.textBoxFile1.Text = MotFile.write("S1130000");
                form.buttonWrite1.PerformClick();
            }, "READ_RESULT_");
            Assert.Contains("READ_RESULT_BCERR", log);
            Assert.DoesNotContain("cannot open port", log);

            log = runForm(form =>
            {
                form.textBoxPort.Text = "/nonexistent/port";
                // A valid file moves the failure to opening the port, whose name appears in the
                // logged message.
                form.textBoxFile1.Text = MotFile.write(MotFile.record(1, 0xE000, MotFile.data(16, 1)));
                form.buttonWrite1.PerformClick();
            }, "cannot open port");
            Assert.Contains("cannot open port /nonexistent/port", log);
        }
    }
}
