/*
 * Converts text to pinyin initials by GB2312 region code. Each character is encoded to GB2312. A
 * two-byte result is combined into one number and matched against the ascending boundary table. A
 * character whose code falls in a range is replaced by that range's letter. All other characters
 * pass through unchanged.
 */
using System;
using System.Text;

namespace ZENLEREX.Win.Common
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public class CommonFunction
    {
        //GB2312一级汉字按拼音排序，各声母首字的区位码
        private static int[] iLetterCode = new int[] { 
            45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896,
            50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        /// <summary>
        /// Holds 23 letters, one per range [iLetterCode[i], iLetterCode[i+1]). I, U and V are
        /// absent because no pinyin syllable starts with them.
        /// </summary>
        private static string sLetter = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 取汉字拼音首字母，其他字符不变
        /// </summary>
        public static string GetFirstLetter(string sText)
        {
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in sText)
            {
                char cLetter = c;
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length == 2)
                {
                    // For example, bytes 0xB0,0xA1 give 176*256+161 = 45217, which is the first
                    // boundary, so the result is 'A'.
                    int iCode = bytes[0] * 256 + bytes[1];
                    for (int i = 0; i < sLetter.Length; i++)
                    {
                        if (iCode >= iLetterCode[i] && iCode < iLetterCode[i + 1])
                        {
                            cLetter = sLetter[i];
                            break;
                        }
                    }
                }
                sb.Append(cLetter);
            }
            return sb.ToString();
        }
    }
}
