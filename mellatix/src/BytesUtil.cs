using System;

namespace mellatix
{
    /// <summary>
    /// Utility about bytes.
    /// </summary>
    public static class BytesUtil
    {
        /// <summary>
        /// Concatenate 2 byte arrays
        /// </summary>
        /// <param name="s0">Source byte array</param>
        /// <param name="s1">Source byte array</param>
        /// <returns>Result byte array</returns>
        public static byte[] CatBytes(byte[] s0, byte[] s1)
        {
            // Both arrays must not be null. An empty array adds nothing.
            byte[] result = new byte[s0.Length + s1.Length];
            Buffer.BlockCopy(s0, 0, result, 0, s0.Length);
            Buffer.BlockCopy(s1, 0, result, s0.Length, s1.Length);
            return result;
        }

        /// <summary>
        /// Concatenate 2 byte arrays
        /// </summary>
        /// <param name="s0">Source byte array</param>
        /// <param name="offset0">Offset of source byte array</param>
        /// <param name="s1">Source byte array</param>
        /// <param name="offset1">Offset of source byte array</param>
        /// <returns>Result byte array</returns>
        public static byte[] CatBytes(byte[] s0, int offset0, byte[] s1, int offset1)
        {
            // Passing -1 as the size means take everything from the offset to the end of the
            // array.
            return CatBytes(s0, offset0, -1, s1, offset1, -1);
        }

        /// <summary>
        /// Concatenate 2 byte arrays
        /// </summary>
        /// <param name="s0">Source byte array</param>
        /// <param name="offset0">Offset of source byte array</param>
        /// <param name="size0">Size of source byte array. If negative, all size.</param>
        /// <param name="s1">Source byte array</param>
        /// <param name="offset1">Offset of source byte array</param>
        /// <param name="size1">Size of source byte array. If negative, all size.</param>
        /// <returns>Result byte array</returns>
        public static byte[] CatBytes(byte[] s0, int offset0, int size0, byte[] s1, int offset1, int size1)
        {
            if (size0 < 0)
            {
                // When size is negative the offset must be strictly inside the array, so an empty
                // array with offset 0 throws here even though copying nothing would be harmless.
                if (offset0 >= s0.Length)
                {
                    throw new IndexOutOfRangeException("The offset0 is out of range.");
                }
                // For example, a length of 10 with an offset of 3 gives a size of 7.
                size0 = s0.Length - offset0;
            }
            else
            {
                // A negative offset is not checked here, so Buffer.BlockCopy raises the error
                // instead.
                if (offset0 + size0 > s0.Length)
                {
                    throw new IndexOutOfRangeException("The 0ffse0 or size0 are out of range.");
                }
            }

            if (size1 < 0)
            {
                if (offset1 >= s1.Length)
                {
                    throw new IndexOutOfRangeException("The offset0 out of range.");
                }
                size1 = s1.Length - offset1;
            }
            else
            {
                if (offset1 + size1 > s1.Length)
                {
                    throw new IndexOutOfRangeException("The 0ffse0 or size0 are out of range.");
                }
            }

            // For example, sizes 7 and 4 give an 11-byte result, with s1's bytes starting at index
            // 7.
            byte[] result = new byte[size0 + size1];
            Buffer.BlockCopy(s0, offset0, result, 0, size0);
            Buffer.BlockCopy(s1, offset1, result, size0, size1);
            return result;
        }
    }
}
