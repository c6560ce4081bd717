/*
 * Connects an MQTT client to a broker and matches inverter replies with the requests queued for
 * them. Received messages wait in DealQueue and outgoing requests wait in RequestQueue, and two
 * one-shot timers drain these queues, each timer re-armed by its own callback.
 * DealReciveQueueThread handles reports, heartbeats, time checks and alarm reports itself. It
 * passes any other reply to CheckCMD only when that reply answers the request at the head of
 * RequestQueue. CheckCMD calls the Deal_ method for the command, which stores an OperatorResult on
 * that head request and then sets the ReqReciveMreEvent entry indexed by the command's numeric
 * value.
 */
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Class;
using LORNEREX.MQTTSever.Config;
using LORNEREX.CommonHelper;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        //临时数据
        private Timer t1;
        private Timer t2;
        public LORNEREX.Inverter.Model.DevType type;
        #region MQTT

        private IMqttClient _client;
        /// <summary>
        /// Holds the broker endpoint. The two-argument constructor also adds the credentials; the
        /// default constructor sets only the address.
        /// </summary>
        private MqttClientOptions mqttClientOptions;
        public bool IsConencted = false;
        private int _itemCount;
        /// <summary>
        /// Each public event below only forwards add and remove to its private backing event, so
        /// the handlers live on these private fields and are invoked through them.
        /// </summary>
        private event EventHandler<bool> _State;
        public event EventHandler<bool> State
        {
            add
            {
                _State += value;
            }
            remove
            {
                _State -= value;
            }
        }
        private event EventHandler<string> _Log;
        public event EventHandler<string> Log
        {
            add
            {
                _Log += value;
            }
            remove
            {
                _Log -= value;
            }
        }

        private event EventHandler<string> _React;
        public event EventHandler<string> React
        {
            add
            {
                _React += value;
            }
            remove
            {
                _React -= value;
            }
        }

        private event EventHandler<object> _Alarm;
        public event EventHandler<object> Alarm
        {
            add
            {
                _Alarm += value;
            }
            remove
            {
                _Alarm -= value;
            }
        }
        #endregion


        //客户端请求的缓存队列
        //请求阻塞
        List<ManualResetEvent> ReqReciveMreEvent = new List<ManualResetEvent>();
        //响应阻塞
        List<ManualResetEvent> WaitReqMreEvent = new List<ManualResetEvent>();
        //超时时间
        TimeOutConfig TimeOut = new TimeOutConfig();
        //接收缓存队列
        private ConcurrentQueue<ReciveEntity> DealQueue = new ConcurrentQueue<ReciveEntity>();
        //请求缓存队列
        private ConcurrentQueue<RequestEntity> RequestQueue = new ConcurrentQueue<RequestEntity>();
        private ConcurrentDictionary<InverterCMD, RequestEntity> FinishQueue = new ConcurrentDictionary<InverterCMD, RequestEntity>();
        //日志对象
        private LogWriter ErrorLog = new LogWriter("MQTTClient_Error");
        private LogWriter InfoLog = new LogWriter("MQTTClient_Info");
        //轮询开关
        private bool re = true;
        public String CurrentSN = String.Empty;
        public MQTTClientHelper()
        {
            var mqttFactory = new MqttClientFactory();
            this._client = mqttFactory.CreateMqttClient();
            mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer("127.0.0.1")
                .Build();

            // Whatever Init returns replaces the fresh default. A null return falls back to a new
            // default, and in every case the resulting settings are saved back.
            TimeOut = new TimeOutConfig();
            TimeOut = TimeOut.Init<TimeOutConfig>();
            if (TimeOut == null)
            {
                TimeOut = new TimeOutConfig();
            }
            TimeOut.Save();

            // The event lists must be filled before the timers start, because the Deal_ methods
            // index ReqReciveMreEvent by command value as soon as a reply is processed.
            CreatemreEvent();
            Task.Run(() => {
                // Both polling timers are created disarmed and armed once, with no period, only
                // after they are stored; each callback re-arms its own timer, keeping one pass at
                // a time per queue.
                t1 = new Timer(new TimerCallback(DealReciveQueueThread), null, Timeout.Infinite, -1);
                t1.Change(0, -1);
            });
            Task.Run(() =>
            {
                t2 = new Timer(new TimerCallback(DealRequestThread), null, Timeout.Infinite, -1);
                t2.Change(0, -1);
            });
        }
        /// <summary>
        /// Same setup as the default constructor, but for the given broker address and port with
        /// the MQTT account of Global.config.
        /// </summary>
        public MQTTClientHelper(string ip, int port)
        {
            var mqttFactory = new MqttClientFactory();
            this._client = mqttFactory.CreateMqttClient();
            // Unlike the default constructor, this uses the caller's address and port, and it
            // reads the MQTT user name and password from Global.config once, while the options are
            // built.
            mqttClientOptions = new MqttClientOptionsBuilder()
                .WithTcpServer(ip, port)
                .WithCredentials(Global.config.InverterMQTTUserName, Global.config.InverterMQTTPassWord)
                .Build();

            TimeOut = new TimeOutConfig();
            TimeOut = TimeOut.Init<TimeOutConfig>();
            if (TimeOut == null)
            {
                TimeOut = new TimeOutConfig();
            }
            TimeOut.Save();

            CreatemreEvent();
            Task.Run(() => {
                t1 = new Timer(new TimerCallback(DealReciveQueueThread), null, Timeout.Infinite, -1);
                t1.Change(0, -1);
            });
            Task.Run(() =>
            {
                t2 = new Timer(new TimerCallback(DealRequestThread), null, Timeout.Infinite, -1);
                t2.Change(0, -1);
            });
        }
        /// <summary>
        /// 初始化阻塞
        /// </summary>
        private void CreatemreEvent()
        {
            // Adds forty pairs of events, all starting unsignalled. Because an index is a
            // command's numeric value, any InverterCMD value used to index these lists must be
            // below 40.
            for (int i = 0; i < 40; i++)
            {
                ReqReciveMreEvent.Add(new ManualResetEvent(false));
                WaitReqMreEvent.Add(new ManualResetEvent(false));
            }
        }
        /// <summary>
        /// Command names of the requests still queued, oldest first.
        /// </summary>
        public List<string> RequestList()
        {
            // Enumerating a ConcurrentQueue works on a moment-in-time snapshot, so the returned
            // list does not change when requests are added or removed afterward.
            return RequestQueue.Select(r => r.CMD.ToString()).ToList();
        }
        /// <summary>
        /// 处理接收缓存队列
        /// </summary>
        /// <param name="o"></param>
        private void DealReciveQueueThread(object o)
        {
            // A return inside this try still runs the finally. Every pass therefore re-arms t1 for
            // another pass 300 ms later, including a pass that finds the queue empty or ignores
            // the entry.
            try
            {
                ReciveEntity reciveEntity;
                // Peeking only ends the pass early when nothing is waiting. The TryDequeue below
                // can still fail, and then the pass ends with no work done.
                if (!DealQueue.TryPeek(out reciveEntity))
                {
                    return;
                }
                if (DealQueue.TryDequeue(out reciveEntity))
                {
                    // Reports and heartbeats are consumed here and never reach CheckCMD, so they
                    // can never be matched with a queued request.
                    if (reciveEntity.CMD.Equals(InverterCMD.SC_ReportInfo))
                    {
                        return;
                    }
                    else if (reciveEntity.CMD.Equals(InverterCMD.heartbeat))
                    {
                        return;
                    }
                    else if (reciveEntity.CMD.Equals(InverterCMD.DC_CheckTime))
                    {
                        // A time check from the device triggers a response built from an empty
                        // OperatorData; nothing from the received entity is passed on.
                        GeneraterDC_CheckTime(new OperatorData());
                        return;
                    }
                    else if (reciveEntity.CMD.Equals(InverterCMD.AlarmReport))
                    {
                        // Unlike the time check, the received alarm entity itself is handed on.
                        Generater_AlarmReportResp(reciveEntity);
                        return;
                    }
                    else
                    {
                        if (!RequestQueue.IsEmpty)
                        {
                            // A reply is processed only when the oldest queued request has been
                            // sent, wants a reply and has the same command; otherwise it is
                            // dequeued and dropped, so a late or unsolicited reply cannot complete
                            // a different request.
                            if (RequestQueue.ToList()[0].CareRecive && RequestQueue.ToList()[0].IsBusy)
                            {
                                if (RequestQueue.ToList()[0].CMD.Equals(reciveEntity.CMD))
                                {
                                    CheckCMD(reciveEntity);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The entry has already been dequeued, so a message whose
                // handling throws is not handled again.
                ErrorLog.RecordError(ex);
            }
            finally
            {
                t1.Change(300, -1);
            }
        }
        /// <summary>
        /// Routes a reply that has already matched the head request to the Deal_ method for its
        /// command. A command with no case here leaves the switch without any action, so the head
        /// request gets no result and no event is set for it.
        /// </summary>
        private void CheckCMD(ReciveEntity reciveEntity)
        {
            try
            {
                switch (reciveEntity.CMD)
                {
                    case InverterCMD.ClearAllAlarm:
                        {
                            Deal_ClearAllAlarm(reciveEntity);
                        }
                        break;
                    case InverterCMD.SwitchMode:
                        {
                            Deal_SwitchMode(reciveEntity);
                        }
                        break;
                    case InverterCMD.ReSet:
                        {
                            Deal_ReSet(reciveEntity);
                        }
                        break;
                    case InverterCMD.ClearAlarm:
                        {
                            Deal_ClearAlarm(reciveEntity);
                        }
                        break;
                    case InverterCMD.SC_DBM:
                        {
                            Deal_SC_DBM(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadSN:
                        {
                            Deal_DC_ReadSN(reciveEntity);
                        } break;
                    case InverterCMD.DC_WriteSN:
                        {
                            Deal_DC_WriteSN(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_SlaveIDWrite:
                        {
                            Deal_DC_SlaveIDWrite(reciveEntity);
                        }
                        break;
                    case InverterCMD.SC_ReadDSPParameter:
                        {
                            Deal_SC_ReadDSPParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.SC_WriteDSPParameter:
                        {
                            Deal_SC_WriteDSPParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadMeter:
                        {
                            Deal_DC_ReadMeter(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadMeterInstance:
                        {
                            Deal_DC_ReadMeterInstance(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadInfo:
                        {
                            Deal_DC_ReadInfo(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadRunningParameter:
                        {
                            Deal_DC_ReadRunningParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_SetRunningParameter:
                        {
                            Deal_DC_SetRunningParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_ReadRunningParameter:
                        {
                            Deal_MC_ReadRunningParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_SetRunningParameter:
                        {
                            Deal_MC_SetRunningParameter(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_ReadRecord:
                        {
                            Deal_DC_ReadRecord(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_WriteRecord:
                        {
                            Deal_DC_WriteRecord(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_ReadSN:
                        {
                            Deal_MC_ReadSN(reciveEntity);
                        }
                        break;
                    case InverterCMD.OTA:
                        {
                            Deal_OTA(reciveEntity);
                        }
                        break;
                    case InverterCMD.DC_SlaveIDRead:
                        {
                            Deal_DC_SlaveIDRead(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_Open:
                        {
                            Deal_MC_Open(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_OpenAll:
                        {
                            Deal_MC_OpenAll(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_Close:
                        {
                            Deal_MC_Close(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_CloseAll:
                        {
                            Deal_MC_CloseAll(reciveEntity);
                        }
                        break;
                    case InverterCMD.MC_ClearCurrent:
                        {
                            Deal_MC_ClearCurrent(reciveEntity);
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // An exception that escapes a handler is only logged, and nothing here stores a
                // result or sets an event for the request.
                ErrorLog.RecordError(ex);
            }
        }
        /// <summary>
        /// Sets success when the reply's ret field is 0 and failure otherwise. Unlike the other
        /// handlers here, it never copies the raw reply into Datas.
        /// </summary>
        private void Deal_ClearAllAlarm(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                // Value<int> already yields the number, and the round trip through a string and
                // int.Parse gives the same value back. For example, ret 0 gives success and ret 3
                // gives failure. A reply that is not a JSON object, or a ret that cannot be read
                // as an int, throws and goes to the catch.
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.IsSuccess = true;
                }
                else
                {
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                // The index is ClearAllAlarm's numeric value. The result is stored before the
                // event is set, so it is already in place once the event is seen as signalled.
                ReqReciveMreEvent[(int)InverterCMD.ClearAllAlarm].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                // The parse failure still stores a failed result and still sets the event, so the
                // request ends as failed and its event is not left unset.
                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.ClearAllAlarm].Set();
            }
        }
        /// <summary>
        /// Uses the same ret check as Deal_ClearAllAlarm, but keeps the raw reply text in Datas
        /// whether the command succeeded or failed.
        /// </summary>
        private void Deal_SwitchMode(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                // Sets the SwitchMode entry, which is separate from every other command's entry,
                // so only a signal for this command sets it.
                ReqReciveMreEvent[(int)InverterCMD.SwitchMode].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                // Datas keeps the raw reply even when parsing fails, so the failed result still
                // carries the text that arrived.
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.SwitchMode].Set();
            }
        }
        /// <summary>
        /// Follows the Deal_SwitchMode pattern for ReSet: raw reply in Datas, success only when ret
        /// is 0, and the ReSet entry set on every path.
        /// </summary>
        private void Deal_ReSet(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                // Reached only after CheckCMD matched a ReSet reply, so the head of RequestQueue
                // is the ReSet request this result belongs to.
                ReqReciveMreEvent[(int)InverterCMD.ReSet].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.ReSet].Set();
            }
        }
        /// <summary>
        /// Follows the same ret check and result storing for MC_CloseAll, setting the MC_CloseAll
        /// entry on both the success path and the failure path.
        /// </summary>
        private void Deal_MC_CloseAll(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_CloseAll].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_CloseAll].Set();
            }
        }
        /// <summary>
        /// Handles a ClearAlarm reply. Unlike Deal_ClearAllAlarm, it keeps the raw reply in Datas
        /// on every path.
        /// </summary>
        private void Deal_ClearAlarm(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult OperatorResult = new OperatorResult();

                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.ClearAlarm].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.ClearAlarm].Set();
            }


        }
        /// <summary>
        /// Follows the same pattern for MC_ClearCurrent. A reply without a readable ret throws, and
        /// the catch still stores a failed result and sets the entry.
        /// </summary>
        private void Deal_MC_ClearCurrent(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult OperatorResult = new OperatorResult();

                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_ClearCurrent].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_ClearCurrent].Set();
            }
        }
        /// <summary>
        /// Follows the same pattern for MC_Close, with the raw reply in Datas and success only when
        /// ret is 0.
        /// </summary>
        private void Deal_MC_Close(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_Close].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_Close].Set();
            }
        }
        /// <summary>
        /// Follows the same pattern for MC_OpenAll. Its event index is MC_OpenAll's numeric value,
        /// which must be below 40 like every other index.
        /// </summary>
        private void Deal_MC_OpenAll(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_OpenAll].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_OpenAll].Set();
            }
        }
        /// <summary>
        /// Follows the same pattern for MC_Open, storing the result on the head request before
        /// setting the MC_Open entry.
        /// </summary>
        private void Deal_MC_Open(ReciveEntity reciveEntity)
        {
            try
            {

                OperatorResult OperatorResult = new OperatorResult();


                JObject jHeart = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jHeart["ret"].Value<int>().ToString()) == 0)
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;

                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                }
                //放入队列
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_Open].Set();
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);

                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.MC_Open].Set();
            }
        }
        /// <summary>
        /// When ret is 0, reads msg.rssi_wifi and msg.rssi_4G as strings into an RssiEntity, which
        /// becomes the result object. The result is stored and the SC_DBM entry set inside each
        /// branch rather than after them.
        /// </summary>
        private void Deal_SC_DBM(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult OperatorResult = new OperatorResult();
                JObject jsonObj = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jsonObj["ret"].Value<int>().ToString()) == 0)
                {
                    RssiEntity rssiEntity = new RssiEntity();
                    // A reply without a msg object, or without either field, throws here. It is
                    // then reported as a failure through the catch, with the raw reply still in
                    // Datas.
                    rssiEntity.rssi_wifi = jsonObj["msg"]["rssi_wifi"].Value<string>();
                    rssiEntity.rssi_4G = jsonObj["msg"]["rssi_4G"].Value<string>();
                    OperatorResult.result = rssiEntity;
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;
                    //放入队列
                    RequestQueue.ToList()[0].operatorResult = OperatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.SC_DBM].Set();
                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                    //放入队列
                    RequestQueue.ToList()[0].operatorResult = OperatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.SC_DBM].Set();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.SC_DBM].Set();
            }
        }
        /// <summary>
        /// When ret is 0, reads msg.slaveID as a string and turns two of its characters into the
        /// numeric result. A non-zero ret or a parse error gives a failed result with the raw
        /// reply.
        /// </summary>
        private void Deal_DC_SlaveIDRead(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult OperatorResult = new OperatorResult();
                JObject jsonObj = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (int.Parse(jsonObj["ret"].Value<int>().ToString()) == 0)
                {
                    string mSlaveID = jsonObj["msg"]["slaveID"].Value<string>();
                    // Skip(2).Take(2) keeps the third and fourth characters: for a value such as
                    // "0x0A", the string "0A" is passed to ByteHelper.GetBytesByHexStrings. A
                    // string shorter than four characters passes fewer characters.
                    var sid = ByteHelper.GetBytesByHexStrings(new string[] { new string(mSlaveID.Skip(2).Take(2).ToArray()) });
                    // Only the first byte returned is used, widened to int, so the result object
                    // holds an int and not a byte.
                    OperatorResult.result = (int)sid[0];
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = true;
                    //放入队列
                    RequestQueue.ToList()[0].operatorResult = OperatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_SlaveIDRead].Set();
                }
                else
                {
                    OperatorResult.Datas = reciveEntity.ReciveData;
                    OperatorResult.IsSuccess = false;
                    //放入队列
                    RequestQueue.ToList()[0].operatorResult = OperatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_SlaveIDRead].Set();
                }
            }
            catch (Exception ex)
            {
                // The catch fills the result the same way as the non-zero ret branch, so a parse
                // error and a device-reported error look alike to whoever reads the result.
                ErrorLog.RecordError(ex);
                OperatorResult OperatorResult = new OperatorResult();
                OperatorResult.Datas = reciveEntity.ReciveData;
                OperatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = OperatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_SlaveIDRead].Set();
            }
        }
    }
}
