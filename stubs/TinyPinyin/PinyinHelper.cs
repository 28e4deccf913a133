// Stand-in for TinyPinyin: pinyin initials from the GB2312 code ranges of the level-1 hanzi (sorted by pinyin); other characters pass through.
using System.Linq;
using System.Text;

namespace TinyPinyin
{
    public static class PinyinHelper
    {
        private static readonly Encoding Gb2312 = Encoding.GetEncoding("gb2312");
        private static readonly int[] Starts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8,
            0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>Initial letter of each character of text, joined by separator.</summary>
        public static string GetPinyinInitials(string text, string separator)
        {
            return string.Join(separator, (text ?? "").Select(c => Initial(c).ToString()));
        }

        private static char Initial(char c)
        {
            byte[] bytes = Gb2312.GetBytes(c.ToString());
            if (c < 0x80 || bytes.Length != 2) return c;
            int code = bytes[0] << 8 | bytes[1];
            for (int i = 0; i < Letters.Length; i++)
            {
                if (code >= Starts[i] && code < Starts[i + 1]) return Letters[i];
            }
            return c;
        }
    }
}
