/*
 * Turns each incoming MQTT message into a queued work item. The receive handler decodes the
 * payload as UTF-8 JSON, reads its "type" field and maps it to an inverter command through
 * GetCMDByType. It then enqueues the text, type and command on DealQueue. Most commands have two
 * type codes, while code 0008 inspects the message body to choose between open and close and
 * between single and all. Any failure in decoding, parsing or mapping is logged, and that message
 * never reaches the queue.
 */
using LORNEREX.Inverter;
using LORNEREX.Inverter.CMD;
using LORNEREX.MQTTSever.Class;
using MQTTnet;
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
        /// <summary>
        /// Maps a four-character message type code to the inverter command it answers. Codes
        /// shorter or longer than four characters give Count; a four-character code not listed
        /// throws ArgumentOutOfRangeException, so the caller must catch it.
        /// </summary>
        public InverterCMD GetCMDByType(string type,JObject obj)
        {
            // A null type throws NullReferenceException here rather than returning Count.
            if (type.Length != 4)
                return InverterCMD.Count;
            // Most commands are reached by a pair of codes; for example 0004 and 0005 both give
            // DC_ReadMeter. Only 0001, 0002, 0003 and 2001 have a code of their own.
            switch (type)
            {
                case "0001":
                    return InverterCMD.DC_CheckTime;
                case "0002":
                    return InverterCMD.SC_ReportInfo;
                case "0003":
                    return InverterCMD.heartbeat;
                case "0004":
                    return InverterCMD.DC_ReadMeter;
                case "0005":
                    return InverterCMD.DC_ReadMeter;
                case "0006":
                    return InverterCMD.DC_ReadMeterInstance;
                case "0007":
                    return InverterCMD.DC_ReadMeterInstance;
                // If msg or its data field is missing, this lookup throws, and the receive handler
                // logs the error and drops the message.
                case "0008":
                    {
                        // A data value of "0000" picks the open commands, anything else the
                        // close commands.
                        if (obj["msg"]["data"].Value<string>().Equals("0000"))
                        {
                            // Without an MCSN field in msg, the All variant is returned; with one,
                            // the single-target variant. For example, data "0000" with MCSN
                            // present gives MC_Open.
                            if (obj["msg"]["MCSN"] == null)
                                return InverterCMD.MC_OpenAll;
                            else
                                return InverterCMD.MC_Open;
                        }
                        else
                        {
                            if (obj["msg"]["MCSN"] == null)
                                return InverterCMD.MC_CloseAll;
                            else
                                return InverterCMD.MC_Close;
                        }
                    }
                case "0009":
                    return InverterCMD.MC_ClearCurrent;
                case "000A":
                    return InverterCMD.DC_SlaveIDWrite;
                case "000B":
                    return InverterCMD.DC_SlaveIDWrite;
                case "000C":
                    return InverterCMD.DC_ReadRecord;
                case "000D":
                    return InverterCMD.DC_ReadRecord;
                case "000E":
                    return InverterCMD.DC_WriteRecord;
                case "000F":
                    return InverterCMD.DC_WriteRecord;
                case "0010":
                    return InverterCMD.DC_ReadInfo;
                case "0011":
                    return InverterCMD.DC_ReadInfo;
                case "0012":
                    return InverterCMD.DC_ReadRunningParameter;
                case "0013":
                    return InverterCMD.DC_ReadRunningParameter;
                case "0014":
                    return InverterCMD.DC_SetRunningParameter;
                case "0015":
                    return InverterCMD.DC_SetRunningParameter;
                case "0016":
                    return InverterCMD.MC_ReadRunningParameter;
                case "0017":
                    return InverterCMD.MC_ReadRunningParameter;
                case "0018":
                    return InverterCMD.MC_SetRunningParameter;
                case "0019":
                    return InverterCMD.MC_SetRunningParameter;
                case "001A":
                    return InverterCMD.OTA;
                case "001B":
                    return InverterCMD.OTA;
                case "001C":
                    return InverterCMD.SC_DBM;
                case "001D":
                    return InverterCMD.SC_DBM;
                case "001E":
                    return InverterCMD.ReSet;
                case "001F":
                    return InverterCMD.ReSet;
                case "0020":
                    return InverterCMD.AlarmReport;
                case "0021":
                    return InverterCMD.AlarmReport;
                case "0022":
                    return InverterCMD.ClearAlarm;
                case "0023":
                    return InverterCMD.ClearAlarm;
                case "0024":
                    return InverterCMD.ClearAllAlarm;
                case "0025":
                    return InverterCMD.ClearAllAlarm;
                case "1011":
                    return InverterCMD.DC_ReadSN;
                case "1012":
                    return InverterCMD.DC_ReadSN;
                case "1013":
                    return InverterCMD.DC_WriteSN;
                case "1014":
                    return InverterCMD.DC_WriteSN;
                case "1015":
                    return InverterCMD.MC_ReadSN;
                case "1016":
                    return InverterCMD.MC_ReadSN;
                case "1017":
                    return InverterCMD.DC_SlaveIDRead;
                case "1018":
                    return InverterCMD.DC_SlaveIDRead;
                case "1019":
                    return InverterCMD.SwitchMode;
                case "101A":
                    return InverterCMD.SwitchMode;
                case "2001":
                    return InverterCMD.SC_ReadInfo;
                case "2002":
                    return InverterCMD.SC_ReadDSPParameter;
                case "2003":
                    return InverterCMD.SC_ReadDSPParameter;
                case "2004":
                    return InverterCMD.SC_WriteDSPParameter;
                case "2005":
                    return InverterCMD.SC_WriteDSPParameter;
            }
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }

        /// <summary>
        /// There is no await in the body, so all of the parsing and enqueueing finishes
        /// synchronously before the returned task completes.
        /// </summary>
        private async Task Client_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            try
            {
                // Invalid JSON makes DeserializeObject throw into the catch below, so malformed
                // payloads are only logged.
                var text = Encoding.UTF8.GetString(arg.ApplicationMessage.Payload);
                ReactLog($"收到: {text}");
                var obj = JsonConvert.DeserializeObject<JObject>(text);
                // A message with no type field makes this lookup throw, so it is logged and never
                // enqueued.
                var type = obj["type"].Value<string>();
                // The Count default is overwritten at once. Count is also what GetCMDByType
                // returns for a code that is not four characters long, and such messages are still
                // enqueued with CMD set to Count.
                var r = InverterCMD.Count;
                r = GetCMDByType(type, obj);
                // This handler only parses, maps and enqueues; acting on the command is left to
                // whatever drains DealQueue.
                DealQueue.Enqueue(new ReciveEntity { ReciveData = text, Type = type, CMD = r });
            }
            catch (Exception ex)
            {
                // The exception is recorded in both logs and does not leave the event handler.
                ErrorLog.RecordError(ex);
                this.infoLog(ex.ToString());
            }
        }
    }
}
