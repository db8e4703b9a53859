/*
 * Holds connection and file settings as public strings with defaults, and saves or loads them as
 * key=value lines in Preference.ini under appPath, encoded in Shift_JIS. Both methods return "" on
 * success and the exception message on failure, so file errors never propagate to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// ソフトウェアの設定を扱うクラス
/// </summary>
public class Preference
{
    /// <summary>
    /// Each field keeps its default until readConfigFile finds a non-empty value for its key.
    /// </summary>
    public String comport = "COM1";
    public String filename1 = "";
    public String filename2 = "";
    public String appPath = "";
    public String ipaddr = "192.168.0.2";
    public String tcp_port = "20554";
    public String comm_select = "0";
    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public Preference()
    {
    }

    /// <summary>
    /// 環境設定値をファイルに出力
    /// </summary>
    /// <returns>処理結果（エラーメッセージ）</returns>
    public string saveConfigFile()
    {
        // 保存先設定
        string fileName = this.appPath + @"\Preference.ini";

        // 「shift_jis」で書き込む
        StreamWriter sw = null;
        StringBuilder saveText;
        try
        {
            // Because append is false, any existing file is truncated and every save rewrites all
            // settings.
            sw = new StreamWriter(fileName, false, Encoding.GetEncoding("shift_jis"));
            saveText = new StringBuilder(";\r\n; Preservation time : ");
            saveText.Append(DateTime.Now.ToString("yyyy.MM.dd - HH:mm:ss"));
            saveText.Append("\r\n;\r\n");

            // 設定値出力
            saveText.Append("[Serial]\r\n");
            saveText.Append("comport=" + comport + "\r\n");

            saveText.Append("[Filename]\r\n");
            saveText.Append("filename1=" + filename1 + "\r\n");
            saveText.Append("filename2=" + filename2 + "\r\n");

            // These keys follow the [Filename] header. readConfigFile ignores section headers, so
            // where a key sits does not affect loading.
            saveText.Append("ipaddr=" + ipaddr + "\r\n");
            saveText.Append("tcp_port=" + tcp_port + "\r\n");
            saveText.Append("comm_select=" + comm_select + "\r\n");


            saveText.Append(";\r\n;end of data\r\n");
            sw.Write(saveText.ToString());
        }
        catch (Exception e)
        {
            // 書き込みエラー
            return e.Message;
        }
        finally
        {
            // Closing in finally releases the file even when writing failed.
            if (sw != null)
            {
                sw.Close();
            }
        }
        return "";
    }

    /// <summary>
    /// 環境設定値をファイルから読み込み
    /// </summary>
    /// <returns>処理結果（エラーメッセージ）</returns>
    public string readConfigFile()
    {
        // 保存先設定
        string fileName = this.appPath + @"\Preference.ini";

        StreamReader sr = null;
        string lineString = "";

        try
        {
            // A missing or unreadable file ends in the catch and leaves the fields as they were.
            // Values read before a failure stay assigned.
            sr = new StreamReader(fileName, Encoding.GetEncoding("shift_jis"));

            // 設定値取得
            while (sr.Peek() >= 0)
            {
                lineString = sr.ReadLine();

                // Skips blank lines and lines starting with ';', such as the header and end marker
                // that saveConfigFile writes.
                if (lineString.Equals("") || Regex.IsMatch(lineString, @"^;") == true)
                {
                    continue;
                }
                // The bare "comport=" line is excluded because the replace pattern needs at least
                // one character after '='. Without that check the whole line "comport=" would
                // become the value.
                if (Regex.IsMatch(lineString, @"^comport=") == true && lineString != "comport=")
                {
                    // The match starts at the key and takes the first '=', so everything after it
                    // is the value. For example, "filename1=C:\a=b" yields "C:\a=b".
                    comport = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
                if (Regex.IsMatch(lineString, @"^filename1=") == true && lineString != "filename1=")
                {
                    filename1 = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
                if (Regex.IsMatch(lineString, @"^filename2=") == true && lineString != "filename2=")
                {
                    filename2 = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
                if (Regex.IsMatch(lineString, @"^ipaddr=") == true && lineString != "ipaddr=")
                {
                    ipaddr = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
                if (Regex.IsMatch(lineString, @"^tcp_port=") == true && lineString != "tcp_port=")
                {
                    tcp_port = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
                if (Regex.IsMatch(lineString, @"^comm_select=") == true && lineString != "comm_select=")
                {
                    comm_select = Regex.Replace(lineString, @"\w+=(.+)", "$1");
                }
            }
        }
        catch (Exception e)
        {
            // 読み込みエラー
            return e.Message;
        }
        finally
        {
            if (sr != null)
            {
                sr.Close();
            }
        }
        return "";
    }
}
