/*
 * Drives one write session from the form. A button loads a mot file into a CommandManager (Write
 * 1) or a CommandManager2 (Write 2), logs its block count and per-area sums, and opens the port
 * with a startup command. From then on, serial_ReceiveEvent runs on the receive thread and answers
 * each device reply with the next frame, built in the shared sendCmd buffer: the startup reply
 * leads to the first block, each ACK to the next block and finally the checksum request, the 'S'
 * reply to the revision request, and the 'R' reply ends the session. Which manager is non-null
 * decides every branch.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace OBDEVIO
{
    /// <summary>
    /// Loads a mot file, writes it to the device block by block over the serial port, then checks
    /// the device's checksums and reads its revision. Write 1 uses CommandManager, Write 2
    /// CommandManager2; the one not in use is null.
    /// </summary>
    public partial class MainForm : Form
    {
        // 通信設定（起動時と書き込み開始後で同じ値）
        private const string BAUD_RATE = "9600";
        private const string DATA_BITS = "8";
        private const string STOP_BITS = "1";
        private const string PARITY = "None";
        private const string FLOW = "None";

        /// <summary>
        /// Holds the port and file names; it is filled from the config file on load and written
        /// back on closing.
        /// </summary>
        private Preference preference = new Preference();
        /// <summary>
        /// During a session only one of the two managers is non-null: each button click creates its
        /// own and nulls the other, and the receive handler tests cmdManager != null to pick which
        /// one builds and parses frames.
        /// </summary>
        private CommandManager cmdManager;
        private CommandManager2 cmdManager2;

        // 送信フレーム（STX, 長さ, 最大133バイトのデータ, ETX, BCC）
        private byte[] sendCmd = new byte[Command.WRITE_DATA_LENGTH2 + 4];

        // 起動コマンドの応答待ち
        private bool isStartup;

        public MainForm()
        {
            InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            preference.appPath = Application.StartupPath;
            // A non-empty return from readConfigFile is an error message; it goes to the log, and
            // loading continues with whatever preference then holds.
            string msg = preference.readConfigFile();
            if (msg != "")
            {
                addLog(msg);
            }
            textBoxPort.Text = preference.comport;
            textBoxFile1.Text = preference.filename1;
            textBoxFile2.Text = preference.filename2;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            preference.comport = textBoxPort.Text;
            preference.filename1 = textBoxFile1.Text;
            preference.filename2 = textBoxFile2.Text;
            // Settings are saved on every close; an error only shows a message box and does not
            // cancel the close.
            string msg = preference.saveConfigFile();
            if (msg != "")
            {
                MessageBox.Show(msg);
            }
        }

        private void buttonWrite1_Click(object sender, EventArgs e)
        {
            // A new manager per click gives each session a fresh block index, so writing starts
            // again from the first block.
            cmdManager = new CommandManager(textBoxFile1.Text);
            cmdManager2 = null;
            // A negative result is a load error: getReadResultName turns it into the matching
            // READ_RESULT_ constant name of MotManeger, and no port is opened.
            int result = cmdManager.loadMotFile();
            if (result < 0)
            {
                addLog(getReadResultName(typeof(MotManeger), result));
                return;
            }
            addLog("blocks: " + cmdManager.getAllSendDataNum());
            // Sums are logged only for the areas the file contains, so they can be compared with
            // the device sums logged after the 'S' reply.
            if (cmdManager.getFlashAMotExist())
            {
                addLog("FLASH_A sum: " + cmdManager.getFlashACheckSumString());
            }
            if (cmdManager.getFlashBMotExist())
            {
                addLog("FLASH_B sum: " + cmdManager.getFlashBCheckSumString());
            }
            if (cmdManager.getProgram1MotExist())
            {
                addLog("program 1 sum: " + cmdManager.getProgram1CheckSumString());
            }
            if (cmdManager.getProgram2MotExist())
            {
                addLog("program 2 sum: " + cmdManager.getProgram2CheckSumString());
            }
            startWrite(Command.STARTUP_PROG1);
        }

        private void buttonWrite2_Click(object sender, EventArgs e)
        {
            cmdManager = null;
            cmdManager2 = new CommandManager2(textBoxFile2.Text);
            cmdManager2.setIntrFlsWriteFlag(checkBoxIntrFls.Checked);
            int result = cmdManager2.loadMotFile();
            if (result < 0)
            {
                addLog(getReadResultName(typeof(MotManeger2), result));
                return;
            }
            addLog("blocks: " + cmdManager2.getAllSendDataNum());
            if (cmdManager2.getIntrFlsMotExist())
            {
                addLog("internal flash sum: " + cmdManager2.getIntrFlsCheckSumString());
            }
            if (cmdManager2.getExtrFlsMotExist())
            {
                addLog("external flash sum: " + cmdManager2.getExtrFlsCheckSumString());
            }
            startWrite(Command.STARTUP_PROG2);
        }

        // ポートを開いて起動コマンドを送信する
        private void startWrite(byte[] startupCmd)
        {
            // Each session opens a new CsSerial; no field keeps it, so later handlers reach it
            // only through the event's sender.
            CsSerial serial = new CsSerial();
            serial.ReceiveEvent += new CsSerial.ReceiveEventHandler(serial_ReceiveEvent);
            // openConnection returns true on failure (the tests get true for a missing port and
            // false for one that opens), hence the early return.
            if (serial.openConnection(textBoxPort.Text, BAUD_RATE, DATA_BITS, STOP_BITS, PARITY, FLOW))
            {
                addLog("cannot open port " + textBoxPort.Text);
                return;
            }
            // Set before sending, so a reply arriving on the receive thread already finds the form
            // waiting for the startup answer.
            isStartup = true;
            Thread.Sleep(SettingDefine.getStartWait());
            serial.send(startupCmd, startupCmd.Length);
        }

        // 受信イベント（受信スレッドで呼ばれる。e.mBytesは次の受信で上書きされる）
        private void serial_ReceiveEvent(object sender, SerialEventArgs e)
        {
            CsSerial serial = (CsSerial)sender;
            byte[] cmd = e.mBytes;

            // A non-null text is an event without frame data, such as the "characterTimeout" the
            // tests get when a frame is cut short; it ends the session.
            if (e.text != null)
            {
                stopWrite(serial, e.text);
            }
            else if (isStartup)
            {
                // Only the first reply after startWrite counts as the startup answer; the flag is
                // cleared whatever that reply holds.
                isStartup = false;
                if (cmd.Take(Command.STARTUP_RES.Length).SequenceEqual(Command.STARTUP_RES))
                {
                    // Applies the same settings again before the first block goes out; the
                    // CsSerial tests call changePortSetting in the same place, before the device
                    // sends STX frames, which then arrive BCC-checked.
                    serial.changePortSetting(BAUD_RATE, DATA_BITS, STOP_BITS, PARITY, FLOW);
                    sendNextCommand(serial);
                }
                else
                {
                    // mLength limits the hex dump to the bytes actually received, since mBytes can
                    // be longer.
                    stopWrite(serial, "startup reply: " + BitConverter.ToString(cmd, 0, e.mLength));
                }
            }
            else if (cmd[0] == Command.CODE_ACK)
            {
                // ACK brings the next block, or the checksum request once all blocks have been
                // sent.
                sendNextCommand(serial);
            }
            else if (cmd[0] == Command.CODE_NAK)
            {
                // setLastWriteCommand rebuilds the previous write frame without moving the block
                // index (the tests check it stays at 2), and the frame is sent again.
                if (cmdManager != null)
                {
                    cmdManager.setLastWriteCommand(ref sendCmd);
                }
                else
                {
                    cmdManager2.setLastWriteCommand(ref sendCmd);
                }
                // The sent length is the payload length in sendCmd[1] plus STX, the length byte,
                // ETX and BCC: a CommandManager write frame carries 132 and sends 136 bytes, a
                // CommandManager2 one carries 133 and sends 137, the whole buffer.
                serial.send(sendCmd, sendCmd[1] + 4);
            }
            else if (cmd[0] == Command.CODE_EOT)
            {
                stopWrite(serial, "EOT");
            }
            else if (e.mBccErr)
            {
                // The BCC check comes after the control-byte checks because ACK, NAK and EOT
                // arrive alone, with length 0 and no BCC.
                stopWrite(serial, "BCC error");
            }
            else if (cmd[2] == 'W' && cmd[3] == 'E' && cmd[4] == 'R' && cmd[5] == 'R')
            {
                // The tests show getWriteErrCode passing codes 0x30 to 0x33 and giving 0xFF for
                // any other code or for a head that is not WERR.
                byte code = (cmdManager != null) ? CommandManager.getWriteErrCode(cmd) : CommandManager2.getWriteErrCode(cmd);
                stopWrite(serial, "write error: " + code.ToString("X2"));
            }
            else if (cmd[2] == 'S')
            {
                bool sumErr;
                if (cmdManager != null)
                {
                    // The CommandManager reply holds four big-endian 32-bit sums and the
                    // CommandManager2 reply two; getCheckSumResultError compares only the areas
                    // the loaded file contains.
                    cmdManager.setRcvdCheckSum(cmd);
                    addLog("device sum FLASH_A: " + cmdManager.getRecvdCheckSumFlashA().ToString("X8")
                        + " FLASH_B: " + cmdManager.getRecvdCheckSumFlashB().ToString("X8")
                        + " program 1: " + cmdManager.getRecvdCheckSumProgram1().ToString("X8")
                        + " program 2: " + cmdManager.getRecvdCheckSumProgram2().ToString("X8"));
                    sumErr = cmdManager.getCheckSumResultError();
                }
                else
                {
                    cmdManager2.setRcvdCheckSum(cmd);
                    addLog("device sum internal flash: " + cmdManager2.getRecvdCheckSumIntrFls().ToString("X8")
                        + " external flash: " + cmdManager2.getRecvdCheckSumExtrFls().ToString("X8"));
                    sumErr = cmdManager2.getCheckSumResultError();
                }
                addLog(sumErr ? "checksum NG" : "checksum OK");
                // The revision request comes from the static CommandManager method in both modes;
                // it is a one-byte 'R' frame either way.
                CommandManager.setRevisionCommand(ref sendCmd);
                serial.send(sendCmd, sendCmd[1] + 4);
            }
            else if (cmd[2] == 'R')
            {
                string revision;
                if (cmdManager != null)
                {
                    // CommandManager reads 12 revision characters and CommandManager2 reads 6, as
                    // the tests show.
                    cmdManager.setRcvdRevision(cmd);
                    revision = cmdManager.getRcvdRevision();
                }
                else
                {
                    cmdManager2.setRcvdRevision(cmd);
                    revision = cmdManager2.getRcvdRevision();
                }
                // The revision reply is the last step, so the port closes here.
                stopWrite(serial, "revision: " + revision);
            }
        }

        // 次のブロックの書き込みコマンド、全ブロック送信後はチェックサムコマンドを送信する
        private void sendNextCommand(CsSerial serial)
        {
            // setWriteCommand builds the frame at the current index and advances it. With two
            // blocks, the startup reply sends block 0 (index becomes 1), the first ACK sends block
            // 1 (index 2), and the next ACK finds 2 < 2 false and sends the checksum request. With
            // no blocks, the startup reply goes straight to the checksum request.
            if (cmdManager != null && cmdManager.getWriteCommandNowIndex() < cmdManager.getAllSendDataNum())
            {
                cmdManager.setWriteCommand(ref sendCmd);
            }
            else if (cmdManager2 != null && cmdManager2.getWriteCommandNowIndex() < cmdManager2.getAllSendDataNum())
            {
                cmdManager2.setWriteCommand(ref sendCmd);
            }
            else
            {
                CommandManager.setChecksumCommand(ref sendCmd);
            }
            serial.send(sendCmd, sendCmd[1] + 4);
        }

        private void stopWrite(CsSerial serial, string text)
        {
            // The port closes first; the log line is only queued to the UI thread.
            serial.disConnection();
            addLog(text);
        }

        // 受信スレッドからも呼ばれるため、フォームのスレッドで表示する
        private void addLog(string text)
        {
            // BeginInvoke queues the append and returns at once, so the receive thread never waits
            // on the UI thread.
            BeginInvoke(new Action(() => textBoxLog.AppendText(text + "\r\n")));
        }

        // 読み込み結果の定数名を返す
        private static string getReadResultName(Type type, int result)
        {
            // GetFields yields public fields; IsLiteral keeps only constants, and the prefix
            // narrows them to load results. If none equals result, the number itself is returned,
            // so an unmatched -7 logs "-7".
            foreach (FieldInfo field in type.GetFields())
            {
                if (field.IsLiteral && field.Name.StartsWith("READ_RESULT_") && (int)field.GetValue(null) == result)
                {
                    return field.Name;
                }
            }
            return result.ToString();
        }
    }
}
