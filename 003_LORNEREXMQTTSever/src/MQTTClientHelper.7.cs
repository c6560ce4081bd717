using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.MQTTSever.Class;
using MQTTnet.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading.Tasks;

namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        public Inverter.Model.DevType type;

        /// <summary>
        /// Maps a four-character message type code to the inverter command it answers. Codes
        /// shorter or longer than four characters give NoCMD; a four-character code not listed
        /// throws ArgumentOutOfRangeException, so the caller must catch it.
        /// </summary>
        public InverterCMD GetCMDByType(string type,JObject obj)
        {
            // A null type throws NullReferenceException here rather than returning NoCMD.
            if (type.Length != 4)
                return InverterCMD.NoCMD;
            // Matching is case-sensitive: "000a" is not "000A" and falls through to the throw.
            switch (type)
            {
                case "0001":
                    return InverterCMD.ReadSN;
                case "0002":
                    return InverterCMD.ReadSN_E;
                case "0003":
                    return InverterCMD.ReadSN_Env;
                case "0004":
                    return InverterCMD.WriteSN;
                case "0005":
                    return InverterCMD.WriteSN;
                case "0006":
                    return InverterCMD.ReadSlaveID;
                case "0007":
                    return InverterCMD.ReadSlaveID;
                // Only this code reads the message body; obj must hold msg.data as a string, or
                // indexing throws.
                case "0008":
                    {
                        // A data value of "0000" picks the success commands, anything else the
                        // error commands.
                        if (obj["msg"]["data"].Value<string>().Equals("0000"))
                        {
                            // Whether msg carries an MCSN field picks between the two command
                            // variants, in both branches.
                            if (obj["msg"]["MCSN"] == null)
                                return InverterCMD.OTA_DC2;
                            else
                                return InverterCMD.OTA_DC;
                        }
                        else
                        {
                            if (obj["msg"]["MCSN"] == null)
                                return InverterCMD.OTA_DC_Err2;
                            else
                                return InverterCMD.OTA_DC_Err;
                        }
                    }
                case "0009":
                    return InverterCMD.OTA_MC;
                case "000A":
                    return InverterCMD.WriteSlaveID;
                case "000B":
                    return InverterCMD.WriteSlaveID;
                case "000C":
                    return InverterCMD.WriteSlaveID_Env;
                case "000D":
                    return InverterCMD.WriteSlaveID_Env;
                case "000E":
                    return InverterCMD.ReadSC;
                case "000F":
                    return InverterCMD.ReadSC;
                case "0010":
                    return InverterCMD.CheckTime;
                case "0011":
                    return InverterCMD.CheckTime;
                case "0012":
                    return InverterCMD.ClearAlComand;
                case "0013":
                    return InverterCMD.ClearAlComand;
                case "0014":
                    return InverterCMD.ClearCurrentTime;
                case "0015":
                    return InverterCMD.ClearCurrentTime;
                case "0016":
                    return InverterCMD.OpenCMD;
                case "0017":
                    return InverterCMD.OpenCMD;
                case "0018":
                    return InverterCMD.CloseCMD;
                case "0019":
                    return InverterCMD.CloseCMD;
                case "001A":
                    return InverterCMD.ReadFlag;
                case "001B":
                    return InverterCMD.ReadFlag;
                case "001C":
                    return InverterCMD.ReadData;
                case "001D":
                    return InverterCMD.ReadData;
                // Codes "001E" and "001F" are not listed and reach the throw.
                case "0020":
                    return InverterCMD.ReadInfo;
                case "0021":
                    return InverterCMD.ReadInfo;
                case "0022":
                    return InverterCMD.ReadInfo_E;
                case "0023":
                    return InverterCMD.ReadInfo_E;
                case "0024":
                    return InverterCMD.Read_Env;
                case "0025":
                    return InverterCMD.Read_Env;
                case "1011":
                    return InverterCMD.SetParameter;
                case "1012":
                    return InverterCMD.SetParameter;
                case "1013":
                    return InverterCMD.SetParameter_E;
                case "1014":
                    return InverterCMD.SetParameter_E;
                case "1015":
                    return InverterCMD.ReadFlag_Env;
                case "1016":
                    return InverterCMD.ReadFlag_Env;
                case "1017":
                    return InverterCMD.SetSPEsParameter;
                case "1018":
                    return InverterCMD.SetSPEsParameter;
                case "1019":
                    return InverterCMD.OTA_DC_ByMCU;
                case "101A":
                    return InverterCMD.OTA_DC_ByMCU;
                case "2001":
                    return InverterCMD.ReadRunParameter;
                case "2002":
                    return InverterCMD.ReadRunParameter_E;
                case "2003":
                    return InverterCMD.ReadRunParameter_E;
                case "2004":
                    return InverterCMD.ReadMC_RunParameter;
                case "2005":
                    return InverterCMD.ReadMC_RunParameter;
            }
            // Reached by any four-character code with no case above, e.g. "0026" or "1010".
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        /// <summary>
        /// Parses each incoming payload as JSON, resolves its command and queues it for later
        /// handling; nothing is answered here.
        /// </summary>
        private async Task Client_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            try
            {
                var text = Encoding.UTF8.GetString(arg.ApplicationMessage.Payload);
                ReactLog($"收到: {text}");
                // A payload that is not a JSON object, or lacks "type", throws and is only logged,
                // so the message is dropped.
                var obj = JsonConvert.DeserializeObject<JObject>(text);
                var type = obj["type"].Value<string>();
                var r = InverterCMD.NoCMD;
                // An unknown four-character type throws here, so it is never enqueued.
                r = GetCMDByType(type, obj);
                // The raw text is queued together with its type and command so the consumer can
                // parse the body again.
                DealQueue.Enqueue(new ReciveEntity { ReciveData = text, Type = type, CMD = r });
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                this.infoLog(ex.ToString());
            }
        }
    }
}
