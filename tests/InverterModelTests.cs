/*
 * Tests the inverter model: DeviceEntity cuts a module list into fixed-size packets, and OTAEntity
 * cuts a firmware image into chunks that carry its CRC. It also covers InverterFactory,
 * OperatorResult, and the saving and loading of the MQTT and timeout settings. The settings test
 * writes the shared Global.config to Config/MQTTConfig.json under the current folder and reads it
 * back through a fresh MQTTConfig, so it changes a file that other runs see.
 */
using LORNEREX.CommonHelper;
using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever;
using LORNEREX.MQTTSever.Config;
using Xunit;

namespace LORNEREX.Tests
{
    public class InverterModelTests
    {
        [Fact]
        public void ModuleListIsCutIntoPacketsOfTen()
        {
            var device = new DeviceEntity();
            for (int i = 0; i < 25; i++)
            {
                device.mCEntities.Add(new MCEntity { SN = $"A1B2C3D4E5{i:X2}", Type = i % 3, GroupNum = 0x102, index = i + 1 });
            }
            // With ten modules per packet, 25 modules give packets of 10, 10 and 5; FileNum holds
            // the total 25 = 0x0019 and CurrentRSDNum holds each packet's count, both as two
            // big-endian bytes.
            device.GeneratorData(10);

            Assert.Equal(new[] { 10, 10, 5 }, device.Sendentity.Select(p => p.Count));
            Assert.Equal(new byte[] { 0x00, 0x19 }, device.FileNum);
            Assert.Equal(new[] { "000A", "000A", "0005" }, device.CurrentRSDNum.Select(b => ByteHelper.ToHexStrFromByteWithOutEmpty(b)));
            // Every packet is 238 bytes whatever its count; the third holds 5 × 10 = 50 module
            // bytes, and the rest is 0xFF.
            Assert.All(device.SendDatalist, p => Assert.Equal(238, p.Count));
            // Each module is its 6 SN bytes, line (1, else 2), group (low byte) and index, big-endian.
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0x0A, 0x01, 0x02, 0x00, 0x0B }, device.SendDatalist[1].Take(10));
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0x14, 0x02, 0x02, 0x00, 0x15 }, device.SendDatalist[2].Take(10));
            Assert.All(device.SendDatalist[2].Skip(50), b => Assert.Equal(0xFF, b));

            // Each ushort becomes two bytes high first, so 0xFF gives 00 FF; ConverToSN reads
            // twelve hex characters in either case into six bytes, and bad hex gives null.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x00, 0xFF }, device.ConvertUshortToBytes(new ushort[] { 0x1234, 0xFF }));
            Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0xAB }, DeviceEntity.ConverToSN("0102030405ab"));
            Assert.Null(DeviceEntity.ConverToSN("01020304GG06"));
            Assert.Null(DeviceEntity.GetBytesByString(new[] { "XY" }));
        }

        [Fact]
        public void FirmwareIsCutIntoChunksWithItsCrc()
        {
            // A 1000-byte image plus two CRC bytes is 1002 bytes, which in chunks of 239 gives
            // four full chunks and 1002 - 956 = 46 bytes left over.
            var image = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            var ota = new OTAEntity { OTABytes = image, length = 239 };
            ota.GeneratorData();
            // CRC16 (Modbus) of the image is 0x04BC, appended high byte first.
            Assert.Equal(new byte[] { 0x04, 0xBC }, ota.CRC);
            Assert.Equal(new[] { 239, 239, 239, 239, 46 }, ota.byteslist.Select(c => c.Length));
            Assert.Equal(image.Concat(new byte[] { 0x04, 0xBC }), ota.byteslist.SelectMany(c => c.bytes));

            var ota485 = new OTAEntity { OTABytes = image, length = 239 };
            // GeneratorData485 pads the last chunk to the full 239 bytes instead: 44 image bytes,
            // the two CRC bytes at offsets 44 and 45, then 0xFF.
            ota485.GeneratorData485();
            Assert.Equal(new[] { 239, 239, 239, 239, 239 }, ota485.byteslist.Select(c => c.Length));
            var last = ota485.byteslist[4].bytes;
            Assert.Equal(new byte[] { 0x04, 0xBC }, last.Skip(44).Take(2));
            Assert.All(last.Skip(46), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void FactoryAndResults()
        {
            var inverter = new Inverter_MQTT();
            // The factory returns the same object when it is an inverter, and null for anything
            // else, null included.
            Assert.Same(inverter, InverterFactory.CreatInverter(inverter));
            Assert.Null(InverterFactory.CreatInverter(new object()));
            Assert.Null(InverterFactory.CreatInverter(null));

            // A failure built from an exception takes the exception's message as Reason; a success
            // keeps its value in result and leaves Datas null.
            var fail = OperatorResult.CreatFailResult(new TimeoutException("late"));
            Assert.False(fail.IsSuccess);
            Assert.Equal("late", fail.Reason);
            Assert.Equal("why", OperatorResult.CreatFailResult("why").Reason);
            Assert.Equal(InverterCMD.OTA, OperatorResult.CreatFailResult(InverterCMD.OTA).CMD);
            var ok = OperatorResult.CreatSuccessResult(InverterCMD.SC_DBM, 5);
            Assert.True(ok.IsSuccess);
            Assert.Equal(5, ok.result);
            Assert.Null(ok.Datas);
            Assert.Equal("x", OperatorResult.CreatSuccessResult((object)"x").result);
            Assert.True(OperatorResult.CreatSuccessResult(InverterCMD.ReSet).IsSuccess);
        }

        [Fact]
        public void SettingsFilesRoundTrip()
        {
            Global.config.InverterIP = "10.1.2.3";
            Global.config.InverterPort = 8899;
            Assert.True(Global.config.Save());
            Assert.True(File.Exists(Path.Combine(Environment.CurrentDirectory, "Config", "MQTTConfig.json")));
            var mqtt = new MQTTConfig().Init<MQTTConfig>();
            Assert.Equal("10.1.2.3", mqtt.InverterIP);
            Assert.Equal(8899, mqtt.InverterPort);

            var dir = Path.Combine(Path.GetTempPath(), $"lornerex_cfg_{Guid.NewGuid():N}");
            Directory.CreateDirectory(dir);
            string first = Path.Combine(dir, "a.json"), copy = Path.Combine(dir, "b.json");
            var timeout = new TimeOutConfig { DC_ReadSN = 1234, SC_DBM = 2345 };
            Assert.True(timeout.SaveByPath(first));
            Assert.True(timeout.SaveAsByPath(copy));
            timeout.DC_ReadSN = 999;
            Assert.True(timeout.Save());
            // Save still writes the first path; the copy keeps the older value.
            Assert.Equal(999, new TimeOutConfig().InitByPath<TimeOutConfig>(first).DC_ReadSN);
            var fromCopy = new TimeOutConfig().InitByPath<TimeOutConfig>(copy);
            Assert.Equal(1234, fromCopy.DC_ReadSN);
            Assert.Equal(2345, fromCopy.SC_DBM);
            // Loading a missing file gives null, and saving into a missing folder gives false.
            Assert.Null(new TimeOutConfig().InitByPath<TimeOutConfig>(Path.Combine(dir, "none.json")));
            Assert.False(timeout.SaveByPath(Path.Combine(dir, "no", "c.json")));
            Directory.Delete(dir, true);
        }
    }
}
