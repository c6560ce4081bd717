/*
 * Checks that MQTTClientHelper.GetCMDByType turns the four-character type code of a message into
 * its InverterCMD. Most commands own a pair of codes, a request and its reply, and both must map
 * to the same command. Code 0008 alone is split by its msg: data '0000' means open and 'ff00'
 * means close, while MCSN names one module and its absence means all of them. A short code and an
 * unknown code are checked for their different outcomes.
 */
using LORNEREX.Inverter.CMD;
using LORNEREX.MQTTSever;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LORNEREX.Tests
{
    public class GetCMDByTypeTests
    {
        static readonly MQTTClientHelper Client = new MQTTClientHelper();

        [Theory]
        [InlineData("0001", InverterCMD.DC_CheckTime)]
        [InlineData("0002", InverterCMD.SC_ReportInfo)]
        [InlineData("0003", InverterCMD.heartbeat)]
        [InlineData("0004 0005", InverterCMD.DC_ReadMeter)]
        [InlineData("0006 0007", InverterCMD.DC_ReadMeterInstance)]
        [InlineData("0008", InverterCMD.MC_OpenAll, "{'data':'0000'}")]
        [InlineData("0008", InverterCMD.MC_Open, "{'data':'0000','MCSN':'A1'}")]
        [InlineData("0008", InverterCMD.MC_CloseAll, "{'data':'ff00'}")]
        [InlineData("0008", InverterCMD.MC_Close, "{'data':'ff00','MCSN':'A1'}")]
        [InlineData("0009", InverterCMD.MC_ClearCurrent)]
        [InlineData("000A 000B", InverterCMD.DC_SlaveIDWrite)]
        [InlineData("000C 000D", InverterCMD.DC_ReadRecord)]
        [InlineData("000E 000F", InverterCMD.DC_WriteRecord)]
        [InlineData("0010 0011", InverterCMD.DC_ReadInfo)]
        [InlineData("0012 0013", InverterCMD.DC_ReadRunningParameter)]
        [InlineData("0014 0015", InverterCMD.DC_SetRunningParameter)]
        [InlineData("0016 0017", InverterCMD.MC_ReadRunningParameter)]
        [InlineData("0018 0019", InverterCMD.MC_SetRunningParameter)]
        [InlineData("001A 001B", InverterCMD.OTA)]
        [InlineData("001C 001D", InverterCMD.SC_DBM)]
        [InlineData("001E 001F", InverterCMD.ReSet)]
        [InlineData("0020 0021", InverterCMD.AlarmReport)]
        [InlineData("0022 0023", InverterCMD.ClearAlarm)]
        [InlineData("0024 0025", InverterCMD.ClearAllAlarm)]
        [InlineData("1011 1012", InverterCMD.DC_ReadSN)]
        [InlineData("1013 1014", InverterCMD.DC_WriteSN)]
        [InlineData("1015 1016", InverterCMD.MC_ReadSN)]
        [InlineData("1017 1018", InverterCMD.DC_SlaveIDRead)]
        [InlineData("1019 101A", InverterCMD.SwitchMode)]
        [InlineData("2001", InverterCMD.SC_ReadInfo)]
        [InlineData("2002 2003", InverterCMD.SC_ReadDSPParameter)]
        [InlineData("2004 2005", InverterCMD.SC_WriteDSPParameter)]
        public void MapsEachReplyCodeToItsCommand(string codes, InverterCMD expected, string msg = "{}")
        {
            foreach (var code in codes.Split(' '))
            {
                // The message carries the code as type and the case's msg, which is empty unless
                // the case supplies one, since only 0008 needs its fields.
                var obj = new JObject { ["type"] = code, ["msg"] = JObject.Parse(msg) };
                Assert.Equal(expected, Client.GetCMDByType(code, obj));
            }
        }

        [Fact]
        public void ShortCodeIsNoCommandAndUnknownCodeThrows()
        {
            // A three-character code gives InverterCMD.Count as a no-command value, while the
            // well-formed but unmapped code 0026 throws ArgumentOutOfRangeException.
            Assert.Equal(InverterCMD.Count, Client.GetCMDByType("001", new JObject()));
            Assert.Throws<ArgumentOutOfRangeException>(() => Client.GetCMDByType("0026", new JObject()));
        }
    }
}
