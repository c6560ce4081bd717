/*
 * Converts between text and bytes: UTF-8 encoding, hex tokens that are separate, spaced or
 * unspaced, and hex or Base64 output strings. Unspaced input is split by AddEmpty or by
 * two-character slicing, then parsed with the same Convert.ToByte(…, 16) step. A token that is not
 * valid hex makes the hex parsers return null instead of throwing.
 */
namespace LORNEREX.CommonHelper
{
    public static class ByteHelper
    {
        public static byte[] ConverterStrToBytes(string value)
        {
            return System.Text.Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// 把类似于01 02 000A格式的字符串转换成byte字节流
        /// </summary>
        /// <param name="hexstring"></param>
        /// <returns></returns>
        public static byte[] GetBytesByHexStrings(string[] hexstring)
        {
            try
            {
                List<byte> lst = new List<byte>();
                foreach (var item in hexstring)
                {
                    // Each token is read as base 16 and must fit in a byte: "0A" and "000A" both
                    // give 10. "1FF" overflows and, like any bad token, makes the whole call
                    // return null.
                    lst.Add(Convert.ToByte(item, 16));
                }

                return lst.ToArray();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// 把类似于01 02 000A格式的字符串转换成byte字节流
        /// </summary>
        /// <param name="hexstring"></param>
        /// <returns></returns>
        public static byte[] GetBytesByHexStringsWithoutempty(string hexstring)
        {
            try
            {
                // AddEmpty first splits the input into pairs, so "010203" becomes "01 02 03"
                // before the split on single spaces.
                hexstring = AddEmpty(hexstring);
                var stringarr = hexstring.Split(' ');
                List<byte> lst = new List<byte>();
                foreach (var item in stringarr)
                {
                    lst.Add(Convert.ToByte(item, 16));
                }

                return lst.ToArray();
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// 把类似于010200 0A格式的字符串转换成byte字节流
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] GetBytesBySingleString(string data)
        {
            List<string> lstdata = new List<string>();
            for (int i = 0; i * 2 < data.Length; i++)
            {
                // Cuts the string into two-character tokens. An odd length leaves a one-character
                // last token, so "0102A" yields 01, 02 and 0A (10).
                lstdata.Add(new string(data.Skip(i * 2).Take(2).ToArray()));
            }
            return GetBytesByHexStrings(lstdata.ToArray());
        }


        /// <summary>
        /// 每两个字符中间给个空格 比如输入的是010203 那么变成 01 02 03
        /// </summary>
        public static string AddEmpty(string value)
        {
            string result = string.Empty;
            for (int i = 0; i < value.Length; i++)
            {
                // The loop runs once per character, but only the first half of the passes find
                // text left to copy; later passes append empty strings. A space follows every pair
                // except the last. For "0102A", 5 and 3 characters remain on the first two passes,
                // so "01 " and "02 " are written; then only 1 remains, giving "01 02 A".
                if ((value.Length - i * 2) > 2)
                    result = result + new string(value.Skip(i * 2).Take(2).ToArray()) + " ";
                else
                    result = result + new string(value.Skip(i * 2).Take(2).ToArray());
            }
            return result;
        }

        /// <summary>
        /// The output is Base64, not hex or text: bytes 01 02 03 become "AQID".
        /// </summary>
        public static string ConvertBytesToString(List<byte> bytes)
        {
            return Convert.ToBase64String(bytes.ToArray());
        }
        public static string ToHexStrFromByteWithOutEmpty(byte[] byteDatas, bool needreserve = true)
        {
            System.Text.StringBuilder returnStr = new System.Text.StringBuilder();
            for (int i = 0; i < byteDatas.Length; i++)
            {
                // X2 gives two uppercase digits per byte with no separator, so {0x0A, 0xFF}
                // becomes "0AFF".
                returnStr.Append(string.Format("{0:X2}", byteDatas[i]));
            }
            return returnStr.ToString().Trim();
        }

        public static string ConvertBytesToBase64string(byte[] bytedatas)
        {
            return Convert.ToBase64String(bytedatas);
        }
        /// <summary>
        /// 将byte[]转换成HEX字符串
        /// </summary>
        /// <param name="byteData">需要转换的byte[]数组</param>
        /// <returns>转换完成后的字符串</returns>
        public static string ToHexStrFromByte(byte[] byteDatas)
        {
            System.Text.StringBuilder returnStr = new System.Text.StringBuilder();
            for (int i = 0; i < byteDatas.Length; i++)
            {
                // Each byte is followed by a space, and Trim removes the last one, so {0x0A, 0xFF}
                // becomes "0A FF".
                returnStr.Append(string.Format("{0:X2} ", byteDatas[i]));
            }
            return returnStr.ToString().Trim();
        }
    }
}
