#region Using Directives

using System;

#endregion

#region Custom Events


/// <summary>
/// Custom event arguments for the serial port
/// </summary>
public class SerialEventArgs : EventArgs
{
    public string text;
    public int mLength;
    public byte[] mBytes;
    public Boolean mBccErr;   //2014/10/23

    /// <summary>
    /// Create a new instance of the SerialEventArgs class.
    /// </summary>
    /// <param name="argbytes">The bytes to send.</param>
    /// <param name="len">Length of the array.</param>
    public SerialEventArgs(byte[] argbytes, int len)
    {
        // The event refers to the caller's buffer and does not own a copy.
        mBytes = argbytes;
        mLength = len;
    }

    /// <summary>
    /// Create a new instance of the SerialEventArgs class.（20141023追加）
    /// </summary>
    /// <param name="argbytes">The bytes to send.</param>
    /// <param name="len">Length of the array.</param>
    /// <param name="bccerr">BCC error.</param>
    public SerialEventArgs(byte[] argbytes, int len, Boolean bccerr)
    {
        mBytes = argbytes;
        mLength = len;
        mBccErr = bccerr;
    }

    /// <summary>
    /// Create a new instance of the SerialEventArgs class.
    /// </summary>
    /// <param name="argtext">The text that was received.</param>
    public SerialEventArgs(string argtext)
    {
        text = argtext;
    }
}

#endregion
