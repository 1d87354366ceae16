/*
 * Estimates how many narrow characters fit across the screen width and trims strings to that
 * budget. A character with a nonzero high byte counts as two units and any other as one.
 */
using System.Text;

namespace ellavio.Logic.Utility
{
    public class FontUtility
    {
        /// <summary>
        /// 返回屏幕宽度能满足的英文数量或去除时间组件的英文数量，直接用。
        /// </summary>
        public static int MaxByte(int fontSize)
        {
            // Screen width in dp divided by font size, truncated, doubled, minus 4: 360 dp at size
            // 15 gives 24 × 2 − 4 = 44.
            int time = 4;
            return (int)(ScreenUtility.GetDPS() / fontSize) * 2 - time;
        }

        /// <param name="offset">偏移量</param>
        public static int MaxByte(int fontSize,int offset)
        {
            // The offset is subtracted from the width first: with 60, the width becomes 300, 300 /
            // 15 = 20, so the result is 36.
            int time = 4;
            return (int)((ScreenUtility.GetDPS() - offset) / fontSize) * 2 - time;
        }

        /// <summary>
        /// 截取限定长度的字符串
        /// </summary>
        /// <param name="str">要截取的字符串</param>
        /// <param name="Byteslength">要显示的长度直接执行MaxByte中返回的结果</param>
        public static string CutSubstring(string str, int Byteslength)
        {
            if (str == null || str.Length == 0 || Byteslength < 0)
            {
                return "";
            }
            // UTF-16 little-endian bytes: even indexes are low bytes and always add 1, and the odd
            // high byte adds another 1 only when nonzero.
            byte[] bts = Encoding.Unicode.GetBytes(str);
            int byteslocation = 0;
            int i = 0;
            for (; i < bts.GetLength(0) && byteslocation < Byteslength; i++)
            {
                if (i % 2 == 0)
                {
                    byteslocation += 1;
                }
                else
                {
                    if (bts[i] > 0)
                    {
                        byteslocation += 1;
                    }
                }
            }
            // Stopping on an odd index means the last character's high byte was not examined; a
            // wide character there is dropped and a narrow one kept. For "ab中" with budget 3, the
            // loop stops at 5, byte 5 is nonzero, so i becomes 4 and "ab" is returned.
            if (i % 2 == 1)
            {
                if (bts[i] > 0)
                {
                    i = i - 1;
                }
                else
                {
                    i = i + 1;
                }
            }
            return Encoding.Unicode.GetString(bts, 0, i);
        }

    }
}
