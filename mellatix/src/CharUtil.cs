using System;
using System.Text;

namespace mellatix
{
    /// <summary>
    /// Utility about character.
    /// </summary>
    public static class CharUtil
    {
        /// <summary>
        /// Whether it is a full-width character.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True, if it is a full-width character.<br/>
        /// False, if it is not a double-byte character.
        /// </returns>
        public static bool IsZen(char c)
        {
            // 半角カタカナ、半角記号にないのが全角文字で判定
            if (c <= 0x7e || c == 0xa5 || c == 0x203e || (0xff61 <= c && c <= 0xff9f))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Evaluate the alphabet.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True, if it is alphapet.<br/>
        /// False, if is not also.
        /// </returns>
        public static bool IsAlpha(char c)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluate the number.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True, if it is number.<br/>
        /// False, if is not also.
        /// </returns>
        public static bool IsNum(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluate the alphabet or number.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True if it is an alpa-number, false if it is not.</returns>
        public static bool IsAlnum(char c)
        {
            return (IsAlpha(c) || IsNum(c));
        }

        /// <summary>
        /// Evaluate the Kana.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True if it is kana, false if it is not.</returns>
        public static bool IsKana(char c)
        {
            // 半角カナ
            if (c >= 0xff61 && c <= 0xff9f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine if it is a space.
        /// </summary>
        /// <param name="c">Evaluated character.</param>
        /// <returns>True if it is a space.</returns>
        public static bool IsSpace(char c)
        {
            if (c == ' ' || c == '\t')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the number of bytes in the character.<br/>
        /// Single-byte is 1 byte, double-byte is 2 bytes.
        /// </summary>
        /// <param name="ch">The evaluated character.</param>
        /// <returns>The bytes of the number of characters.</returns>
        public static int GetByte(char ch)
        {
            if (!IsZen(ch))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Get the number of bytes in the text.
        /// </summary>
        /// <param name="str">The evaluated text.</param>
        /// <returns>The bytes of the number of characters.</returns>
        public static int GetByte(string str)
        {
            int count = 0;
            foreach (char c in str)
            {
                count += GetByte(c);
            }
            return count;
        }

        /// <summary>
        /// Get the byte position in the text.
        /// </summary>
        /// <param name="str">The evaluated text.</param>
        /// <returns>The array indicating the byte offset of each character in the text.</returns>
        public static int[] GetByteOffset(string str)
        {
            var result = new int[str.Length];
            int offset = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                result[i] = offset;
                // For "aあb" the offsets are 0, 1 and 3, because the full-width character counts as
                // 2.
                offset += GetByte(c);
            }

            return result;
        }
    }
}
