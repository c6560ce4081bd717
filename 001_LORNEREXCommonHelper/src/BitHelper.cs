/*
 * Reads, sets and packs single bits. GetBit and SetBit work on one bit of a byte by position 0–7,
 * counted from the least significant bit. The BitArray helpers move bit sequences between byte
 * arrays and an int. In a BitArray, bit 0 is the lowest bit of the first byte, so BitToIntOne
 * reads a BitArray built by GetBitArrayByByte as a little-endian number: bytes {0x01, 0x02} set
 * bits 0 and 9, giving 513.
 */
using System.Collections;

namespace LORNEREX.CommonHelper
{
    public static class BitHelper
    {
        /// <summary>
        /// 比如你发送过来的数据是0000_0011,那么判断第一位的值是否为1应该是建议调用扩展方法1  var a = data.GetBit(0);
        /// </summary>
        /// <param name="this"></param>
        /// <param name="index">调用扩展方法1  var a = data.GetBit(0);</param>
        /// <returns></returns>
        public static int GetBit(this byte @this, short index)
        {
            // The mask chosen below has only the bit at index set, so index 3 gives 8 (0000_1000).
            // An index outside 0–7 returns 0 without testing the byte.
            byte bitvalue = 1;
            if (index == 0)
            {
                bitvalue = 1;
            }
            else if (index == 1)
            {
                bitvalue = 2;
            }
            else if (index == 2)
            {
                bitvalue = 4;
            }
            else if (index == 3)
            {
                bitvalue = 8;
            }
            else if (index == 4)
            {
                bitvalue = 16;
            }
            else if (index == 5)
            {
                bitvalue = 32;
            }
            else if (index == 6)
            {
                bitvalue = 64;
            }
            else if (index == 7)
            {
                bitvalue = 128;
            }
            else
            {
                return 0;
            }

            // For 0000_0011 (3), index 0 gives 3 & 1 == 1, so the result is 1. Index 2 gives 3 & 4
            // == 0, so the result is 0.
            if ((@this & bitvalue) == bitvalue)
                return 1;
            else
                return 0;
        }


        /// <summary>
        /// 比如要将第0index为的位设置为1 使用0设置为0类似
        /// </summary>
        /// <param name="this"></param>
        /// <param name="index"></param>
        /// <param name="bitvalue"></param>
        /// <returns></returns>
        public static byte SetBit(this byte @this, short index, int bitvalue)
        {
            byte result = @this;
            // Only a bitvalue of exactly 1 sets the bit; any other value, not just 0, takes the
            // clearing branch. The byte arrives by value, so the caller must use the returned
            // byte.
            if (bitvalue == 1)
            {
                switch (index)
                {
                    case 0:
                        return result = (byte)(result | 1);
                    case 1:
                        return result = (byte)(result | 2);
                    case 2:
                        return result = (byte)(result | 4);
                    case 3:
                        return result = (byte)(result | 8);
                    case 4:
                        return result = (byte)(result | 16);
                    case 5:
                        return result = (byte)(result | 32);
                    case 6:
                        return result = (byte)(result | 64);
                    case 7:
                        return result = (byte)(result | 128);
                    default:
                        return result;
                }
            }
            else
            {
                // Each AND mask is 255 with the target bit removed. Index 1 uses 253 (1111_1101),
                // so 3 becomes 1. An index outside 0–7 returns the byte unchanged.
                switch (index)
                {
                    case 0:
                        return result = (byte)(result & 254);
                    case 1:
                        return result = (byte)(result & 253);
                    case 2:
                        return result = (byte)(result & 251);
                    case 3:
                        return result = (byte)(result & 247);
                    case 4:
                        return result = (byte)(result & 239);
                    case 5:
                        return result = (byte)(result & 223);
                    case 6:
                        return result = (byte)(result & 191);
                    case 7:
                        return result = (byte)(result & 127);
                    default:
                        return result;
                }
            }
        }


        /// <summary>
        /// Rounds up to whole bytes: 10 bits give (10 - 1) / 8 + 1 = 2 bytes, and 8 bits give 1. An
        /// empty BitArray still yields one zero byte, because -1 / 8 truncates to 0.
        /// </summary>
        public static byte[] BitArrayToByteArray(BitArray bits)
        {
            byte[] ret = new byte[(bits.Length - 1) / 8 + 1];
            bits.CopyTo(ret, 0);
            return ret;
        }



        /// <summary>
        /// Adds 2^i for every true bit i, so bits {true, false, true} give 5. Only the first 31
        /// bits add positive values; a true bit 31 adds int.MinValue and makes the result negative.
        /// </summary>
        public static int BitToIntOne(BitArray bit)
        {
            int iReturn = 0;
            for (int i = bit.Count - 1; i >= 0; i--)
            {
                iReturn = (bit[i]) ? (iReturn + (1 << i)) : iReturn;
            }
            return iReturn;
        }


        public static BitArray GetBitArrayByByte(byte[] data)
        {
            BitArray bit = new BitArray(data);
            return bit;
        }
    }
}
