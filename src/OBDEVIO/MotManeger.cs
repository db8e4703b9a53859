/*
 * Reads a Motorola S-record text file into four memory images, each filled with 0xFF, and cuts
 * them into 128-byte SendData blocks for firmware writing. The images are two 4 KiB flash areas at
 * 0xE000 and 0xF000 and two program areas at 0xC0000 and 0x10000. Callers must run loadMotFile
 * first. It resets all state through initField, then passes each line through readMotLine, which
 * checks the byte count, checksum, record type and address range and copies the data. On success
 * it runs makeSendData, which builds the block lists and the per-area sums. After that,
 * getAllSendDataNum and getSendWriteData expose the blocks as one sequence in the order flash A,
 * flash B, program 1, program 2, and the per-area getters expose presence flags and sums.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace OBDEVIO
{
    public class MotManeger
    {
        // 戻り値の定義
        public const int READ_RESULT_NORMAL = 0;
        /// <summary>
        /// Every error code is negative, while the record helpers return nonnegative values on
        /// success (a record type, byte count, address or data length), so the parse tests result
        /// &lt; 0 rather than comparing with READ_RESULT_NORMAL.
        /// </summary>
        public const int READ_RESULT_FILEOPERR = -1;
        public const int READ_RESULT_STYEPEERR = -2;
        public const int READ_RESULT_BCERR = -3;
        public const int READ_RESULT_SUMERR = -4;
        public const int READ_RESULT_DATAERR = -5;
        public const int READ_RESULT_ADDRESSERR = -6;
        public const int READ_RESULT_NONESENDDATAERR = -7;
        public const int READ_RESULT_KAUTYOUSIERR = -8;

        // FLASH_A の定義
        private const int FLASH_A_START_ADDRESS = 0xe000;
        /// <summary>
        /// The end is inclusive: 0xE000 + 0x1000 - 1 = 0xEFFF, and checkAddressArea and
        /// copyLinetoDataField compare against it with &lt;=.
        /// </summary>
        private const int FLASH_A_END_ADDRESS = 0xefff;
        private const int FLASH_A_SIZE = 0x1000;

        // FLASH_B の定義
        private const int FLASH_B_START_ADDRESS = 0xf000;
        /// <summary>
        /// The end is inclusive: 0xF000 + 0x1000 - 1 = 0xFFFF, so flash A and flash B together fill
        /// 0xE000..0xFFFF with no gap.
        /// </summary>
        private const int FLASH_B_END_ADDRESS = 0xffff;
        private const int FLASH_B_SIZE = 0x1000;

        // プログラム１の定義
        private const int PROG_1_START_ADDRESS = 0xc0000;
        /// <summary>
        /// 0xC0000 + 0x40000 - 1 = 0xFFFFF. This area and program 2 lie above 0xFFFF, so only S2
        /// records, with their 24-bit addresses, can reach them; a 16-bit S1 address can reach only
        /// the two flash areas.
        /// </summary>
        private const int PROG_1_END_ADDRESS = 0xfffff;
        private const int PROG_1_SIZE = 0x40000;

        // プログラム２の定義
        private const int PROG_2_START_ADDRESS = 0x10000;
        /// <summary>
        /// 0x10000 + 0x4000 - 1 = 0x13FFF.
        /// </summary>
        private const int PROG_2_END_ADDRESS = 0x13fff;
        private const int PROG_2_SIZE = 0x4000;

        // 書き込み単位
        private const int WRITE_DATA_SIZE = 128;

        // フィールドのチェックサム
        private uint flashA_sum;
        /// <summary>
        /// These are unsigned sums of every byte of an image, added up by makeSendData. The
        /// largest, program 1, can reach at most 0x40000 * 255 = 66,846,720, which fits in uint
        /// without wrapping.
        /// </summary>
        private uint flashB_sum;
        private uint prog1_sum;
        private uint prog2_sum;

        // 送信データ配列
        private ArrayList flashA_sendDataList;
        /// <summary>
        /// Each area has its own list of SendData blocks. initField creates them empty and
        /// makeSendData fills them; they stay null until loadMotFile runs, so getSendWriteData and
        /// getAllSendDataNum need that call first.
        /// </summary>
        private ArrayList flashB_sendDataList;
        private ArrayList prog1_sendDataList;
        private ArrayList prog2_sendDataList;

        // データ領域
        private byte[] flashA_field = new byte[FLASH_A_SIZE];	// FLASH_Aの最大バイト数
        /// <summary>
        /// Each image is indexed by address minus its area start. initField refills the images with
        /// 0xFF, so any byte no record writes reads as 0xFF, which makeSendData treats as blank.
        /// </summary>
        private byte[] flashB_field = new byte[FLASH_B_SIZE];	// FLASH_Bの最大バイト数
        private byte[] prog1_field = new byte[PROG_1_SIZE];	// プログラム1の最大バイト数
        private byte[] prog2_field = new byte[PROG_2_SIZE];	// プログラム2の最大バイト数

        // 各部品にプログラムがあるかどうか
        private bool flashA_motExist;
        /// <summary>
        /// copyLinetoDataField sets these flags when any S1/S2 record lands in the area, even one
        /// with zero data bytes. For the two flash areas a set flag makes makeSendData send every
        /// block of the area.
        /// </summary>
        private bool flashB_motExist;
        private bool prog1_motExist;
        private bool prog2_motExist;

        private String filepath;	// モトファイルのパス

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="fpath"></param>
        public MotManeger(string fpath)
        {
            // The constructor only stores the path and opens nothing. A missing or unreadable file
            // therefore surfaces later, as READ_RESULT_FILEOPERR from loadMotFile.
            this.filepath = fpath;
        }

        #region 送信データ取得処理

        /// <summary>
        /// 送信データを指定したリストの指定した位置から取得する
        /// </summary>
        /// <param name="index">リストのインデックス</param>
        /// <returns>送信データ</returns>
        public SendData getSendWriteData(int index)
        {
            // The combined list is rebuilt on every call by appending the four area lists in the
            // order flash A, flash B, program 1, program 2. Index 0 is therefore the first flash A
            // block, and valid indexes run from 0 to getAllSendDataNum() - 1; the ArrayList
            // indexer throws outside that range. Before loadMotFile the area lists are null and
            // AddRange throws.
            ArrayList sendWriteDataList = new ArrayList();

            sendWriteDataList.AddRange(this.flashA_sendDataList);
            sendWriteDataList.AddRange(this.flashB_sendDataList);
            sendWriteDataList.AddRange(this.prog1_sendDataList);
            sendWriteDataList.AddRange(this.prog2_sendDataList);

            return (SendData)sendWriteDataList[index];
        }

        /// <summary>
        /// 送信可能なデータの総数を取得する
        /// </summary>
        /// <returns>送信データの総数</returns>
        public int getAllSendDataNum()
        {
            // The total equals the length of the list getSendWriteData builds. loadMotFile turns a
            // total of 0 into READ_RESULT_NONESENDDATAERR.
            int num = 0;

            num += this.flashA_sendDataList.Count;
            num += this.flashB_sendDataList.Count;
            num += this.prog1_sendDataList.Count;
            num += this.prog2_sendDataList.Count;

            return num;
        }
        #endregion

        #region フィールドの初期化

        /// <summary>
        /// フラッシュROMがあるかどうかと、チェックサム、フラッシュデータを初期化する
        /// </summary>
        private void initField()
        {
            // This resets everything loadMotFile fills, so a second load on the same instance
            // starts from blank images rather than merging with the previous file.
            this.flashA_sum = 0;
            this.flashB_sum = 0;
            this.prog1_sum = 0;
            this.prog2_sum = 0;

            this.flashA_motExist = false;
            this.flashB_motExist = false;
            this.prog1_motExist = false;
            this.prog2_motExist = false;

            this.flashA_sendDataList = new ArrayList();
            this.flashB_sendDataList = new ArrayList();
            this.prog1_sendDataList = new ArrayList();
            this.prog2_sendDataList = new ArrayList();

            // 0xFF marks a byte no record has written. Such bytes still count toward the sums in
            // makeSendData, but program blocks made only of 0xFF are not sent.
            for (int i = 0; i < FLASH_A_SIZE; i++)
            {
                this.flashA_field[i] = 0xff;
            }
            for (int i = 0; i < FLASH_B_SIZE; i++)
            {
                this.flashB_field[i] = 0xff;
            }
            for (int i = 0; i < PROG_1_SIZE; i++)
            {
                this.prog1_field[i] = 0xff;
            }
            for (int i = 0; i < PROG_2_SIZE; i++)
            {
                this.prog2_field[i] = 0xff;
            }
        }

        #endregion
        #region　読み込みルーチン

        /// <summary>
        /// motファイルからField配列にデータを読み込む。
        /// </summary>
        /// <returns>0:エラーなし それ以外はエラー</returns>
        public int loadMotFile()
        {
            // The result starts as READ_RESULT_NORMAL. An empty file therefore skips the loop,
            // reaches makeSendData with blank images, finds no blocks and ends as
            // READ_RESULT_NONESENDDATAERR.
            int result = READ_RESULT_NORMAL;
            StreamReader sr = null;
            string line;

            try
            {
                // initField runs inside the try and before the file is opened, so even a failed
                // open leaves empty lists and zero sums instead of data from an earlier load.
                this.initField();	//フィールドを初期化

                sr = new StreamReader(filepath, Encoding.GetEncoding("ASCII"));	//mot読み込みモード

                // ReadLine drops the line terminator, so readLineBc's exact length check works the
                // same for CR/LF and LF line endings.
                while (sr.Peek() > -1)	//終わりまで読み込んだかどうか
                {
                    line = sr.ReadLine();
                    // On success the value is that line's own result: 0 for a record without data,
                    // such as S0 or S9, or the data byte count for an S1/S2 line. The value after
                    // the last line becomes the method's return value.
                    result = this.readMotLine(line);

                    // The first bad line stops reading. makeSendData is then skipped, so the lists
                    // stay empty and the sums stay 0.
                    if (result < 0)
                    {
                        break;
                    }
                }

                if (result >= 0)
                {
                    // Blocks and sums are built only after the whole file has been read, so a
                    // later record can still overwrite bytes of an earlier one before any block is
                    // cut.
                    this.makeSendData();

                    if (this.getAllSendDataNum() <= 0)
                    {
                        // 送信できるデータがひとつもない
                        result = READ_RESULT_NONESENDDATAERR;
                    }
                }
            }
            catch
            {
                // Every exception lands here, not only a failed open. For example, Substring
                // throws for a line shorter than four characters, an empty line included, and that
                // line is reported as READ_RESULT_FILEOPERR.
                result = READ_RESULT_FILEOPERR;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// motファイルの1行の情報をFieldにコピーする
        /// </summary>
        /// <param name="line">motファイルの1行</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int readMotLine(string line)
        {
            // The checks run in a fixed order. readLineBc first proves the line is exactly 4 + 2 *
            // bc characters long, which lets checkLineSum and the later Substring calls index into
            // the line without running past its end. Only then are the type, address and data
            // read.
            int result = READ_RESULT_NORMAL;
            int stype = READ_RESULT_STYEPEERR;
            int bc = READ_RESULT_BCERR;
            int address = READ_RESULT_ADDRESSERR;
            int data = READ_RESULT_DATAERR;
            byte[] bline = null;

            // ByteCountを取得する
            result = this.readLineBc(line);
            // ByteCount情報を取ることが出来たらValidもチェックする
            if (result >= 0)
            {
                bc = result;
                result = this.checkLineSum(line, bc);
            }

            // SType情報を取得する
            if (result >= 0)
            {
                // The record type is read only after the checksum passes, so a record of any type,
                // even one that is later skipped, must carry a valid checksum.
                result = this.readLineStype(line);
            }

            // Addressを取得する
            if (result >= 0)
            {
                stype = result;

                // Only S1 (16-bit address) and S2 (24-bit address) records carry data into the
                // images. Every other type that passed the checks, S0, S3, S5 or S9 among them, is
                // skipped and counts as success.
                if (stype == 1 || stype == 2)
                {
                    result = this.readLineAddress(line, stype, bc);
                    // アドレスを取得できたらデータを取得し、データ領域にコピーする
                    if (result >= 0)
                    {
                        address = result;
                        // On success copyLinetoByte returns the data length and fills bline
                        // through the ref parameter.
                        result = this.copyLinetoByte(line, stype, bc, ref bline, address);

                        if (result >= 0)
                        {
                            data = result;

                            // This runs only after checkAddressArea has confirmed that the span
                            // from address to address + data - 1 lies inside one area, so the copy
                            // stays inside that area's array.
                            this.copyLinetoDataField(bline, address, data);
                        }
                    }
                }
                else
                {
                    result = READ_RESULT_NORMAL;
                }
            }

            return result;
        }

        #region サブルーチン

        /// <summary>
        /// motファイルの1行のStype情報を返却する
        /// </summary>
        /// <param name="line">1行分の文字列</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int readLineStype(string line)
        {
            int stype = READ_RESULT_STYEPEERR;

            // A line that does not start with 'S' is rejected here. Its checksum has already been
            // checked at this point.
            string s = line.Substring(0, 1);
            if (s != "S")
            {
                return READ_RESULT_STYEPEERR;
            }

            s = line.Substring(1, 1);
            try
            {
                // int.Parse on the single character after 'S' succeeds only for a digit, so the
                // returned type is 0 through 9.
                stype = int.Parse(s);
            }
            catch
            {
                return READ_RESULT_STYEPEERR;
            }

            if ((stype < 0) || (stype > 9))
            {
                stype = READ_RESULT_STYEPEERR;
            }

            return stype;
        }

        /// <summary>
        /// motファイルの1行のByteCount情報を取得する
        /// </summary>
        /// <param name="line">1行分の文字列</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int readLineBc(string line)
        {
            int result = READ_RESULT_BCERR;
            string s;
            int length;
            int bytecount;

            s = line.Substring(2, 2);

            try
            {
                // Characters 2 and 3 hold the byte count in hex. A non-hex pair makes int.Parse
                // throw, which returns READ_RESULT_BCERR.
                bytecount = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return READ_RESULT_BCERR;
            }

            // The count covers the address, data and checksum bytes, each taking two characters.
            // Example: "S1030000FC" has count 0x03, so length = 3 * 2 + 2 = 8, and the line must
            // be 8 + 2 = 10 characters; it is, so 3 is returned.
            length = bytecount * 2 + 2;
            // 先頭の[S][タイプ]の2文字を足した長さと比較する
            if (line.Length == length + 2)
            {
                result = bytecount;
            }
            else
            {
                result = READ_RESULT_BCERR;
            }

            return result;
        }

        /// <summary>
        /// motファイルの1行のAddress情報を返却する
        /// </summary>
        /// <param name="line">1行の文字列</param>
        /// <param name="stype">motファイルのS　タイプ</param>
        /// <param name="bc">ByteCount情報</param>
        /// <returns>アドレス　エラーの時は負の値</returns>
        private int readLineAddress(string line, int stype, int bc)
        {
            // The address is returned only when checkAddressArea accepts the whole data span;
            // otherwise the result is READ_RESULT_ADDRESSERR.
            int result = READ_RESULT_ADDRESSERR;
            int datasize = 0;
            string s;
            int address = 0;

            switch (stype)
            {
                // 2バイトの場合
                case 1:
                    try
                    {
                        // For S1 the address is the four hex digits after the count. The data
                        // length is bc minus 2 address bytes and 1 checksum byte, so bc = 0x13 =
                        // 19 holds 16 data bytes.
                        s = line.Substring(4, 4);
                        address = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch
                    {
                        return READ_RESULT_ADDRESSERR;
                    }
                    datasize = bc - 3;
                    result = this.checkAddressArea(address, datasize);
                    break;
                // 3バイトの場合
                case 2:
                    try
                    {
                        // For S2 the address is six hex digits, and the data length is bc - 4 (3
                        // address bytes plus 1 checksum byte).
                        s = line.Substring(4, 6);
                        address = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch
                    {
                        return READ_RESULT_ADDRESSERR;
                    }
                    datasize = bc - 4;
                    result = this.checkAddressArea(address, datasize);
                    break;
                // その他の場合
                default:
                    result = READ_RESULT_NORMAL;
                    break;
            }

            // アドレスの範囲内であればアドレスを返却する
            if (result == READ_RESULT_NORMAL)
            {
                result = address;
            }
            else
            {
                result = READ_RESULT_ADDRESSERR;
            }

            return result;
        }

        /// <summary>
        /// 記録するデータのアドレスが値が正しいかどうかを判定する
        /// </summary>
        /// <param name="address">アドレス</param>
        /// <param name="datasize">記録するデータのサイズ</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int checkAddressArea(int address, int datasize)
        {
            // The start address picks the area, and the last byte, address + datasize - 1, must
            // not pass that area's end, so a record cannot spill into the next area. Example: a
            // record at 0xEFF8 with 16 bytes ends at 0xF007, past 0xEFFF, and is rejected even
            // though 0xF000 belongs to flash B. A start outside all four areas is rejected as
            // well.
            int result = READ_RESULT_ADDRESSERR;

            if ((address >= FLASH_A_START_ADDRESS) && (address <= FLASH_A_END_ADDRESS))
            {
                if (address + datasize - 1 <= FLASH_A_END_ADDRESS)
                {
                    result = READ_RESULT_NORMAL;
                }
                else
                {
                    result = READ_RESULT_ADDRESSERR;
                }
                
            }
            else if ((address >= FLASH_B_START_ADDRESS) && (address <= FLASH_B_END_ADDRESS))
            {
                if (address + datasize - 1 <= FLASH_B_END_ADDRESS)
                {
                    result = READ_RESULT_NORMAL;
                }
                else
                {
                    result = READ_RESULT_ADDRESSERR;
                }
            }
            else if ((address >= PROG_1_START_ADDRESS) && (address <= PROG_1_END_ADDRESS))
            {
                if (address + datasize - 1 <= PROG_1_END_ADDRESS)
                {
                    result = READ_RESULT_NORMAL;
                }
                else
                {
                    result = READ_RESULT_ADDRESSERR;
                }
            }
            else if ((address >= PROG_2_START_ADDRESS) && (address <= PROG_2_END_ADDRESS))
            {
                if (address + datasize - 1 <= PROG_2_END_ADDRESS)
                {
                    result = READ_RESULT_NORMAL;
                }
                else
                {
                    result = READ_RESULT_ADDRESSERR;
                }
            }
            else
            {
                result = READ_RESULT_ADDRESSERR;
            }

            return result;
        }

        /// <summary>
        /// 読み込んだ1行の整合性チェック
        /// </summary>
        /// <param name="line">1行の文字列</param>
        /// <param name="bc">ByteCount情報</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int checkLineSum(string line, int bc)
        {
            int result = READ_RESULT_SUMERR;
            int i;
            string s;

            byte sum = 0x00;
            byte Comparsum = 0x00;

            // The loop adds bc bytes: the count byte at characters 2..3 (i = 0), then the address
            // and data bytes up to character 2 * bc + 1. The byte sum wraps modulo 256, and its
            // ones' complement must equal the final checksum byte. Example: "S1030000FC" gives 03
            // + 00 + 00 = 03, and ~03 = FC matches.
            for (i = 0; i < bc; i++)
            { 
                s = line.Substring((i + 1) * 2, 2);

                try
                {
                    sum += (byte)int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    return READ_RESULT_SUMERR;
                }
            }

            sum = (byte)(~sum);

            // After the loop i equals bc, so this reads characters 2 * bc + 2 and 2 * bc + 3,
            // which are the last two of a line whose length readLineBc fixed at 2 * bc + 4.
            s = line.Substring((i + 1) * 2, 2);

            try
            {
                Comparsum = (byte)int.Parse(s, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return READ_RESULT_SUMERR;
            }

            if (Comparsum == sum)
            {
                result = READ_RESULT_NORMAL;
            }
            else
            {
                result = READ_RESULT_SUMERR;
            }

            return result;
        }

        /// <summary>
        /// 1行の文字列からデータを格納したバイト配列を作る
        /// </summary>
        /// <param name="line">1行の文字列</param>
        /// <param name="stype">motファイルのS　タイプ</param>
        /// <param name="bc">ByteCount情報</param>
        /// <param name="bline">データのバイト配列を格納する変数の参照</param>
        /// <param name="address">データ記録先アドレス</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int copyLinetoByte(string line, int stype, int bc, ref byte[] bline, int address)
        {
            // Record byte k sits at characters 2k..2k + 1, where byte 1 is the count and the
            // address bytes follow. S1 data therefore starts at byte 4 and S2 data at byte 5, and
            // both run up to byte bc, just before the checksum. The returned length matches the
            // one readLineAddress used for its range check.
            int result = READ_RESULT_DATAERR;
            int datasize = 0;
            int i, di;
            string s;

            switch (stype)
            {
                // 2バイトの場合
                case 1:
                    // Example: bc = 7 copies bytes 4 through 7, which is 7 - 3 = 4 data bytes. bc
                    // = 3 gives an empty array and a return of 0, which readMotLine still passes
                    // to copyLinetoDataField.
                    datasize = bc - 3;

                    bline = new byte[datasize];
                    di = 0;
                    for (i = 4; i < (bc + 1); i++)
                    {
                        s = line.Substring(i * 2, 2);
                        try
                        {
                            bline[di] = (byte)int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                        }
                        catch
                        {
                            return READ_RESULT_DATAERR;
                        }
                        di++;
                    }
                    result = datasize;

                    break;
                // 3バイトの場合
                case 2:
                    // For S2, bc = 8 copies bytes 5 through 8, which is 8 - 4 = 4 data bytes.
                    bline = new byte[bc - 4];
                    datasize = bc - 4;
                    di = 0;
                    for (i = 5; i < (bc + 1); i++)
                    {
                        s = line.Substring(i * 2, 2);
                        try
                        {
                            bline[di] = (byte)int.Parse(s, System.Globalization.NumberStyles.HexNumber);
                        }
                        catch
                        {
                            return READ_RESULT_DATAERR;
                        }
                        di++;
                    }
                    result = datasize;

                    break;
                // その他の場合
                default:
                    result = READ_RESULT_DATAERR;
                    break;
            }

            return result;
        }

        /// <summary>
        /// 1行分のデータをフィールドにコピーする
        /// </summary>
        /// <param name="bline"></param>
        /// <param name="address"></param>
        /// <param name="datasize"></param>
        private void copyLinetoDataField(byte[] bline, int address, int datasize)
        {
            // The area is chosen by the start address alone, as in checkAddressArea, and the
            // offset is the address minus that area's start. Example: 0xE180 goes to
            // flashA_field[0x180]. A later record overwrites earlier bytes at the same addresses.
            // The area's flag is set even when the copy is zero bytes long.
            if ((address >= FLASH_A_START_ADDRESS) && (address <= FLASH_A_END_ADDRESS))
            {
                Array.Copy(bline, 0, this.flashA_field, (address - FLASH_A_START_ADDRESS), datasize);
                this.flashA_motExist = true;
            }
            else if ((address >= FLASH_B_START_ADDRESS) && (address <= FLASH_B_END_ADDRESS))
            {
                Array.Copy(bline, 0, this.flashB_field, (address - FLASH_B_START_ADDRESS), datasize);
                this.flashB_motExist = true;
            }
            else if ((address >= PROG_1_START_ADDRESS) && (address <= PROG_1_END_ADDRESS))
            {
                Array.Copy(bline, 0, this.prog1_field, (address - PROG_1_START_ADDRESS), datasize);
                this.prog1_motExist = true;
            }
            else if ((address >= PROG_2_START_ADDRESS) && (address <= PROG_2_END_ADDRESS))
            {
                Array.Copy(bline, 0, this.prog2_field, (address - PROG_2_START_ADDRESS), datasize);

                this.prog2_motExist = true;
            }
        }
        #endregion
        #endregion

        #region 送信データ作成ルーチン

        /// <summary>
        /// フィールドのデータを128バイトごとに送信データ配列に格納する
        /// </summary>
        private void makeSendData()
        {
            // フィールドのデータを分割する(128バイト毎)
            //FlashA
            for (int i = 0; i < (FLASH_A_SIZE / WRITE_DATA_SIZE); i++)
            {
                // Flash A splits into 0x1000 / 128 = 32 blocks. A flash block is kept when it
                // holds any byte other than 0xFF or when any record landed in the area, so a file
                // that touches flash A sends all 32 blocks, blank ones included.
                bool WriteData = false;	// 送信可能なデータがあるかどうか判定

                SendData data = new SendData();
                data.data = new byte[WRITE_DATA_SIZE];

                // 128バイトの文だけデータを取る
                for (int l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    int index = (i * WRITE_DATA_SIZE) + l;

                    data.data[l] = this.flashA_field[index];

                    // The sum takes every byte of the image, whether or not its block is sent. An
                    // untouched flash A sums to 4096 * 255 = 0xFF000.
                    this.flashA_sum += this.flashA_field[index];

                    //送信可能なデータがあるかどうか判定
                    if (this.flashA_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //プログラム有無と255でないかどうか
                if ((WriteData == true) || (this.flashA_motExist == true))
                {
                    // Block i starts at the area start plus i * 128; for example, block 3 of flash
                    // A starts at 0xE180.
                    data.address = FLASH_A_START_ADDRESS + (i * WRITE_DATA_SIZE);	//送信地アドレス
                    this.flashA_sendDataList.Add(data);							//送信データリストに格納
                }
            }

            //FlashB
            for (int i = 0; i < (FLASH_B_SIZE / WRITE_DATA_SIZE); i++)
            {
                // Flash B follows the flash A rule: 32 blocks from 0xF000, all of them sent once
                // any record landed in flash B.
                bool WriteData = false;	// 送信可能なデータがあるかどうか判定

                SendData data = new SendData();
                data.data = new byte[WRITE_DATA_SIZE];

                // 128バイトの文だけデータを取る
                for (int l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    int index = (i * WRITE_DATA_SIZE) + l;

                    this.flashB_sum += this.flashB_field[index];

                    data.data[l] = this.flashB_field[index];

                    //送信可能なデータがあるかどうか判定
                    if (this.flashB_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //送信可能かどうかとプログラム存在の有無を判定
                if ((WriteData == true) || (this.flashB_motExist == true))
                {
                    data.address = FLASH_B_START_ADDRESS + (i * WRITE_DATA_SIZE);	//送信地アドレス
                    this.flashB_sendDataList.Add(data);							            //送信データリストに格納
                }
            }

            //prog1
            for (int i = 0; i < (PROG_1_SIZE / WRITE_DATA_SIZE); i++)
            {
                // Program 1 splits into 0x40000 / 128 = 2048 blocks. Unlike the flash areas, only
                // blocks with at least one byte other than 0xFF are sent, so gaps in the program
                // image produce no blocks.
                bool WriteData = false;	// 送信可能なデータがあるかどうか判定

                SendData data = new SendData();
                data.data = new byte[WRITE_DATA_SIZE];

                // 128バイトの文だけデータを取る
                for (int l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    int index = (i * WRITE_DATA_SIZE) + l;

                    // The sum still covers every byte, sent or not. An untouched program 1 sums to
                    // 0x40000 * 255 = 0x3FC0000.
                    this.prog1_sum += this.prog1_field[index];

                    data.data[l] = this.prog1_field[index];

                    //送信可能なデータがあるかどうか判定
                    if (this.prog1_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //送信可能かどうかを判定
                if (WriteData == true)
                {
                    data.address = PROG_1_START_ADDRESS + (i * WRITE_DATA_SIZE);	//送信地アドレス
                    this.prog1_sendDataList.Add(data);							            //送信データリストに格納
                }
            }

            //prog2
            for (int i = 0; i < (PROG_2_SIZE / WRITE_DATA_SIZE); i++)
            {
                // Program 2 splits into 0x4000 / 128 = 128 blocks under the same rule as program
                // 1.
                bool WriteData = false;	// 送信可能なデータがあるかどうか判定

                SendData data = new SendData();
                data.data = new byte[WRITE_DATA_SIZE];

                // 128バイトの文だけデータを取る
                for (int l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    int index = (i * WRITE_DATA_SIZE) + l;

                    this.prog2_sum += this.prog2_field[index];

                    data.data[l] = this.prog2_field[index];

                    //送信可能なデータがあるかどうか判定
                    if (this.prog2_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //送信可能かどうかを判定
                if (WriteData == true)
                {
                    data.address = PROG_2_START_ADDRESS + (i * WRITE_DATA_SIZE);	//送信地アドレス
                    this.prog2_sendDataList.Add(data);							            //送信データリストに格納
                }
            }

        }
        #endregion

        #region FlashA

        /// <summary>
        /// プログラム有無の取得
        /// </summary>
        /// <returns>プログラムがあるかどうか</returns>
        public bool getFlashAMotExist()
        {
            // True once any S1/S2 record landed in flash A during the last loadMotFile.
            return this.flashA_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns>fieldのチェックサム</returns>
        public uint getFlashACheckSum()
        {
            // This is the sum of all 4096 flash A bytes, the 0xFF fill included. It stays 0 when
            // loading stopped before makeSendData.
            return this.flashA_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getFlashACheckSumString()
        {
            // ToString("X") gives uppercase hex without leading zeros, and PadLeft widens it to 8
            // digits, enough for any uint. Example: 0xFF000 becomes "000FF000".
            string sum = this.flashA_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');

            return sum;
        }
        #endregion

        #region FlashB
        /// <summary>
        /// プログラム有無の取得
        /// </summary>
        /// <returns></returns>
        public bool getFlashBMotExist()
        {
            // True once any S1/S2 record landed in 0xF000..0xFFFF.
            return this.flashB_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns></returns>
        public uint getFlashBCheckSum()
        {
            // Like flash A, this sums all 4096 bytes, so an untouched area also gives 0xFF000.
            return this.flashB_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getFlashBCheckSumString()
        {
            // The same 8-digit uppercase hex format as the flash A string.
            string sum = this.flashB_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');
            return sum;
        }
        #endregion

        #region prog1

        /// <summary>
        /// プログラム有無の取得
        /// </summary>
        /// <returns></returns>
        public bool getProgram1MotExist()
        {
            // True once any S2 record landed in program 1; S1 addresses cannot reach it.
            return this.prog1_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns></returns>
        public uint getProgram1CheckSum()
        {
            // This covers all 0x40000 bytes, including those of blocks makeSendData did not send.
            return this.prog1_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getProgram1CheckSumString()
        {
            // Example: an untouched program 1 gives "03FC0000".
            string sum = this.prog1_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');

            return sum;
        }
        #endregion

        #region prog2

        /// <summary>
        /// プログラム有無の取得
        /// </summary>
        /// <returns></returns>
        public bool getProgram2MotExist()
        {
            // True once any S2 record landed in 0x10000..0x13FFF.
            return this.prog2_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns></returns>
        public uint getProgram2CheckSum()
        {
            // This covers all 0x4000 bytes. An untouched area gives 0x4000 * 255 = 0x3FC000.
            return this.prog2_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getProgram2CheckSumString()
        {
            // Example: the untouched value 0x3FC000 becomes "003FC000".
            string sum = this.prog2_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');

            return sum;
        }
        #endregion

        /// <summary>
        /// ファームウェア書き込み用送信データ構造体
        /// </summary>
        public struct SendData
        {
            /// <summary>
            /// The address of the block's first byte. makeSendData always gives data exactly
            /// WRITE_DATA_SIZE = 128 bytes.
            /// </summary>
            public int address;
            public byte[] data;
        }

        /// <summary>
        /// ファームウェアの種類
        /// </summary>
        public enum SendDataType
        {
            /// <summary>
            /// The values follow the order in which getSendWriteData joins the area lists.
            /// </summary>
            flashA = 0,
            flashB = 1,
            prog1 = 2,
            prog2 = 3
        }
    }

}
