/*
 * Drives a serial port and splits incoming bytes into responses, which it passes on through
 * ReceiveEvent. openConnection opens the port in startup mode, where every six bytes make one
 * response. changePortSetting switches to write mode, where STX frames are assembled and checked
 * against their BCC, and disConnection closes the port and discards further input. Bytes arrive
 * through the DataReceived handler or, under Mono, a 10 ms one-shot poll timer. Both paths feed
 * the synchronized receiveData, which shares the frame buffer and position with the one-second
 * character timeout. Results arrive either as bytes with a length and a BCC flag, or as text for
 * read errors and timeouts.
 */
using System;
using System.IO.Ports;		//シリアルポート制御用
using System.Windows.Forms; //WindowsFormの機能を使用する
using System.Timers;
using System.Runtime.CompilerServices;

#region シリアル通信

#region SERIALクラス

//シリアルに使用するクラスを定義
public class CsSerial
{
    #region delegates

    //受信データがある場合、発生
    public delegate void ReceiveEventHandler(object sender, SerialEventArgs e);

    public delegate void SendEventHandler(object sender, SerialEventArgs e);
    #endregion

    /// <summary>
    /// Size of each chunk read from the port and of recv_dat, which holds one response at a time.
    /// </summary>
    const int RCV_BUFFER_LEN = 4096;

    public const int CODE_STX = 0x02;   //STX
    public const int CODE_ETX = 0x03;   //ETX
    public const int CODE_EOT = 0x04;
    public const int CODE_ENQ = 0x05;
    public const int CODE_ACK = 0x06;
    public const int CODE_NAK = 0x15;

    /// <summary>
    /// Receive modes for rcv_state: CLOSE discards input, STARTUP cuts fixed six-byte responses and
    /// WRITE assembles STX frames; openConnection, changePortSetting and disConnection set them.
    /// </summary>
    private const int RCV_CLOSE = 0;
    private const int RCV_STARTUP = 1;
    private const int RCV_WRITE = 2;

    private const int CMD_STARTUP_RES_LENGTH = 6;
    private const int CMD_FLASH_RES_LENGTH = 9;

    //シリアルで使用する変数
    
    //Serialのイベントが受信した時に実行されるのデリゲート生成
    public event ReceiveEventHandler ReceiveEvent;
    private int rcv_state;
    /// <summary>
    /// recv_pos is the next slot to fill in recv_dat, and recv_bcc is the running XOR of the frame;
    /// both persist between reads, so one response may span several calls.
    /// </summary>
    private int recv_pos;
    private Byte[] recv_dat;
    private Byte recv_bcc;


    /// <summary>
    /// One-shot inter-byte timer armed after each byte of an unfinished response; charTimeout fires
    /// if the next byte is more than a second late.
    /// </summary>
    System.Timers.Timer char_timer = new System.Timers.Timer();

    //MonoのSerialPortはDataReceivedを発生させないため、受信をポーリングする
    System.Timers.Timer poll_timer = new System.Timers.Timer(10);
    
        
    //Pulled out of the Component Designer, used to create our port
    private System.IO.Ports.SerialPort comPort;

    
    private Boolean connected = false;


    //---------------------------コンストラクタ-----------------------------


    public CsSerial()
    {
        recv_dat = new Byte[RCV_BUFFER_LEN];
        connected = false;
        rcv_state = RCV_CLOSE;
        char_timer.Elapsed += new ElapsedEventHandler(charTimeout);
        poll_timer.AutoReset = false;
        poll_timer.Elapsed += new ElapsedEventHandler(pollTimeout);

    }

    public CsSerial(int port)
        : this()
    {
        connected = false;
        rcv_state = RCV_CLOSE;
    }

    //---------------------------受信-----------------------------


    //データ受信の関数の定義をここに記述します。
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void receiveData(object sender, SerialDataReceivedEventArgs e)  //datareceivedで受信の処理をする
    {
        Byte[] data = new Byte[RCV_BUFFER_LEN];
        int len = 0;

        try
        {
            len = comPort.Read(data, 0, data.GetLength(0));
        }
        catch (Exception er)
        {
            // A failed read is reported as text with no bytes, and the call returns without
            // touching the frame state.
            ReceiveEvent(this, new SerialEventArgs(er.Message));
            return;
        }
        switch (rcv_state)
        {
            case RCV_CLOSE:
                // In CLOSE mode both the chunk just read and anything still queued in the driver
                // are thrown away.
                comPort.DiscardInBuffer();
                break;
            case RCV_STARTUP: //StartUp & EndEntrance
                // Bytes are collected until six have arrived, then raised as one response and the
                // position restarts; extra bytes in the same chunk begin the next response, and
                // each byte short of six re-arms the timeout.
                for (int i = 0; i < len; i++)
                {
                    recv_dat[recv_pos] = data[i];
                    recv_pos++;
                    if (recv_pos >= CMD_STARTUP_RES_LENGTH)
                    {
                        charTimeStop();
                        // The event carries recv_dat itself, so a handler must use the bytes
                        // before later input overwrites them.
                        ReceiveEvent(this, new SerialEventArgs(recv_dat, recv_pos));
                        recv_pos = 0;
                    }
                    else
                    {
                        charTimeStart();
                    }
                }
                break;
            case RCV_WRITE:
                for (int i = 0; i < len; i++)
                {
                    recv_dat[recv_pos] = data[i];

                    // At position 0 only STX starts a frame; EOT, ACK and NAK are reported alone
                    // with length 0 (the byte is at mBytes[0]) while the position stays 0, and any
                    // other byte is dropped.
                    if (recv_pos == 0)
                    {
                        switch (recv_dat[recv_pos])
                        {
                            case CODE_ETX:
                                break;
                            case CODE_ENQ:
                                break;
                            case CODE_EOT:
                            case CODE_ACK:
                            case CODE_NAK:
                                ReceiveEvent(this, new SerialEventArgs(recv_dat, recv_pos, false));
                                break;
                            case CODE_STX:
                                recv_bcc = 0;
                                recv_pos++;
                                charTimeStart();
                                break;
                            default:
                                break;
                        }
                    }
                    else if (recv_pos > 0)
                    {
                        // Frame layout is STX, a length byte N at index 1, N payload bytes, ETX at
                        // N+2 and BCC at N+3; indices 1 through N+2 are XORed into recv_bcc.
                        if (recv_pos <= recv_dat[1] + 2)
                        {
                            recv_bcc ^= recv_dat[recv_pos];
                            //2014/10/23　BCC計算部の記述不良修正。recv_dat[1]:データ長を基準とする。
                            if (recv_pos == recv_dat[1] + 2)
                            {
                               // The position moves past the ETX slot only when that byte is ETX.
                               if (recv_dat[recv_pos] == CODE_ETX)
                                {
                                    recv_pos++;
                                }
                            }
                            else
                            {
                                recv_pos++;
                            }
                            charTimeStart();
                        }
                        else
                        {
                            charTimeStop();
                            // At index N+3 the byte is compared with the XOR; for 02 01 53 03 the
                            // expected BCC is 0x01^0x53^0x03 = 0x51, and the event length is N+3 =
                            // 4, so the BCC sits at mBytes[mLength].
                            if (recv_bcc == recv_dat[recv_pos])
                            {
                                ReceiveEvent(this, new SerialEventArgs(recv_dat, recv_pos, false));
                            }
                            else    //2014//10/23　BCCエラー 処理追加
                            {
                                ReceiveEvent(this, new SerialEventArgs(recv_dat, recv_pos, true));
                            }
                                recv_pos = 0;
                        }
                    }
                }
                break;
        }
    }

    void charTimeStart()
    {
        // Setting Interval on a running System.Timers.Timer restarts its count, so each call gives
        // the next byte a full second.
        char_timer.Interval = 1000; // 1sec
        char_timer.AutoReset = false;
        char_timer.Enabled = true;
    }

    void charTimeStop()
    {
        char_timer.Enabled = false;
    }
    //Timer1のイベントハンドラ
    //(コールバック関数)
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void charTimeout(object sender, ElapsedEventArgs e)
    {
        // Runs on a thread-pool thread; synchronized with receiveData, so recv_pos is not reset
        // while a byte is being put into the frame.
        recv_pos = 0;
        // A late byte abandons the partial response; the next byte is taken as a fresh start.
        ReceiveEvent(this, new SerialEventArgs("characterTimeout"));
    }

    //Monoでの受信ポーリング（ワンショットで再設定するため重ならない）
    private void pollTimeout(object sender, ElapsedEventArgs e)
    {
        // Reads through the same synchronized receiveData as the DataReceived path, so both share
        // one frame state.
        if (connected && comPort.IsOpen && comPort.BytesToRead > 0)
        {
            receiveData(comPort, null);
        }
        // Re-armed only while connected, so disConnection ends the polling loop.
        poll_timer.Enabled = connected;
    }



    //---------------------------送信-----------------------------
    public bool send(byte[] sndBytes, int len)
    {

        //ここで送りたいデータをsendBytes[]に入れておけばよい。

        if (connected == false)
        {
            // Returns true once Write accepts the bytes, and false when not connected or when
            // Write throws.
            return false;
        }

        try
        {
            comPort.Write(    //ここで送信
            sndBytes
            , 0
            , len
                );
        }
        catch
        {
            //ポートが閉じた時などは、falseを返す
            return false;
        }


        return true;
    }


    public bool getConnectStatus()
    {
        return connected;
    }


    //---------------------------通信接続-----------------------------

    //シリアルポートを開く
    //引数1：ボーレート、2：データビット7か8か、3：ストップビット、4:パリティビット、5フロー
    public bool openConnection(string portNo,
        string baudRate,
        string dataBits,
        string stopBits,
        string parity,
        string flow)
    {
        //通信初期化と引数適用
        comPort = new SerialPort();
        comPort.PortName = portNo;
        // Convert.ToInt32 throws on non-numeric text before the port is opened, and that exception
        // reaches the caller.
        comPort.BaudRate = Convert.ToInt32(baudRate);
        comPort.DataBits = Convert.ToInt32(dataBits);

        if (stopBits == "1")
        {
            comPort.StopBits = StopBits.One;
        }
        else if (stopBits == "1.5")
        {
            comPort.StopBits = StopBits.OnePointFive;
        }
        else if (stopBits == "2")
        {
            comPort.StopBits = StopBits.Two;
        }
        else
        {
            // SerialPort does not accept StopBits.None; any other text gives one stop bit.
            comPort.StopBits = StopBits.One;
        }

        if (parity == "None")
        {
            comPort.Parity = Parity.None;
        }
        else if (parity == "Odd")
        {
            comPort.Parity = Parity.Odd;
        }
        else if (parity == "Even")
        {
            comPort.Parity = Parity.Even;
        }

        // Set before Open so that the first bytes are cut as six-byte startup responses.
        rcv_state = RCV_STARTUP;

        try
        {
            comPort.Open();
        }
        catch
        {
            rcv_state = RCV_CLOSE;
            // Here true reports that Open threw; success returns false at the end.
            return true;
        }
        
        comPort.DataReceived += new SerialDataReceivedEventHandler(receiveData);

        comPort.RtsEnable = true;
        comPort.DtrEnable = true;
        connected = true;
        // Type.GetType("Mono.Runtime") is non-null only under Mono, so polling stays off
        // elsewhere.
        poll_timer.Enabled = (Type.GetType("Mono.Runtime") != null);

        return false;

    }//シリアルポートを開く

    //シリアルポートの設定を変更する
    //引数1：ボーレート、2：データビット7か8か、3：ストップビット、4:パリティビット、5フロー
    public bool changePortSetting(string baudRate,
        string dataBits,
        string stopBits,
        string parity,
        string flow)
    {
        // Returns true without changes when not connected, and false after the settings are
        // applied.
        if (connected)
        {
            comPort.BaudRate = Convert.ToInt32(baudRate);
            comPort.DataBits = Convert.ToInt32(dataBits);

            if (stopBits == "1")
            {
                comPort.StopBits = StopBits.One;
            }
            else if (stopBits == "1.5")
            {
                comPort.StopBits = StopBits.OnePointFive;
            }
            else if (stopBits == "2")
            {
                comPort.StopBits = StopBits.Two;
            }
            else
            {
                comPort.StopBits = StopBits.One;
            }

            if (parity == "None")
            {
                comPort.Parity = Parity.None;
            }
            else if (parity == "Odd")
            {
                comPort.Parity = Parity.Odd;
            }
            else if (parity == "Even")
            {
                comPort.Parity = Parity.Even;
            }

            // The only switch into frame parsing, so write-mode replies are recognised only after
            // this call.
            rcv_state = RCV_WRITE;
        }
        else
        {
            return true;
        }


        return false;
    }//シリアルポートの設定を変更する

    //送受信をやめないと次にポートを開くときにエラーが出るかもしれない。
    public bool disConnection()
    {

        poll_timer.Enabled = false;
        if (comPort != null)
        {
            comPort.RtsEnable = false;
            comPort.DtrEnable = false;

            try
            {
                comPort.Close();
            }
            catch
            {
                return true;
            }
        }
        connected = false;
        rcv_state = RCV_CLOSE;
        // Returns true on every path, including a failed Close, which also leaves connected and
        // rcv_state unchanged.
        return true;
    }
}

#endregion

#endregion
