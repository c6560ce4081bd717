/*
 * Builds JSON command messages for data-collector, meter-controller, DSP-parameter, serial-number
 * and OTA operations, and runs the MQTT client connection that carries them. Each Generater method
 * fills an envelope of type, seq, dev and msg from OperatorData and puts the serialized text on
 * RequestQueue as a RequestEntity. Except for the time check, it then returns what WaitForResult
 * yields for the same InverterCMD. Incoming messages reach Client_ApplicationMessageReceivedAsync
 * through the handlers that Init attaches to _client. The connect and disconnect handlers keep
 * IsConencted current, and the shared re flag lets StopAsync prevent the automatic reconnect.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Config;
using LORNEREX.MQTTSever.Class;
using LORNEREX.CommonHelper;
using MQTTnet.Packets;
using LORNEREX.Inverter.CMD;
using Newtonsoft.Json.Linq;
using MQTTnet.Protocol;
using MQTTnet;
namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        #region 读取数据类型
        /// <summary>
        /// Asks for the collector's information with message type 0010, whose msg carries only
        /// devSN, and allows three retries.
        /// </summary>
        private OperatorResult GeneraterDC_ReadInfo(OperatorData data)
        {
            try
            {
                // Every builder in this file sends seq 1, so the InverterCMD given to
                // WaitForResult is the only per-request key visible here. The msg object is
                // created empty and filled after the initializer.
                JObject res = new JObject()
                {
                    { "type","0010"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                string sendData = res.ToString();
                // The request is queued before WaitForResult is called with the same command. The
                // calling thread stays in this method until WaitForResult returns, and its result
                // becomes this method's result.
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_ReadInfo, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_ReadInfo });
                return WaitForResult(InverterCMD.DC_ReadInfo);
            }
            catch (Exception ex)
            {
                // Any exception here, including one caused by a null member of data, is logged and
                // returned as a fail result, so callers receive an OperatorResult rather than an
                // exception.
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// Type 0006 request for one meter index. The body matches the type 0004 builder below
        /// except for the type, the command and the retry count.
        /// </summary>
        private OperatorResult GeneraterDC_ReadMeterInstance(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0006"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["indexList"] = new JArray();
                JObject jo = new JObject();
                // Only MeterIndex[0] is sent, so indexList always holds one entry. An empty
                // MeterIndex throws here, and the catch turns that into a logged fail result.
                jo["index"] = data.meterEntity.MeterIndex[0];
                (res["msg"]["indexList"] as JArray).Add(jo);
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_ReadMeterInstance, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_ReadMeterInstance });
                return WaitForResult(InverterCMD.DC_ReadMeterInstance);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }

        }
        /// <summary>
        /// Type 0004 meter read. It is built the same way as the 0006 request: devSN plus a
        /// one-element indexList holding the first meter index.
        /// </summary>
        private OperatorResult GeneraterDC_ReadMeter(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0004"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["indexList"] = new JArray();
                JObject jo = new JObject();
                jo["index"] = data.meterEntity.MeterIndex[0];
                (res["msg"]["indexList"] as JArray).Add(jo);
                string sendData = res.ToString();
                // RetryTime is 0 here, where the 0006 request uses 3.
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_ReadMeter, CareRecive = true, RetryTime = 0, timeout = TimeOut.DC_ReadMeter });
                return WaitForResult(InverterCMD.DC_ReadMeter);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }

        }
        #endregion
        #region 写入数据类型


        /// <summary>
        /// Type 0008 with data "ff00" addressed to one controller by MCSN. MC_Open sends the same
        /// type with "0000", so the data value is the only field that tells the two commands apart.
        /// </summary>
        private OperatorResult GeneraterMC_Close(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0008"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["MCSN"] = data.MC_SN;
                res["msg"]["data"] = "ff00";
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.MC_Close, CareRecive = true, RetryTime = 3, timeout = TimeOut.MC_Close });
                return WaitForResult(InverterCMD.MC_Close);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }


        /// <summary>
        /// Also type 0008 with data "0000", like MC_Open, but sent without MCSN.
        /// </summary>
        private OperatorResult GeneraterMC_OpenAll(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0008"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                // Leaving MCSN out is the only difference from the MC_Open message.
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["data"] = "0000";
                string sendData = res.ToString();
                // No retries, unlike MC_Open and MC_Close, which use 3.
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.MC_OpenAll, CareRecive = true, RetryTime = 0, timeout = TimeOut.MC_OpenAll });
                return WaitForResult(InverterCMD.MC_OpenAll);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }


        /// <summary>
        /// Single-controller counterpart of MC_OpenAll: type 0008, data "0000", with MCSN included.
        /// </summary>
        private OperatorResult GeneraterMC_Open(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0008"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["MCSN"] = data.MC_SN;
                res["msg"]["data"] = "0000";
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.MC_Open, CareRecive = true, RetryTime = 3, timeout = TimeOut.MC_Open });
                return WaitForResult(InverterCMD.MC_Open);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// Type 0009 addressed by devSN and MCSN with data "0000". The envelope layout is the same
        /// as the 0008 switch commands.
        /// </summary>
        private OperatorResult GeneraterMC_ClearCurrent(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0009"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["MCSN"] = data.MC_SN;
                res["msg"]["data"] = "0000";
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.MC_ClearCurrent, CareRecive = true, RetryTime = 3, timeout = TimeOut.MC_ClearCurrent });
                return WaitForResult(InverterCMD.MC_ClearCurrent);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// Sends the local clock as separate fields in a type 0001 message. The msg carries no
        /// devSN.
        /// </summary>
        private OperatorResult GeneraterDC_CheckTime(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","0001"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                // Taking DateTime.Now once means every field comes from the same instant. Reading
                // it again for each field could mix values across a boundary. For example, reads
                // spanning 23:59:59 to 00:00:00 could pair the old hour with the new minute.
                var now = DateTime.Now;
                res["msg"]["Y"] = now.Year;
                res["msg"]["M"] = now.Month;
                res["msg"]["D"] = now.Day;
                res["msg"]["h"] = now.Hour;
                res["msg"]["m"] = now.Minute;
                res["msg"]["s"] = now.Second;
                string sendData = res.ToString();
                // CareRecive is false and WaitForResult is not called, so success is returned as
                // soon as the request is queued. The caller learns nothing about whether the
                // device replied.
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_CheckTime, CareRecive = false, RetryTime = 1, timeout = TimeOut.DC_CheckTime });
                return OperatorResult.CreatSuccessResult();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }








        /// <summary>
        /// 写入DSP参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// {"type":"2004","seq":1,"dev":2,"msg":{"devSN":"1609815001" ,"regAddr":"300" ,"regLen":2,"valList":[1,2]}}
        private OperatorResult GeneraterSC_WriteDSPParameter(OperatorData data)
        {
            try
            {
                // Built by assignment rather than an initializer. This request and the DSP read
                // use dev 2, where every other request in this file uses dev 1.
                JObject res = new JObject();
                res["type"] = "2004";
                res["seq"] = 1;
                res["dev"] = 2;
                res["msg"] = new JObject();
                res["msg"]["devSN"] = data.DC_SN;
                // regAddr is sent as a string, for example Addr 300 becomes "300", while regLen is
                // sent as a number.
                res["msg"]["regAddr"] = data.DSPData.Addr.ToString();
                // regLen comes from DSPData.Length and not from the number of values. The loop
                // below sends whatever dSPValues holds, so the two are only consistent if the
                // caller keeps them equal.
                res["msg"]["regLen"] = data.DSPData.Length;
                res["msg"]["valList"] = new JArray();
                // Values are added in list order, each taken from Recive_value. An empty dSPValues
                // produces an empty valList.
                for (int i = 0; i < data.DSPData.dSPValues.Count; i++)
                {
                    (res["msg"]["valList"] as JArray).Add(data.DSPData.dSPValues[i].Recive_value);
                }
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.SC_WriteDSPParameter, CareRecive = true, RetryTime = 3, timeout = TimeOut.SC_WriteDSPParameter });
                return WaitForResult(InverterCMD.SC_WriteDSPParameter);
            }
            catch (Exception ex)
            {
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// 读取DSP参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// {"type":"2002","seq":1,"dev":2,"msg":{"devSN":"1609815001" ,"regAddr":"7000" ,"regLen":1}}
        private OperatorResult GeneraterSC_ReadDSPParameter(OperatorData data)
        {
            try
            {
                // Type 2002 with dev 2 and only devSN, regAddr and regLen. No values are sent, and
                // the register contents are expected in the reply that WaitForResult handles.
                JObject res = new JObject()
                {
                    { "type","2002"},
                    { "seq",1},
                    { "dev" , 2},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["regAddr"] = data.DSPData.Addr.ToString();
                res["msg"]["regLen"] = data.DSPData.Length;


                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.SC_ReadDSPParameter, CareRecive = true, RetryTime = 3, timeout = TimeOut.SC_ReadDSPParameter });
                return WaitForResult(InverterCMD.SC_ReadDSPParameter);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// Type 1015 request whose index comes from MC_ReadSN_Index, which selects the controller
        /// serial number to read.
        /// </summary>
        private OperatorResult GeneraterMC_ReadSN(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","1015"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["index"] = data.MC_ReadSN_Index;

                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.MC_ReadSN, CareRecive = true, RetryTime = 3, timeout = TimeOut.MC_ReadSN });
                return WaitForResult(InverterCMD.MC_ReadSN);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        private OperatorResult GeneraterMC_WrtieSN(OperatorData data)
        {
            try
            {
                return OperatorResult.CreatFailResult();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// OTA升级，分包发送，每包等待应答
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GeneraterOTA(OperatorData data)
        {
            try
            {
                // length is assigned 239 before GeneratorData runs. byteslist, read only after
                // that call, supplies the packs sent below.
                data.OTAData.length = 239;
                data.OTAData.GeneratorData();

                // Packs are sent strictly one at a time: each is queued and its reply awaited
                // before the next is built.
                for (var i = 0; i < data.OTAData.byteslist.Count(); i++)
                {
                    JObject res = new JObject()
                    {
                        { "type","001A"},
                        { "seq",1},
                        { "dev" , 1},
                        { "msg",new JObject()},
                    };
                    res["msg"]["devSN"] = data.DC_SN;
                    res["msg"]["target"] = data.OTAData.Target;
                    // Every pack repeats the whole-image header. sv and crc are hex strings of the
                    // version and CRC bytes, and fSize is the full image length, not the pack
                    // length.
                    res["msg"]["sv"] = ByteHelper.ToHexStrFromByteWithOutEmpty(data.OTAData.SoftVersion, true);
                    res["msg"]["fSize"] = data.OTAData.OTABytes.Length;
                    res["msg"]["crc"] = ByteHelper.ToHexStrFromByteWithOutEmpty(data.OTAData.CRC, true);
                    res["msg"]["tPacks"] = data.OTAData.byteslist.Count();
                    // currPack is 1-based, so with three packs the messages carry currPack 1, 2
                    // and 3 and tPacks 3.
                    res["msg"]["currPack"] = i + 1;

                    res["msg"]["len"] = data.OTAData.byteslist[i].Length;
                    // The pack bytes travel as Base64 text, while len carries the pack's own
                    // Length field.
                    res["msg"]["data"] = ByteHelper.ConvertBytesToBase64string(data.OTAData.byteslist[i].bytes);

                    string sendData = res.ToString();
                    RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.OTA, CareRecive = true, RetryTime = 3, timeout = TimeOut.OTA });
                    // The first failed pack ends the upload. If pack 2 of 3 fails, pack 3 is never
                    // queued and a fail result without an exception is returned.
                    if (!WaitForResult(InverterCMD.OTA).IsSuccess)
                    {
                        return OperatorResult.CreatFailResult();
                    }

                }
                // Success is returned only after every pack's wait succeeded. A byteslist with no
                // entries sends nothing and still succeeds.
                return OperatorResult.CreatSuccessResult();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// 数采;写ID
        /// </summary>
        ///  {"type":"000A","seq":3,"dev":1,"msg":{"devSN":"2211096705","slaveID":"0018"}}
        private OperatorResult GeneraterDC_SlaveIDWrite(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","000A"},
                    { "seq",1},
                    { "dev" , 1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                // The ID is written as lowercase hex padded to four characters: DC_SlaveID 24
                // gives "18" and then "0018". PadLeft only pads, so 70000 gives the five-character
                // "11170".
                res["msg"]["slaveID"] = Convert.ToString(data.DC_SlaveID, 16).PadLeft(4, '0') ?? "";
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_SlaveIDWrite, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_SlaveIDWrite });
                return WaitForResult(InverterCMD.DC_SlaveIDWrite);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// Type 1013 message carrying devSN and a fixed index of 1.
        /// </summary>
        private OperatorResult GeneraterDC_WriteSN(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","1013"},
                    { "seq",1},
                    { "dev",1},
                    { "msg",new JObject()},
                };
                res["msg"]["devSN"] = data.DC_SN;
                res["msg"]["index"] = 1;
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_WriteSN, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_WriteSN });
                return WaitForResult(InverterCMD.DC_WriteSN);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// Type 1011 message whose msg holds only index 1, with no devSN.
        /// </summary>
        private OperatorResult GeneraterDC_ReadSN(OperatorData data)
        {
            try
            {
                JObject res = new JObject()
                {
                    { "type","1011"},
                    { "seq",1},
                    { "dev",1},
                    { "msg",new JObject()},
                };
                res["msg"]["index"] = 1;
                string sendData = res.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = sendData, CMD = InverterCMD.DC_ReadSN, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_ReadSN });
                return WaitForResult(InverterCMD.DC_ReadSN);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        #endregion

        /// <summary>
        /// Attaches the three client handlers. Each call attaches them again, so calling Init twice
        /// would run every handler twice per event.
        /// </summary>
        public void Init()
        {
            _client.ApplicationMessageReceivedAsync += _client_ApplicationMessageReceivedAsync;
            _client.ConnectedAsync += _client_ConnectedAsync;
            _client.DisconnectedAsync += _client_DisconnectedAsync;
        }
        /// <summary>
        /// 收到应答消息处理
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private async Task _client_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
        {
            // Client_ApplicationMessageReceivedAsync parses each message and queues it, so that
            // replies are later matched to the waiting requests.
            await Client_ApplicationMessageReceivedAsync(arg);

        }
        public async Task _client_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
        {
            // The connection flag is cleared before _State listeners are told, so a listener that
            // reads IsConencted sees the new state.
            IsConencted = false;
            _State.Invoke(this, false);

            ReactLog($"与服务器断开连接");
            // re is cleared while StopAsync disconnects, so a deliberate stop does not start an
            // automatic reconnect; any other drop reconnects after a second with the same options.
            if (re)
            {

                // A failed reconnect raises this handler again, so the client keeps trying once a
                // second until the broker answers.
                await Task.Delay(1000);
                try
                {
                    await _client.ConnectAsync(mqttClientOptions, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    ErrorLog.RecordError(ex);
                }
            }
        }

        /// <summary>
        /// IsConencted is set before _State is invoked, so listeners observe a connected client.
        /// </summary>
        public async Task _client_ConnectedAsync(MqttClientConnectedEventArgs arg)
        {

            IsConencted = true;
            _State.Invoke(this, true);
            ReactLog($"连接服务器成功");
            // A new session has no subscriptions, so the current device's up topic is subscribed
            // again, also for a device that came online while the client was away.
            if (!string.IsNullOrEmpty(CurrentSN))
            {
                // The topic has the form {type}/{CurrentSN}/up.
                await SubscribeTopics($"{type}/{CurrentSN}/up");
            }
        }

        /// <summary>
        /// Raises _Log and writes the InfoLog entry only when a _Log handler is attached. Without
        /// one, the message is not recorded at all.
        /// </summary>
        private void infoLog(string content)
        {
            if (_Log != null)
            {
                _Log.Invoke(this, content);

                InfoLog.RecordLog(content);
            }
        }
        /// <summary>
        /// Same rule as infoLog but for _React: with no _React handler attached, nothing is written
        /// to InfoLog either.
        /// </summary>
        private void ReactLog(string content)
        {
            if (_React != null)
            {
                _React.Invoke(this, content);

                InfoLog.RecordLog(content);
            }
        }
        /// <summary>
        /// 订阅主题
        /// </summary>
        /// <returns></returns>
        public async Task SubscribeTopics(string topic)
        {

            // Subscribing is skipped while offline; the topic is subscribed on connecting.
            if (_client != null && _client.IsConnected)
            {
                // Subscriptions use QoS 1 (at least once), so the broker may deliver a reply more
                // than once.
                MqttTopicFilter mq = new MqttTopicFilter();
                mq.Topic = topic;
                mq.QualityOfServiceLevel = MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce;
                await _client.SubscribeAsync(mq);
                infoLog($"订阅主题{topic}");
            }

        }
        /// <summary>
        /// 退订主题
        /// </summary>
        /// <param name="topic"></param>
        /// <returns></returns>
        public async Task UnSubscribeTopics(string topic)
        {
            // Does nothing when the client is null or offline, so no unsubscribe is attempted
            // without a connection.
            if (_client != null)
            {
                if (_client.IsConnected)
                {
                    await _client.UnsubscribeAsync(topic);
                    infoLog($"退订主题{topic}");
                }

            }
        }

        /// <summary>
        /// 往主题发布消息
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task PublishTopics(string topic, string content)
        {
            if (_client != null)
            {
                // The text is sent as UTF-8 with QoS 1 and Retain false, so the broker keeps no
                // copy for later subscribers.
                var message = new MqttApplicationMessage()
                {
                    Topic = topic,
                    Payload = new ReadOnlySequence<byte>(Encoding.UTF8.GetBytes(content)),
                    QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce,
                    Retain = false
                };
                await _client.PublishAsync(message);
            }



        }
        /// <summary>
        /// 启动连接
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StartAsync()
        {


            // Returns true only for a Success result code. Any other code returns false without
            // updating IsConencted, which only the connected and disconnected handlers change.
            var response = await _client.ConnectAsync(mqttClientOptions, CancellationToken.None);
            if (response.ResultCode == MqttClientConnectResultCode.Success)
            { return true; }
            else
            { return false; }


        }
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <returns></returns>
        public async Task<bool> StopAsync()
        {
            if (!string.IsNullOrEmpty(CurrentSN))
            {
                string topic = $"{CurrentSN}/up";
                await UnSubscribeTopics(topic);
            }


            if (_client != null)
            {
                if (_client.IsConnected)
                {
                    // The one-second delay after DisconnectAsync keeps re false for a while, so a
                    // disconnect handler still running at that point also finds it cleared and
                    // does not reconnect.
                    re = false;
                    await _client.DisconnectAsync();
                    await Task.Delay(1000);
                    re = true; ;
                }
            }

            // True is returned in every case, including when the client was already offline and
            // nothing was disconnected.
            return true;
        }

    }
}
