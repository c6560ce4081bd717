/*
 * Computes the CRC-16 used by Modbus (initial value 0xFFFF, reflected polynomial 0xA001) over
 * bytes or UTF-8 text. It returns either the two checksum bytes alone or a new list with them
 * appended to the data. The string overload only encodes the text and passes it to the byte
 * overload.
 */
namespace LORNEREX.CommonHelper
{
    public static class CRCHelper
    {

        /// <summary>
        /// 对字节的数据进行crc16计算
        /// </summary>
        /// <param name="data"></param>
        /// <param name="IsReturnCRC">是否只返回 CRC数据,若是该项为true,则返回crc的2位的数据</param>
        /// <returns></returns>
        public static List<byte> AddCRC16ByBytes(List<byte> data, bool IsReturnCRC = false, bool NeedReserve = true)
        {
            //确定数组长度
            int byteLength = data.Count;
            if (byteLength > 0)
            {
                //预置值为0xFFFF
                ushort iResult = 0xffff;
                for (int i = 0; i < byteLength; i++)
                {
                    iResult ^= data[i];
                    for (int j = 0; j < 8; j++)
                    {
                        // One shift per bit: when the bit shifted out is 1, the remainder is XORed
                        // with 0xA001.
                        iResult = (iResult & 1) != 0 ? (ushort)((iResult >> 1) ^ 0xA001) : (ushort)(iResult >> 1);
                    }
                }

                byte high = (byte)((iResult & 0xFF00) >> 8);
                byte low = (byte)(iResult & 0xFF);

                // With NeedReserve true the two reversals cancel and the order is high, low; false
                // gives low, high. For 01 03 00 00 00 01 the CRC is 0x0A84, so true yields 0A 84
                // and false yields 84 0A.
                var result = new byte[] { high, low }.Reverse();
                if (NeedReserve)
                {
                    result = result.Reverse();
                }
                if (IsReturnCRC)
                {
                    return result.ToList();
                }
                else
                {
                    data = data.ToArray().Concat(result).ToList();
                    return data;
                }
            }
            else
            {
                // Empty input skips the calculation and uses two zero bytes as the checksum.
                if (IsReturnCRC)
                {
                    return new byte[2].ToList();
                }
                else
                    return data = data.ToArray().Concat(new byte[2]).ToList();
            }
        }

        /// <summary>
        /// 对字符串的数据进行crc16计算
        /// </summary>
        /// <param name="data"></param>
        /// <param name="IsReturnCRC">是否只返回 CRC数据,若是该项为true,则返回crc的2位的数据</param>
        /// <returns></returns>
        public static List<byte> AddCRC16ByString(string data, bool IsReturnCRC = false, bool NeedReserve = true)
        {
            // Null or empty text returns null, rather than the two zero bytes the byte overload
            // gives for empty input.
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            List<byte> buffer = ByteHelper.ConverterStrToBytes(data).ToList();
            return AddCRC16ByBytes(buffer, IsReturnCRC, NeedReserve);
        }
    }
}
