using System.Collections.Generic;

namespace EdidParser
{
    /// <summary>
    /// Byte pattern search in a buffer.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>
        /// Offsets of every place where the pattern starts in the buffer, in increasing order;
        /// empty when there is none.
        /// </summary>
        public static int[] Locate(byte[] self, byte[] candidate)
        {
            List<int> list = new List<int>();

            if (self == null || candidate == null || candidate.Length == 0 || candidate.Length > self.Length)
            {
                return list.ToArray();
            }

            for (int i = 0; i <= self.Length - candidate.Length; i++)
            {
                int j = 0;
                while (j < candidate.Length && self[i + j] == candidate[j])
                {
                    j++;
                }

                if (j == candidate.Length)
                {
                    list.Add(i);
                }
            }

            return list.ToArray();
        }
    }
}
