/*
 * Reads a Motorola S-record file into two memory images filled with 0xFF and splits them into
 * 128-byte SendData blocks. The images are a 512 KiB internal flash at address 0 and a 2 MiB
 * external flash at 0xA0000000. loadMotFile resets state, then for each line checks the byte
 * count, checksum, type and address and copies S1/S2/S3 data; after a clean pass, makeSendData
 * builds the block lists and sums. Internal-flash data is kept only when setIntrFlsWriteFlag(true)
 * was called before loading. Each area also tracks its highest written byte, and blocks past it
 * are never sent; getSendWriteData returns internal blocks before external ones.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace OBDEVIO
{
    public class MotManeger2
    {
        #region　データ定義

        /// <summary>
        /// Negative values are errors. The record helpers return nonnegative results on success, so
        /// the parse tests result &lt; 0.
        /// </summary>
        public const int READ_RESULT_NORMAL = 0;
        public const int READ_RESULT_FILEOPERR = -1;
        public const int READ_RESULT_STYEPEERR = -2;
        public const int READ_RESULT_BCERR = -3;
        public const int READ_RESULT_SUMERR = -4;
        public const int READ_RESULT_DATAERR = -5;
        public const int READ_RESULT_ADDRESSERR = -6;
        public const int READ_RESULT_NONESENDDATAERR = -7;
        public const int READ_RESULT_KAUTYOUSIERR = -8;
        #endregion

        #region 定数定義

        // 内部FLASH
        private const uint INTR_FLS_START_ADDRESS = 0x00000000;
        /// <summary>
        /// 0x0007FFFF is 524288 - 1, so the internal range is exactly INTR_FLS_SIZE bytes and the
        /// image index equals the address.
        /// </summary>
        private const uint INTR_FLS_END_ADDRESS = 0x0007ffff;
        private const uint INTR_FLS_SIZE = 524288;

        // 外部FLASH
        private const uint EXTR_FLS_START_ADDRESS = 0xa0000000;
        /// <summary>
        /// The range is inclusive and ends 16 bytes short of the 2 MiB flash.
        /// </summary>
        private const uint EXTR_FLS_END_ADDRESS = 0xa01fffef;
        /// <summary>
        /// The whole 2 MiB, a multiple of 128, so makeSendData's 16384 blocks cover every byte of
        /// the accepted range; the 16 bytes past EXTR_FLS_END_ADDRESS stay 0xFF.
        /// </summary>
        private const uint EXTR_FLS_SIZE = 2097152;

        // 不正アドレス
        private const uint INVALID_FLS_ADDR = 0xffffffff;

        // 書き込み単位
        private const int WRITE_DATA_SIZE = 128;
        #endregion

        #region データ領域

        /// <summary>
        /// Each sum covers only the blocks makeSendData sends, at 128 bytes each. The external
        /// maximum is 16384 * 128 * 255 = 534,773,760, which fits in uint.
        /// </summary>
        private uint intrFls_sum;
        private uint extrFls_sum;

        /// <summary>
        /// These lists stay null until loadMotFile runs initField, so getSendWriteData and
        /// getAllSendDataNum need that call first.
        /// </summary>
        private ArrayList intrFls_sendDataList;
        private ArrayList extrFls_sendDataList;

        /// <summary>
        /// Each image is indexed by address minus its area start. initField refills both with 0xFF,
        /// 2,621,440 bytes in all, on every load.
        /// </summary>
        private byte[] intrFls_field = new byte[INTR_FLS_SIZE];
        private byte[] extrFls_field = new byte[EXTR_FLS_SIZE];

        /// <summary>
        /// Set when a record is actually copied. Internal records dropped because the write flag is
        /// off leave intrFls_motExist false.
        /// </summary>
        private bool intrFls_motExist;
        private bool extrFls_motExist;

        /// <summary>
        /// This holds the highest byte address written. makeSendData drops every block whose
        /// start address is above it.
        /// </summary>
        private uint intrFls_ExistAddrMax;
        /// <summary>
        /// This starts at EXTR_FLS_START_ADDRESS. An external area with no records therefore passes
        /// only the first block's address test, and that all-0xFF block is still excluded because
        /// nothing marks it present.
        /// </summary>
        private uint extrFls_ExistAddrMax;

        private String filepath;

        // 内部FLASH書込み可能判定
        private bool isIntrFlsWrite;

        #endregion
        #region プロパティ

        /// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="fpath"></param>
		public MotManeger2(string fpath)
        {
            // Only the path is stored. isIntrFlsWrite starts false, so setIntrFlsWriteFlag(true)
            // must come before loadMotFile for internal records to be kept.
            this.filepath = fpath;
        }

        /// <summary>
        /// 送信データを指定したリストの指定した位置から取得する
        /// </summary>
        /// <param name="index">リストのインデックス</param>
        /// <returns>送信データ</returns>
        public SendData getSendWriteData(int index)
        {
            // The list is rebuilt on each call with internal blocks first, then external ones.
            // Indexes run from 0 to getAllSendDataNum() - 1, and the first external block's index
            // equals the internal block count. Before loadMotFile the lists are null and AddRange
            // throws.
            ArrayList sendWriteDataList = new ArrayList();

            sendWriteDataList.AddRange(this.intrFls_sendDataList);

            sendWriteDataList.AddRange(this.extrFls_sendDataList);

            return (SendData)sendWriteDataList[index];
        }

        /// <summary>
        /// 送信可能なデータの総数を取得する
        /// </summary>
        /// <returns>総数</returns>
        public int getAllSendDataNum()
        {
            int num = 0;

            // The total matches the length of the list getSendWriteData builds; loadMotFile turns
            // 0 into READ_RESULT_NONESENDDATAERR.
            num += this.intrFls_sendDataList.Count;

            num += this.extrFls_sendDataList.Count;

            return num;
        }
        #endregion
        #region　フィールドの初期化

        private void initField()
        {
            // This resets the sums, flags, highest addresses, lists and both images, but not
            // isIntrFlsWrite, so a flag set before one load stays in effect for later loads.
            this.intrFls_sum = 0;
            this.extrFls_sum = 0;

            this.intrFls_motExist = false;
            this.extrFls_motExist = false;

            this.intrFls_ExistAddrMax = INTR_FLS_START_ADDRESS;
            this.extrFls_ExistAddrMax = EXTR_FLS_START_ADDRESS;
            

            this.intrFls_sendDataList = new ArrayList();
            this.extrFls_sendDataList = new ArrayList();

            for (int i = 0; i < INTR_FLS_SIZE; i++)
            {
                this.intrFls_field[i] = 0xff;
            }

            for (int i = 0; i < EXTR_FLS_SIZE; i++)
            {
                this.extrFls_field[i] = 0xff;
            }
            
        }

        #endregion

        #region 読み込みルーチン

        /// <summary>
        /// motファイルからField配列にデータを読み込む。
        /// </summary>
        /// <returns>0:エラーなし それ以外はエラー</returns>
        public int loadMotFile()
        {
            // An empty file skips the loop, keeps result 0 and finds no blocks, ending as
            // READ_RESULT_NONESENDDATAERR. A file whose only data lies in internal flash while the
            // write flag is off ends the same way.
            int result = READ_RESULT_NORMAL;
            StreamReader sr = null;

            try
            {
                this.initField();

                sr = new StreamReader(this.filepath, Encoding.GetEncoding("ASCII"));

                while (sr.Peek() > -1)
                {
                    // On success readMotLine returns 0 for records without data and the data
                    // length for data records. The value from the last line becomes the method's
                    // result.
                    result = this.readMotLine(sr.ReadLine());

                    if (result < 0)
                    {
                        break;
                    }
                }

                // Only a full clean pass reaches makeSendData. After an error the lists stay empty
                // and the sums stay 0.
                if (result >= 0)
                {
                    this.makeSendData();

                    if (this.getAllSendDataNum() <= 0)
                    {
                        result = READ_RESULT_NONESENDDATAERR;
                    }
                }
            }
            catch
            {
                // Every exception ends here, including a failed open and the Substring exception
                // from a line shorter than four characters, and all are reported as
                // READ_RESULT_FILEOPERR.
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

            // The order keeps indexing in range: readLineBc fixes the line length at 4 + 2 * bc
            // before checkLineSum and the address and data readers take substrings.
            int result = READ_RESULT_NORMAL;
            int stype = READ_RESULT_STYEPEERR;
            int bc = READ_RESULT_BCERR;
            uint address = INVALID_FLS_ADDR;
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
                result = this.readLineStype(line);
            }

            // Addressを取得する
            if (result >= 0)
            {
                stype = result;

                // S1, S2 and S3 records (16-, 24- and 32-bit addresses) carry data, and other
                // types that pass the count and checksum checks are skipped as success. Only S3
                // can reach the external area, because 0xA0000000 needs eight hex digits. S1 and
                // S2 addresses, at most 0xFFFFFF, can land only in internal flash.
                if (stype == 1 || stype == 2 || stype == 3)
                {
                    result = this.readLineAddress(line, stype, bc, ref address);
                    // アドレスを取得できたらデータを取得し、データ領域にコピーする
                    if (result >= 0)
                    {
                        // address is the value readLineAddress wrote through ref after
                        // checkAddressArea accepted the whole span.
                        result = this.copyLinetoByte(line, stype, bc, ref bline, address);

                        if (result >= 0)
                        {
                            data = result;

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
            string s;

            // A line that does not start with 'S' is rejected, even though its checksum has
            // already passed.
            s = line.Substring(0, 1);
            if (s != "S")
            {
                return READ_RESULT_STYEPEERR;
            }

            s = line.Substring(1, 1);
            try
            {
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

            // Example: an S3 line with count 0x09 (4 address bytes, 4 data bytes and 1 checksum
            // byte) must be 9 * 2 + 2 + 2 = 22 characters long.
            s = line.Substring(2, 2);

            try
            {
                bytecount = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
            }
            catch
            {
                return READ_RESULT_BCERR;
            }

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
        /// <param name="refAddr">アドレス情報を格納する変数の参照　(エラーの時は　INVALID_FLS_ADDR)</param>
        /// <returns>0:エラーなし　それ以外はエラー</returns>
        private int readLineAddress(string line, int stype, int bc, ref uint refAddr)
        {
            // The data length is bc minus the address bytes minus 1 checksum byte: bc - 3, bc - 4
            // and bc - 5 for S1, S2 and S3. The method returns 0 on success with the address in
            // refAddr. On failure refAddr becomes INVALID_FLS_ADDR, which lies in neither area.
            int result = READ_RESULT_ADDRESSERR;
            int datasize = 0;
            string s;
            uint address = 0x00000000;

            switch (stype)
            {
                // 2バイトの場合
                case 1:
                    try
                    {
                        s = line.Substring(4, 4);
                        address = uint.Parse(s, System.Globalization.NumberStyles.HexNumber);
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
                        s = line.Substring(4, 6);
                        address = uint.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch
                    {
                        return READ_RESULT_ADDRESSERR;
                    }
                    datasize = bc - 4;
                    result = this.checkAddressArea(address, datasize);
                    break;
                // 4バイトの場合
                case 3:
                    try
                    {
                        s = line.Substring(4, 8);
                        // uint.Parse is needed here because an eight-digit value such as A0000000
                        // is above int.MaxValue.
                        address = uint.Parse(s, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch
                    {
                        return READ_RESULT_ADDRESSERR;
                    }
                    datasize = bc - 5;
                    result = this.checkAddressArea(address, datasize);
                    break;
                // その他の場合
                default:
                    result = READ_RESULT_NORMAL;
                    break;

            }

            // アドレスの範囲内であればアドレスを格納する
            if (result == READ_RESULT_NORMAL)
            {
                refAddr = address;
            }
            else
            {
                refAddr = INVALID_FLS_ADDR;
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
        private int checkAddressArea(uint address, int datasize)
        {
            // address + datasize - 1 mixes uint and int, so C# evaluates it as long and it cannot
            // wrap past 0xFFFFFFFF. Example: an S3 record at 0xA01FFFE8 with 8 bytes ends at
            // 0xA01FFFEF and is accepted; with 9 bytes it ends at 0xA01FFFF0 and is rejected.
            int result = READ_RESULT_ADDRESSERR;

            if ((address >= INTR_FLS_START_ADDRESS) && (address <= INTR_FLS_END_ADDRESS))
            {
                if ((address + datasize - 1) <= INTR_FLS_END_ADDRESS)
                {
                    result = READ_RESULT_NORMAL;
                }
                else
                {
                    result = READ_RESULT_ADDRESSERR;
                }
                
            }
            else if ((address >= EXTR_FLS_START_ADDRESS) && (address <= EXTR_FLS_END_ADDRESS))
            {
                if ((address + datasize - 1) <= EXTR_FLS_END_ADDRESS)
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

            // The loop adds the count byte and the bc - 1 address and data bytes, wrapping modulo
            // 256, and the ones' complement must equal the final byte. Example: "S1030000FC" gives
            // 03 + 00 + 00 = 03, and ~03 = FC matches.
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

            // After the loop i equals bc, so this reads the last two characters of a line whose
            // length readLineBc fixed at 2 * bc + 4.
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
        private int copyLinetoByte(string line, int stype, int bc, ref byte[] bline, uint address)
        {
            // Record byte k is at characters 2k..2k + 1, with byte 1 the count. Data starts after
            // the address, at byte 4, 5 or 6 for S1, S2 or S3, and ends at byte bc, before the
            // checksum. The returned length equals the one checked by checkAddressArea.
            int result = READ_RESULT_DATAERR;
            int datasize = 0;
            int i, di;
            string s;

            switch (stype)
            {
                // 2バイトの場合
                case 1:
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
                // 4バイトの場合
                case 3:
                    // Example: an S3 record with bc = 9 copies bytes 6 through 9, which is 9 - 5 =
                    // 4 data bytes.
                    datasize = bc - 5;

                    bline = new byte[datasize];
                    di = 0;

                    for (i = 6; i < (bc + 1); i++)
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
        private void copyLinetoDataField(byte[] bline, uint address, int datasize)
        {
            // The internal offset is the address itself because that area starts at 0; the
            // external offset subtracts 0xA0000000. With the write flag off, internal records are
            // dropped here without an error, after they have already passed the checksum and range
            // checks.
            if ((address >= INTR_FLS_START_ADDRESS) && (address <= INTR_FLS_END_ADDRESS))
            {
                if (this.isIntrFlsWrite)
                {
                    Array.Copy(bline, 0, this.intrFls_field, address, datasize);
                    this.intrFls_motExist = true;
                    // The highest written byte only grows. A record at 0x100 with 16 bytes raises
                    // it to 0x10F, and a later record at a lower address leaves it there.
                    if (this.intrFls_ExistAddrMax < address + datasize - 1)
                    {
                        this.intrFls_ExistAddrMax = (uint)(address + datasize - 1);
                    }
                }
            }
            else if ((address >= EXTR_FLS_START_ADDRESS) && (address <= EXTR_FLS_END_ADDRESS))
            {
                Array.Copy(bline, 0, this.extrFls_field, address - EXTR_FLS_START_ADDRESS, datasize);
                this.extrFls_motExist = true; 
                if (this.extrFls_ExistAddrMax < address + datasize - 1)
                {
                    this.extrFls_ExistAddrMax = (uint)(address + datasize - 1);
                }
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

            //intrFls
            for (uint i = 0; i < (INTR_FLS_SIZE / WRITE_DATA_SIZE); i++)
            {
                // Internal flash splits into 524288 / 128 = 4096 blocks. A block is sent when it
                // has a byte other than 0xFF or the area received any record, and its start is not
                // above intrFls_ExistAddrMax. With records ending at 0x1FF, blocks 0x000, 0x080,
                // 0x100 and 0x180 are sent, blank ones included, and none from 0x200 on.
                bool WriteData = false;
                // The block's bytes are summed separately and added to the area sum only if the
                // block is sent, so dropped blocks leave the sum unchanged.
                uint sum = 0;

                SendData sendData = new SendData();
                sendData.data = new byte[WRITE_DATA_SIZE];

                for (uint l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    uint index = (i * WRITE_DATA_SIZE) + l;

                    sendData.data[l] = this.intrFls_field[index];

                    sum += this.intrFls_field[index];

                    //255かどうか
                    if (this.intrFls_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //プログラム有無と255でないかどうか
                if ((WriteData == true) || (this.intrFls_motExist == true))
                {
                    sendData.address = i * WRITE_DATA_SIZE;
                    //送信地アドレス
                    if (this.intrFls_ExistAddrMax >= sendData.address)
                    {
                        this.intrFls_sendDataList.Add(sendData);
                        this.intrFls_sum += sum;
                    }
                }
            }

            //extFls
            for (uint i = 0; i < (EXTR_FLS_SIZE / WRITE_DATA_SIZE); i++)
            {
                // External flash splits into 2097152 / 128 = 16384 blocks under the same rule,
                // compared against extrFls_ExistAddrMax.
                bool WriteData = false;
                uint sum = 0;

                SendData data = new SendData();
                data.data = new byte[WRITE_DATA_SIZE];

                for (uint l = 0; l < WRITE_DATA_SIZE; l++)
                {
                    uint index = (i * WRITE_DATA_SIZE) + l;

                    sum += this.extrFls_field[index];

                    data.data[l] = this.extrFls_field[index];

                    //255かどうか
                    if (this.extrFls_field[index] != 0xff)
                    {
                        WriteData = true;
                    }
                }

                //プログラム有無と255でないかどうか
                if ((WriteData == true) || (this.extrFls_motExist == true))
                {
                    // Block i starts at 0xA0000000 + i * 128; for example, block 2 starts at
                    // 0xA0000100.
                    data.address = EXTR_FLS_START_ADDRESS + ( i * WRITE_DATA_SIZE);
                    //送信地アドレス
                    if (this.extrFls_ExistAddrMax >= data.address)
                    {
                        this.extrFls_sendDataList.Add(data);
                        this.extrFls_sum += sum;
                    }
                }
            }

        }
        #endregion

        #region 内部FLASH
        /// <summary>
		/// プログラム有無の取得
		/// </summary>
		/// <returns></returns>
		public bool getIntrFlsMotExist()
        {
            // False both when no internal record was present and when internal records were
            // dropped because the write flag was off.
            return this.intrFls_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns></returns>
        public uint getIntrFlsCheckSum()
        {
            // This is the sum of the sent internal blocks only. A single sent all-0xFF block gives
            // 128 * 255 = 32640 = 0x7F80.
            return this.intrFls_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getIntrFlsCheckSumString()
        {
            // Uppercase hex padded to 8 digits; for example, 0x7F80 becomes "00007F80".
            string sum = this.intrFls_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');

            return sum;
        }
        #endregion

        #region 外部FLASH
        /// <summary>
		/// プログラム有無の取得
		/// </summary>
		/// <returns></returns>
		public bool getExtrFlsMotExist()
        {
            return this.extrFls_motExist;
        }

        /// <summary>
        /// チェックサムの取得
        /// </summary>
        /// <returns></returns>
        public uint getExtrFlsCheckSum()
        {
            // This sums only the external blocks up to the highest written byte, not the whole 2
            // MiB image.
            return this.extrFls_sum;
        }

        /// <summary>
        /// チェックサム文字列の取得
        /// </summary>
        /// <returns></returns>
        public string getExtrFlsCheckSumString()
        {
            string sum = this.extrFls_sum.ToString("X");	// 16進数に変換して格納
            sum = sum.PadLeft(8, '0');

            return sum;
        }
        #endregion

        #region　パブリックメソッド
        // 内部FLASH書込可能判定
        public void setIntrFlsWriteFlag(bool flag)
        {
            // copyLinetoDataField reads this flag during loadMotFile, and initField does not reset
            // it. It must therefore be set before loading; changing it afterwards does not alter
            // data already loaded.
            this.isIntrFlsWrite = flag;
        }
        #endregion
        /// <summary>
        /// ファームウェア書き込み用送信データ構造体
        /// </summary>
        public struct SendData
        {
            /// <summary>
            /// uint, because external addresses from 0xA0000000 upward exceed int.
            /// </summary>
            public uint address;
            public byte[] data;
        }

        /// <summary>
        /// ファームウェアの種類
        /// </summary>
        public enum SendDataType
        {
            /// <summary>
            /// The values follow the order in which getSendWriteData joins the two lists.
            /// </summary>
            intrFls = 0,
            extrFls = 1
        }
    }
}
