/*
 * Builds outgoing serial frames for writing records, requesting checksums and reading the
 * revision, and parses the checksum, revision and write-error replies. Every frame is STX, a
 * length byte, the payload, ETX and a BCC from culBcc. setWriteCommand takes the record at
 * writecmdIndex from the MotManeger2 base and advances the index, and setLastWriteCommand rebuilds
 * the record used by the latest setWriteCommand call. setRcvdCheckSum stores received checksums,
 * and getCheckSumResultError compares them with the sums the base computed.
 */
using System;
using System.Linq;
using System.Text;

namespace OBDEVIO
{
    class CommandManager2 : MotManeger2
    {
        //---------------------------------------------------------------------------------
        //Fields
        private int writecmdIndex;      /* フレーム設定カウンタ */
        /// <summary>
        /// After a setWriteCommand that builds a frame, this equals writecmdIndex minus one; before
        /// the first such call it is 0.
        /// </summary>
        private int writecmdLastIndex;   /* フレーム設定カウンタ(最終データ用) */
        private uint recvdIntrFlsSum;    /* 受信した内蔵フラッシュのチェックサム値 */
        private uint recvdExtrFlsSum;    /* 受信した上位フラッシュのチェックサム値 */
        private string revision = "";

        //Default constructor.
        //The constructor is called when the object is created.
        public CommandManager2(string fpath)
            : base(fpath)
        {
            writecmdIndex = 0;          /* フレーム設定カウンタ */
            writecmdLastIndex = 0;      /* フレーム設定カウンタ(最終データ用) */
        }

        //---------------------------------------------------------------------------------
        //フレーム設定カウンタ取得
        public int getWriteCommandNowIndex() { return writecmdIndex; }

        //Word送信コマンド設定
        public void setWriteCommand(ref byte[] cmd)
        {
            // When the base holds no records, nothing is built and the index stays where it is.
            if (getAllSendDataNum() > 0)
            {
                MotManeger2.SendData sendData = getSendWriteData(writecmdIndex);
                // The payload is 133 bytes: 'W', four address bytes and 128 data bytes, so cmd
                // must hold at least 137 bytes once STX, length, ETX and BCC are added.
                byte[] writedata = new byte[Command.WRITE_DATA_LENGTH2];

                writedata[0] = (byte)'W';   //command
                // The x8 format gives eight hex digits, which are split into big-endian bytes;
                // 0x00012380 becomes 00 01 23 80.
                string addStr = sendData.address.ToString("x8");
                writedata[1] = (byte)Int32.Parse(addStr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[2] = (byte)Int32.Parse(addStr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[3] = (byte)Int32.Parse(addStr.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[4] = (byte)Int32.Parse(addStr.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                // sendData.data must hold at least 128 bytes, or Array.Copy throws.
                Array.Copy(sendData.data, 0, writedata, 5, 128);

                cmd[0] = Command.CODE_STX;
                cmd[1] = Command.WRITE_DATA_LENGTH2;
                Array.Copy(writedata, 0, cmd, 2, Command.WRITE_DATA_LENGTH2);
                cmd[Command.WRITE_DATA_LENGTH2 + 2] = Command.CODE_ETX;
                // culBcc reads cmd[1], so STX, length, payload and ETX must already be in place.
                cmd[Command.WRITE_DATA_LENGTH2 + 3] = culBcc(cmd);
                // Remembers the index just used before advancing, so setLastWriteCommand can
                // rebuild this same frame.
                writecmdLastIndex = writecmdIndex;
                writecmdIndex++;
            }
        }

        //Word送信最終コマンド設定
        public void setLastWriteCommand(ref byte[] cmd)
        {
            if (getAllSendDataNum() > 0)
            {
                // Uses writecmdLastIndex and leaves both indices unchanged.
                MotManeger2.SendData sendData = getSendWriteData(writecmdLastIndex);
                byte[] writedata = new byte[Command.WRITE_DATA_LENGTH2];

                writedata[0] = (byte)'W';   //command
                string addStr = sendData.address.ToString("x8");
                writedata[1] = (byte)Int32.Parse(addStr.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[2] = (byte)Int32.Parse(addStr.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[3] = (byte)Int32.Parse(addStr.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                writedata[4] = (byte)Int32.Parse(addStr.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                Array.Copy(sendData.data, 0, writedata, 5, 128);

                cmd[0] = Command.CODE_STX;
                cmd[1] = Command.WRITE_DATA_LENGTH2;
                Array.Copy(writedata, 0, cmd, 2, Command.WRITE_DATA_LENGTH2);
                cmd[Command.WRITE_DATA_LENGTH2 + 2] = Command.CODE_ETX;
                cmd[Command.WRITE_DATA_LENGTH2 + 3] = culBcc(cmd);
            }
        }

       //チェックサムを設定
        public void setRcvdCheckSum(byte[] cmd)
        {
            byte[] tmpByte = new byte[4];
            Array.Copy(cmd, 3, tmpByte, 0, 4);
            // Bytes 3 to 6 form a big-endian 32-bit value (16^6 = 2^24), so 00 12 34 56 gives
            // 0x00123456; bytes 7 to 10 give the second sum the same way.
            recvdIntrFlsSum = (uint)(tmpByte[0] * Math.Pow(16, 6));
            recvdIntrFlsSum = recvdIntrFlsSum + (uint)(tmpByte[1] * Math.Pow(16, 4));
            recvdIntrFlsSum = recvdIntrFlsSum + (uint)(tmpByte[2] * Math.Pow(16, 2));
            recvdIntrFlsSum = recvdIntrFlsSum + tmpByte[3];

            Array.Copy(cmd, 7, tmpByte, 0, 4);
            recvdExtrFlsSum = (uint)(tmpByte[0] * Math.Pow(16, 6));
            recvdExtrFlsSum = recvdExtrFlsSum + (uint)(tmpByte[1] * Math.Pow(16, 4));
            recvdExtrFlsSum = recvdExtrFlsSum + (uint)(tmpByte[2] * Math.Pow(16, 2));
            recvdExtrFlsSum = recvdExtrFlsSum + tmpByte[3];
        }
        //受信内蔵フラッシュチェックサムを取得
        public uint getRecvdCheckSumIntrFls() { return recvdIntrFlsSum; }
        //受信上位フラッシュチェックサムを取得
        public uint getRecvdCheckSumExtrFls() { return recvdExtrFlsSum; }

        public bool getCheckSumResultError()
        {
            // A sum is checked only when the base reports that the matching image exists, so a
            // region without data never fails.
            if ((recvdIntrFlsSum != getIntrFlsCheckSum()) && (getIntrFlsMotExist())) return true;
            if ((recvdExtrFlsSum != getExtrFlsCheckSum()) && (getExtrFlsMotExist())) return true;
            return false;
        }

        public void setRcvdRevision(byte[] cmd)
        {
            // Takes six ASCII characters from offset 3, so cmd must hold at least 9 bytes.
            revision = Encoding.ASCII.GetString(cmd, 3, 6);
        }
        public string getRcvdRevision() { return revision; }

        //Set checksum obtainment command
        public static void setChecksumCommand(ref byte[] cmd)
        {
            byte[] cmdData = new byte[Command.SUM_DATA.Length];
            // The payload is one byte, 'S', because cmdData has the length of SUM_DATA; cmd
            // must be at least 5 bytes long.
            cmdData[0] = (byte)'S';

            cmd[0] = Command.CODE_STX;
            cmd[1] = (byte)Command.SUM_DATA.Length;
            Array.Copy(cmdData, 0, cmd, 2, Command.SUM_DATA.Length);
            cmd[Command.SUM_DATA.Length + 2] = Command.CODE_ETX;
            // For 'S' the frame is 02 01 53 03, and culBcc gives 0x01^0x53 = 0x52.
            cmd[Command.SUM_DATA.Length + 3] = culBcc(cmd);
        }

        //Set revison check command
        public static void setRevisionCommand(ref byte[] cmd)
        {
            byte[] cmdData = new byte[Command.REV_DATA.Length];
            // Same frame as setChecksumCommand but with 'R': 02 01 52 03, with BCC 0x01^0x52 =
            // 0x53.
            cmdData[0] = (byte)'R';

            cmd[0] = Command.CODE_STX;
            cmd[1] = (byte)Command.REV_DATA.Length;
            Array.Copy(cmdData, 0, cmd, 2, Command.REV_DATA.Length);
            cmd[Command.REV_DATA.Length + 2] = Command.CODE_ETX;
            cmd[Command.REV_DATA.Length + 3] = culBcc(cmd);
        }

        //---------------------------------------------------------------------------------
        //Methods

        /************************************************
        *  WriteErrtをしてしたときに返ってくるエラーコードについて
        *  ERROR　OKフラグが立っていないとき (設定値;51)
        *  ERASE　PAGE　Flash　Memoryの消去にて失敗したとき (設定値：48)
        *  Program　Writeにて失敗した時 (設定値：49)
        * 
        */

        /// <summary>
        /// 受信データから書き込みエラーコードを取得する。
        /// </summary>
        /// <param name="cmd"> 受信データ</param>
        /// <returns></returns>
        public static byte getWriteErrCode(byte[] cmd)
        {

            byte[] wErrcodeL = new byte[4];
            byte[] wErrcodeR = new byte[4] { (byte)'W', (byte)'E', (byte)'R', (byte)'R' };

            // Bytes 2 to 5 must spell WERR; the code at index 6 is returned when it is 0x30 to
            // 0x33, and otherwise 0xFF, which is also returned when the marker differs.
            Array.Copy(cmd, 2, wErrcodeL, 0, 4);
            //本来はデータ長から逐一判定しエラーチェックを行うらしいが、適切な値が表示されないため、今回は省略した。

            if (wErrcodeL.SequenceEqual(wErrcodeR))
            {
                if (cmd[6] == Command.CODE_WERR_ERASE || cmd[6] == Command.CODE_WERR_PROGRAM
                    || cmd[6] == Command.CODE_WERR_RESV1 || cmd[6] == Command.CODE_WERR_RESV2)
                {
                    return cmd[6];
                }
                else
                {
                    return Command.CODE_WERR_UNDEF;
                }
            }
            return Command.CODE_WERR_UNDEF;

        }
        //引数(byte[])に対してBCCを計算し、返す
        public static byte culBcc(byte[] data)
        {
            byte bcc = 0;
            // XORs indices 1 to N+2, where N is data[1]; index N+2 holds ETX in every frame built
            // here, so the final XOR with ETX cancels it and the result is the XOR of the length
            // byte and the payload.
            for (int i = 1; i <= data[1] + 2; i++)
            {
                bcc ^= data[i];
            }
            bcc ^= Command.CODE_ETX;
            return bcc;
        }

        //---------------------------------------------------------------------------------
    }
}
