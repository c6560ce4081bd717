/*
 * Prepares a firmware image for OTA transfer: appends the CRC16 from CommonHelper.CRCHelper to
 * OTABytes and splits the result into chunks of length bytes in byteslist. length must be set
 * before either generator runs. Each call appends the CRC to OTABytes again and adds more chunks
 * to byteslist, so the list reflects every call made on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORNEREX.Inverter.Model
{
    public class OTAEntity
    {
        public byte[] OTABytes {  get; set; }
        public byte[] SoftVersion {  get; set; }
        public string Target {  get; set; }
        public int length {  get;set; }
        public byte[] CRC {  get; set; }
        public List<OTAbyteLists> byteslist { get; set; } = new List<OTAbyteLists>();
        public byte[] FileNum { get; set; }

        public void GeneratorData()
        {
            // The CRC covers only the original image and is stored in CRC before being appended,
            // so the receiver can check the whole image.
            CRC=CommonHelper.CRCHelper.AddCRC16ByBytes(OTABytes.ToList(), true, true)!.ToArray();
            OTABytes = OTABytes.Concat(CRC).ToArray();
            // Ceiling division: if image plus CRC is 1002 bytes and length is 256, this gives 4
            // chunks.
            int group = OTABytes.Length/length+(OTABytes.Length% length>0?1:0);
            for (int i = 0; i < group; i++)
            {
                if (i < group)
                {
                    // Take stops at the end of the data, so the last chunk can be shorter: 256,
                    // 256, 256 and 234 in the example above.
                    Byte[] b= OTABytes.Skip(i*length).Take(length).ToArray();
                    byteslist.Add(new OTAbyteLists() { bytes=b,Length=b.Length});
                }
                else
                {
                    Byte[] b = OTABytes.Skip(i * length).ToArray();
                    byteslist.Add(new OTAbyteLists() { bytes = b,Length=b.Length });
                }
            }
        }

        //反锁组件使用，差别在于，长度不足用FF补
        public void GeneratorData485()
        {
            CRC = CommonHelper.CRCHelper.AddCRC16ByBytes(OTABytes.ToList(), true, true).ToArray();
            OTABytes = OTABytes.Concat(CRC).ToArray();
            int group = OTABytes.Length / length + (OTABytes.Length % length > 0 ? 1 : 0);
            for (int i = 0; i < group; i++)
            {
                // Every chunk but the last is cut at full length; the last is handled separately
                // so it can be padded.
                if (i < group-1)
                {
                    Byte[] b = OTABytes.Skip(i * length).Take(length).ToArray();
                    byteslist.Add(new OTAbyteLists() { bytes = b,Length = b.Length});
                }
                else
                {
                    Byte[] b = OTABytes.Skip(i * length).ToArray();
                    // The last chunk is filled with 0xFF up to length, e.g. 234 data bytes plus 22
                    // padding bytes. When the data divides evenly, no padding is added, so every
                    // chunk here has exactly length bytes.
                    int haveadd = length-b.Length;
                    List<byte> bytes = new List<byte>();
                    for(int a = 0; a < haveadd; a++)
                    {
                        bytes.Add(0xff);
                    }
                    List<byte>end= b.ToList();
                    end.AddRange(bytes);

                    b = end.ToArray();
                    byteslist.Add(new OTAbyteLists() { bytes = b,Length = b.Length});

                }
            }
        }

    }
    public class OTAbyteLists
    {
        public byte[] bytes { get; set; }
        public int Length { get; set; }
    }
}
