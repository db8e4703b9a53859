/*
 * Supplies the wait between opening the port and sending the entrance command, clamped to 1
 * through 30000 and returned as an int.
 */
namespace OBDEVIO
{
    /// <summary>
    /// START WAIT TIME
    /// </summary>
    static class SettingDefine
    {
        //通信ポートオープン後エントランスコマンド送信までのウェイト時間
        private  const uint START_WAIT_TIME = 10;       /* 10mSec */

        /// <summary>
        /// テスト中にredusEntクラスから変数を参照するためのメソッドを作成。post
        /// </summary>
        /// <returns></returns>
        public static int getStartWait()
        {
            uint wait = SettingDefine.START_WAIT_TIME;
            // The constant 10 passes through unchanged, while 0 would become 1.
            if (wait > 30000)
            {
                wait = 30000;
            }
            else if (wait == 0)
            {
                wait = 1;
            }
            return (int)wait;
        }
}
}
