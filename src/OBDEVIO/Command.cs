/*
 * Shared byte values for the serial protocol: frame control codes, the error codes carried in WERR
 * replies, the write payload length, and the fixed startup request and reply sequences.
 */
using System;

namespace OBDEVIO
{
    static class Command
    {

        public const int CODE_STARTUP_HED = 0X21;
        public const int CODE_STX = 0x02;   //STX
        public const int CODE_ETX = 0x03;   //ETX
        public const int CODE_EOT = 0x04;
        public const int CODE_ENQ = 0x05;
        public const int CODE_ACK = 0x06;
        public const int CODE_NAK = 0x15;
        public const Byte CODE_WERR_ERASE = 0x30;
        public const Byte CODE_WERR_PROGRAM = 0x31;
        public const Byte CODE_WERR_RESV1 = 0x32;
        public const Byte CODE_WERR_RESV2 = 0x33;
        public const Byte CODE_WERR_UNDEF = 0xFF;

        public const int WRITE_DATA_LENGTH = 0x84;

        /// <summary>
        /// 133 = 'W' + four address bytes + 128 data bytes, the payload length that CommandManager2
        /// sends.
        /// </summary>
        public const int WRITE_DATA_LENGTH2 = 0x85;

        public static readonly byte[] STARTUP_PROG1 = { 0x21, 0x89, 0x01, (byte)'U', (byte)'D', (byte)'D', (byte)'D', 0x0A };

        public static readonly byte[] STARTUP_PROG2 = { 0x21, 0x89, 0x01, (byte)'U', (byte)'D', (byte)'C', (byte)'M', 0x0A };

        /// <summary>
        /// Six bytes, the length that CsSerial collects as one startup response.
        /// </summary>
        public static readonly byte[] STARTUP_RES = { 0x06, 0x89, 0x01, (byte)'U', (byte)'D', 0x0A };

        public static readonly byte[] SUM_DATA  = {(byte)'S'};

        public static readonly byte[] REV_DATA = { (byte)'R' };
    }
}
