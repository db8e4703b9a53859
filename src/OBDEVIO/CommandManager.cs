/*
 * Builds and parses the byte frames exchanged with a device while writing the program data held by
 * the MotManeger base class. Every outgoing frame is STX, a length byte, that many payload bytes,
 * ETX and a check byte from culBcc. setWriteCommand frames one send block per call and advances,
 * while setLastWriteCommand rebuilds the block last framed. Replies are decoded into four
 * checksums, a revision string or a write error code, and the checksums are compared with the ones
 * the base class computed.
 */
using System;
using System.IO.Ports;

namespace OBDEVIO
{
    class CommandManager : MotManeger
    {
        /// <summary>
        /// Index of the next send block to frame. It only moves forward, one step per
        /// setWriteCommand call.
        /// </summary>
        private int writecmdIndex;
        /// <summary>
        /// Index of the block framed by the latest setWriteCommand call. It is set before
        /// writecmdIndex advances, so setLastWriteCommand rebuilds exactly that frame.
        /// </summary>
        private int writecmdLastIndex;

        /// <summary>
        /// Filled by setRcvdCheckSum from a device reply and compared in getCheckSumResultError.
        /// </summary>
        private uint recvdFlashASum;
        private uint recvdFlashBSum;
        private uint recvdProg1Sum;
        private uint recvdProg2Sum;

        private String revision = "";

        public CommandManager(String fpath)
            : base(fpath)
        {
            writecmdIndex = 0;
            writecmdLastIndex = 0;
        }

        ///////////////////
        //   all get     //
        ///////////////////
        public int getWriteCommandNowIndex()
        {
            return writecmdIndex;
        }

        //////////////////
        //   all set    //
        //////////////////
        public void setWriteCommand(ref byte[] cmd)
        {
            // With no send data, cmd is left unchanged and neither index moves.
            if (getAllSendDataNum() > 0)
            {
                MotManeger.SendData sendData = getSendWriteData(writecmdIndex);

                byte[] data = new byte[Command.WRITE_DATA_LENGTH];
                data[0] = 0x57;
                // Six hex digits are split into three big-endian address bytes. For example,
                // 0x01A2C0 gives "01a2c0" and the bytes 0x01, 0xA2, 0xC0.
                String temp = sendData.address.ToString("x6");
                data[1] = (byte)Int32.Parse(temp.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                data[2] = (byte)Int32.Parse(temp.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                data[3] = (byte)Int32.Parse(temp.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                // The payload is a marker byte, three address bytes and 128 data bytes.
                // WRITE_DATA_LENGTH must therefore be at least 132, or Array.Copy throws.
                Array.Copy(sendData.data, 0, data, 4, 128);

                // cmd must hold WRITE_DATA_LENGTH + 4 bytes. The length byte must be in place
                // before culBcc runs, because culBcc uses it to bound its loop.
                cmd[0] = Command.CODE_STX;
                cmd[1] = Command.WRITE_DATA_LENGTH;
                Array.Copy(data, 0, cmd, 2, Command.WRITE_DATA_LENGTH);
                cmd[Command.WRITE_DATA_LENGTH + 2] = Command.CODE_ETX;
                cmd[Command.WRITE_DATA_LENGTH + 3] = culBcc(cmd);

                writecmdLastIndex = writecmdIndex;
                writecmdIndex = writecmdIndex + 1;
            }
        }

        /// <summary>
        /// Neither index moves here, so repeated calls yield the same frame.
        /// </summary>
        public void setLastWriteCommand(ref byte[] cmd)
        {
            if (getAllSendDataNum() > 0)
            {
                MotManeger.SendData sendData = getSendWriteData(writecmdLastIndex);

                byte[] data = new byte[Command.WRITE_DATA_LENGTH];
                data[0] = 0x57;
                String temp = sendData.address.ToString("x6");
                data[1] = (byte)Int32.Parse(temp.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                data[2] = (byte)Int32.Parse(temp.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                data[3] = (byte)Int32.Parse(temp.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                Array.Copy(sendData.data, 0, data, 4, 128);

                cmd[0] = Command.CODE_STX;
                cmd[1] = Command.WRITE_DATA_LENGTH;
                Array.Copy(data, 0, cmd, 2, Command.WRITE_DATA_LENGTH);
                cmd[Command.WRITE_DATA_LENGTH + 2] = Command.CODE_ETX;
                cmd[Command.WRITE_DATA_LENGTH + 3] = culBcc(cmd);
            }
        }

        /// <summary>
        /// Decodes four big-endian 32-bit values at offsets 3, 7, 11 and 15. Multiplying by 16^6,
        /// 16^4 and 16^2 equals shifting by 24, 16 and 8 bits, so the bytes 00 01 02 03 give
        /// 0x00010203. The reply must be at least 19 bytes long.
        /// </summary>
        public void setRcvdCheckSum(byte[] cmd)
        {
            byte[] data = new byte[4] ;
            Array.Copy(cmd, 3, data, 0, 4);
            recvdFlashASum = (uint)(data[0] * Math.Pow(16.0, 6));
            recvdFlashASum += (uint)(data[1] * Math.Pow(16.0, 4));
            recvdFlashASum += (uint)(data[2] * Math.Pow(16.0, 2));
            recvdFlashASum += data[3];
            Array.Copy(cmd, 7, data, 0, 4);
            recvdFlashBSum = (uint)(data[0] * Math.Pow(16.0, 6));
            recvdFlashBSum += (uint)(data[1] * Math.Pow(16.0, 4));
            recvdFlashBSum += (uint)(data[2] * Math.Pow(16.0, 2));
            recvdFlashBSum += data[3];
            Array.Copy(cmd, 11, data, 0, 4);
            recvdProg1Sum = (uint)(data[0] * Math.Pow(16.0, 6));
            recvdProg1Sum += (uint)(data[1] * Math.Pow(16.0, 4));
            recvdProg1Sum += (uint)(data[2] * Math.Pow(16.0, 2));
            recvdProg1Sum += data[3];
            Array.Copy(cmd, 15, data, 0, 4);
            recvdProg2Sum = (uint)(data[0] * Math.Pow(16.0, 6));
            recvdProg2Sum += (uint)(data[1] * Math.Pow(16.0, 4));
            recvdProg2Sum += (uint)(data[2] * Math.Pow(16.0, 2));
            recvdProg2Sum += data[3];
        }

        public uint getRecvdCheckSumFlashA()
        {
            return recvdFlashASum;
        }

        public uint getRecvdCheckSumFlashB()
        {
            return recvdFlashBSum;
        }

        public uint getRecvdCheckSumProgram1()
        {
            return recvdProg1Sum;
        }

        public uint getRecvdCheckSumProgram2()
        {
            return recvdProg2Sum;
        }

        /// <summary>
        /// An area counts as a mismatch only when the base class has MOT data for it. An area
        /// without data is ignored, whatever sum the device returned.
        /// </summary>
        public bool getCheckSumResultError()
        {
            if( ((recvdFlashASum != getFlashACheckSum()) && getFlashAMotExist()) 
                || ((recvdFlashBSum != getFlashBCheckSum() && getFlashBMotExist() ))
                || ((recvdProg1Sum != getProgram1CheckSum() && getProgram1MotExist() )) 
                || ((recvdProg2Sum != getProgram2CheckSum() && getProgram2MotExist() )) )
            {
                return true;
            }

            return false;
        }

        public void setRcvdRevision( byte[] cmd)
        {
            // Reads 12 ASCII bytes starting at offset 3, so the reply must be at least 15 bytes
            // long.
            revision = System.Text.Encoding.ASCII.GetString( cmd, 3, 12);
        }

        public String getRcvdRevision()
        {
            return revision;
        }

        /// <summary>
        /// The payload is one 0x53 byte followed by zeros, with Command.SUM_DATA.Length as its
        /// size.
        /// </summary>
        public static void setChecksumCommand(ref byte[] cmd)
        {
            byte[] data = new byte[Command.SUM_DATA.Length];
            data[0] = 0x53;
            cmd[0] = Command.CODE_STX;
            cmd[1] = (byte)Command.SUM_DATA.Length;
            Array.Copy(data, 0, cmd, 2, Command.SUM_DATA.Length);
            cmd[Command.SUM_DATA.Length + 2] = Command.CODE_ETX;
            cmd[Command.SUM_DATA.Length + 3] = culBcc(cmd);
        }

        /// <summary>
        /// Uses the same layout as setChecksumCommand, but with a 0x52 lead byte.
        /// </summary>
        public static void setRevisionCommand(ref byte[] cmd)
        {
            byte[] data = new byte[Command.REV_DATA.Length];
            data[0] = 0x52;
            cmd[0] = Command.CODE_STX;
            cmd[1] = (byte)Command.REV_DATA.Length;
            Array.Copy(data, 0, cmd, 2, Command.REV_DATA.Length);
            cmd[Command.REV_DATA.Length + 2] = Command.CODE_ETX;
            cmd[Command.REV_DATA.Length + 3] = culBcc(cmd);
        }

        /// <summary>
        /// Returns the code at offset 6 only when the four marker bytes at offsets 2 to 5 match and
        /// the code is one of the four known ones. Otherwise it returns CODE_WERR_UNDEF.
        /// </summary>
        public static byte getWriteErrCode(byte[] cmd)
        {
            if( cmd[ 2] == 0x57 && cmd[ 3] == 0x45 && cmd[ 4] == 0x52 && cmd[ 5] == 0x52 )
                if( cmd[ 6] == Command.CODE_WERR_ERASE || cmd[ 6] == Command.CODE_WERR_PROGRAM || cmd[ 6] == Command.CODE_WERR_RESV1 || cmd[ 6] == Command.CODE_WERR_RESV2 )
                {
                    return cmd[ 6];
                }
                else
                {
                    return Command.CODE_WERR_UNDEF;
                }
            return Command.CODE_WERR_UNDEF;
        }

        public static byte culBcc(byte[] data)
        {
            byte bcc = 0;
            // XORs the bytes at indexes 1 through length + 2, which are the length byte, the
            // payload and the ETX slot, then XORs CODE_ETX once more.
            for (int j = 1; j <= data[1] + 2; j++)
            {
                bcc = (byte)(bcc ^ data[j]);
            }
            bcc = (byte)(bcc ^ Command.CODE_ETX);
            return bcc;
        }
    }
}
