/*
 * Packs a device's modules into fixed-size send groups for batch commands. GeneratorData splits
 * mCEntities into groups of Length, records the total and per-group counts as big-endian ushort
 * bytes, and builds one payload per group from each module's SN, type, group number and index,
 * padded to 238 bytes. ConverToSN and GetBytesByString turn the SN hex text into bytes. mCEntities
 * must be filled before GeneratorData runs; results land in Sendentity, FileNum, CurrentRSDNum and
 * SendDatalist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace LORNEREX.Inverter.Model
{
    public class DeviceEntity
    {
        public string SN {  get; set; }
        public int slaveID {  get; set; }
        public int Sum {  get; set; }
        public List<MCEntity> mCEntities { get; set; } = new List<MCEntity>();
        public List<List<Byte>> SendDatalist { get; set; }

        public byte[] FileNum { get; set; }

        public List<byte[]> CurrentRSDNum = new List<byte[]>();  // 16bit/ushort
        public List<List<MCEntity>> Sendentity {  get;set; } = new List<List<MCEntity>>();
        public int packnum = 0;
        public int currentpacknum = 0;
        public int Length = 0;
        public int COMLength = 0;

        /// <summary>
        /// 把16进制的SN转byte[]
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static Byte[] ConverToSN(string str)
        {
            try
            {
                // Zero-width spaces are stripped first so they cannot end up inside a hex pair.
                str = str.Replace("\u200B", "");
                int index = 0;
                // The SN is read as six two-character pairs and any characters after the twelfth
                // are ignored, e.g. "0A1B2C3D4E5F" gives 0A 1B 2C 3D 4E 5F.
                string str1 = new(str.Skip(index).Take(2).ToArray());
                index += 2;
                string str2 = new(str.Skip(index).Take(2).ToArray());
                index += 2;
                string str3 = new(str.Skip(index).Take(2).ToArray());
                index += 2;
                char[] char1 = str.Skip(index).Take(2).ToArray();
                string str4 = new(str.Skip(index).Take(2).ToArray());
                char[] char2 = str.Skip(index).Take(2).ToArray();
                index += 2;
                char[] char3 = str.Skip(index).Take(2).ToArray();
                string str5 = new(char3);
                index += 2;
                string str6 = new(str.Skip(index).Take(2).ToArray());
                index += 2;
                return GetBytesByString(new string[] { str1, str2, str3, str4, str5, str6 });
            }
            catch (Exception ex)
            {
                // Any exception, such as a null SN or a pair that is not valid hex, makes the
                // method return null instead of a partial array.
                return null;
            }
        }

        public void GeneratorData(int length=10)
        {

            Length = length;
            int Count = mCEntities.Count();
            // Ceiling division: with 25 modules and length 10, this gives 2 and then 3 groups.
            int GGroupNum = Count / Length;
            if (Count % Length > 0) GGroupNum++;
            int DataGroupNum = Count / Length;
            if (Count % Length > 0) DataGroupNum++;
            for (int i = 0; i < GGroupNum; i++)
            {
                Sendentity.Add(new List<MCEntity>());
            }

            // j moves to the next group once i reaches (j+1)*Length, so modules 0–9 go to group 0,
            // 10–19 to group 1, and so on, matching i / Length used below.
            for (int i = 0,j=0; j < GGroupNum && i < Count; i++)
            {
                if (i < ((j+1) * Length)) Sendentity[j].Add(mCEntities[i]);
                else
                {
                    j++;
                    Sendentity[j].Add(mCEntities[i]);
                }
            }

            // One entry per group, so 20 modules with length 10 give 2 entries of 10.
            int number = GGroupNum;

            // The total module count as two big-endian bytes, e.g. 25 gives 00 19.
            FileNum = ConvertUshortToBytes(new ushort[1] { (ushort)mCEntities.Count() });
            for (int i = 0; i < number; i++)
            {
                if (i+1 == number)
                {
                    // The last group gets the remainder: 25 modules with length 10 give 25 - 2*10
                    // = 5, i.e. 00 05; the earlier groups get 00 0A.
                    CurrentRSDNum.Add(ConvertUshortToBytes(new ushort[1] { (ushort)(mCEntities.Count - (number - 1) * Length) }));
                }
                else
                {
                    CurrentRSDNum.Add(ConvertUshortToBytes(new ushort[1] { (ushort)Length }));
                }
            }

            SendDatalist = new();
            for(int i=0;i< DataGroupNum; i++)
            {
                SendDatalist.Add(new List<byte>());
            }

            for (int i=0;i< mCEntities.Count; i++)
            {
                // Each module adds a 10-byte record: 6 SN bytes, a type byte (1 when Type is 1,
                // otherwise 2), the group number as one byte and the index as two bytes.
                SendDatalist[i / Length].AddRange(ConverToSN(mCEntities[i].SN));
                SendDatalist[i / Length].Add(mCEntities[i].Type==1?(byte)1:(byte)2);
                SendDatalist[i / Length].Add((byte)mCEntities[i].GroupNum);
                // The index is cut to a ushort, and reversing BitConverter's bytes gives high byte
                // first on little-endian hosts.
                SendDatalist[i / Length].AddRange(BitConverter.GetBytes((ushort)mCEntities[i].index).Reverse());
            }


            for(int i = 0; i < SendDatalist.Count; i++)
            {
                // Groups are padded with 0xFF up to 238 bytes: ten 10-byte records make 100 bytes
                // plus 138 padding bytes. A group already at or over 238 bytes is left as is.
                if (SendDatalist[i].Count< 238)
                {
                    for(int j = SendDatalist[i].Count; j < 238; j++)
                    {
                        SendDatalist[i].Add(0xff);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each ushort high byte first, e.g. 0x1234 becomes 12 34, so n values give 2n
        /// bytes.
        /// </summary>
        public byte[] ConvertUshortToBytes(ushort[] ushorts)
        {
            var result = new List<byte>();
            for (int i = 0; i < ushorts.Length; i++)
            {
                ushort u = ushorts[i];
                byte[] bytes = new byte[2];
                bytes[0] = (byte)(u >> 8);
                bytes[1] = (byte)u;
                result.AddRange(bytes);
            }
            return result.ToArray();
        }

        /// <summary>
        /// 16进制string数组转Byte[]
        /// </summary>
        /// <param name="hexstring"></param>
        /// <returns></returns>
        public static Byte[] GetBytesByString(String[] hexstring)
        {
            // Each string is parsed as one base-16 byte, so each element must fit 00–FF.
            try
            {
                string[] hexChars = hexstring;
                List<byte> datas = new List<byte>();
                // 遍历每个十六进制字符
                foreach (string hex in hexChars)
                {
                    // 将十六进制字符转换为字节
                    datas.Add(Convert.ToByte(hex, 16));
                }
                return datas.ToArray();
            }
            catch (Exception ex)
            {
                // One bad element returns null for the whole array rather than skipping it.
                return null;
            }
        }
    }

    public class MCEntity
    {
        public string SN { get; set; }
        public int GroupNum { get; set; }
        public int Type { get; set; }

        public int index {  get; set; }
    }
}
