/*
 * Computes a CRC-32 bit by bit, least significant bit of each byte first, with the bit-reversed
 * 0x04C11DB7 polynomial. The register goes in as source and comes back out, so a result can be
 * passed in again to continue over more data.
 */
namespace Galdetix.Helpers
{
    public static class Crc
    {
        /// <summary>
        /// Bits leave value from the low end and enter result from the high end over all 32 passes,
        /// so 0x00000001 becomes 0x80000000.
        /// </summary>
        static uint BitReverse(uint value)
        {
            uint result = 0x00000000;
            for (int i = 0; i < sizeof(uint) * 8; i++)
            {
                result <<= 1;
                if (value % 2 != 0x00)
                {
                    result |= 0x00000001;
                }
                value >>= 1;
            }
            return result;
        }

        public static uint Crc32(uint source, byte[] data)
        {
            uint polynomial = BitReverse(0x04C11DB7);
            foreach (byte temp in data)
            {
                byte value = temp;
                for (int i = 0; i < 8; i++)
                {
                    // source holds the bitwise complement of the usual reflected register: equal
                    // bits here mean differing bits there, and forcing the top bit is the
                    // complement of a plain shift. So a start of 0 acts as an all-ones start, and
                    // no final inversion is needed.
                    if ((((value % 2) != 0x00) == ((source & 0x00000001) != 0x00)))
                    {
                        source >>= 1;
                        source |= 0x80000000;
                        source ^= polynomial;
                    }
                    else
                    {
                        source >>= 1;
                        source |= 0x80000000;
                    }
                    value >>= 1;
                }
            }
            return source;
        }
    }
}
