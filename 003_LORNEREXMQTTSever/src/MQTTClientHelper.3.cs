/*
 * Carries each device command as a request/reply exchange. A command is built into JSON and
 * enqueued on RequestQueue. DealRequestThread publishes the request at the head through
 * PublishTopics and waits on that command's reply event. A Deal_ handler parses the device's
 * reply, stores an OperatorResult on the head request and sets that event. After the wait, the
 * loop dequeues the request and either re-queues it for another try or files it in FinishQueue
 * under its command and signals WaitReqMreEvent, which releases the caller blocked in
 * WaitForResult.
 */
using LORNEREX.CommonHelper;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Class;
using LORNEREX.MQTTSever.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;


namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        /// <summary>
        /// 处理读取单机运行参数
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_DC_ReadRunningParameter(ReciveEntity reciveEntity)
        {
            // Every outcome ends the same way: a result is stored on the head request and this
            // command's reply event is set, so the send loop's wait ends on the reply rather than
            // running to its timeout. The outcomes are success, a non-zero ret, or an exception.
            try
            {
                OperatorResult operatorResult = new()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                // A ret of 0 is the only success case. A missing or non-numeric ret throws here
                // and is reported through the catch block.
                if (o["ret"].Value<int>() == 0)
                {
                    RunningParameterEntity entity = new();
                    // The four parameters are taken by their position in paramList, not by name.
                    // Each pV is a hex string parsed with base 16, so "1E" gives 30. A value above
                    // FF, or a list with fewer than four entries, throws and becomes a failed
                    // result.
                    entity.RelayLevel = Convert.ToByte(o["msg"]["paramList"][0]!["pV"]!.Value<string>(), 16);
                    entity.HeartBeatInterval = Convert.ToByte(o["msg"]["paramList"][1]!["pV"]!.Value<string>(), 16);
                    entity.OTAInterval = Convert.ToByte(o["msg"]["paramList"][2]!["pV"]!.Value<string>(), 16);
                    entity.SameAlarmInterval = Convert.ToByte(o["msg"]["paramList"][3]!["pV"]!.Value<string>(), 16);
                    operatorResult.result = entity;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    // ToList() only takes a snapshot, but its element is the same RequestEntity
                    // object as the queued one. Setting a member on a list element compiles only
                    // for a reference type, so DealRequestThread sees this operatorResult after
                    // its wait.
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    // This must come after the result is stored, because the send loop reads
                    // operatorResult as soon as this event wakes it.
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadRunningParameter].Set();
                }
                else
                {
                    // Datas keeps the raw reply even on failure, so a failed result still carries
                    // what the device answered.
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadRunningParameter].Set();
                }
            }
            catch (Exception e)
            {
                // The exception is logged. A fresh result is then built, since the one declared in
                // the try block is out of scope here, and the waiter is still released.
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_ReadRunningParameter].Set();
            }
        }

        /// <summary>
        /// 处理读取单机基本信息
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_DC_ReadInfo(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                // Same ret rule as the other handlers: anything but 0 takes the failure branch
                // below.
                if (o["ret"].Value<int>() == 0)
                {
                    // Every field is read inside one initializer, so any missing key throws before
                    // an entity is assigned, and no partly filled entity reaches the result.
                    // SoftVersion and HardVersion pass through ByteHelper.AddEmpty, while plcsv is
                    // stored as received.
                    ControlInfoEntity controlInfoEntity = new()
                    {
                        SN = o["msg"]["devSN"].Value<string>(),
                        SlaveID = o["msg"]["slaveID"].Value<int>(),
                        SoftVersion = ByteHelper.AddEmpty(o["msg"]["sv"].Value<string>()),
                        HardVersion = ByteHelper.AddEmpty(o["msg"]["hv"].Value<string>()),
                        devType = o["msg"]["devType"].Value<string>(),
                        devModel = o["msg"]["devModel"].Value<string>(),
                        RSDSoftVersion = o["msg"]["plcsv"].Value<string>()
                    };
                    operatorResult.result = controlInfoEntity;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;

                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadInfo].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadInfo].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_ReadInfo].Set();
            }
        }

        /// <summary>
        /// 处理读取实例电表
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_DC_ReadMeterInstance(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (o["ret"].Value<int>() == 0)
                {
                    MeterEntity meterEntity = new MeterEntity();
                    // Meter parsing is shared with Deal_DC_ReadMeter through DealMeterData, so
                    // both commands yield the same MeterEntity layout.
                    meterEntity = DealMeterData(o);
                    operatorResult.result = meterEntity;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;

                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeterInstance].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeterInstance].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeterInstance].Set();
            }
        }

        /// <summary>
        /// 处理读取电表数据
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_DC_ReadMeter(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (o["ret"].Value<int>() == 0)
                {
                    MeterEntity meterEntity = new MeterEntity();
                    // Same parsing as Deal_DC_ReadMeterInstance. Only the command whose event is
                    // set differs.
                    meterEntity = DealMeterData(o);
                    operatorResult.result = meterEntity;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;

                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeter].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeter].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_ReadMeter].Set();
            }
        }


        /// <summary>
        /// 处理协议返回数据生成电表数据
        /// </summary>
        /// <param name="obj"></param>
        private MeterEntity DealMeterData(JObject obj)
        {
            // Only meterList[0] is read. A missing list or key throws here, and the calling
            // handler's catch turns that into a failed result. V, C, iV and iC are signed 16-bit
            // values divided by 100; the helper returns float, so raw 1234 gives 12.34. T is
            // unsigned 16-bit minus 100, so 125 gives 25. P is unsigned and unscaled. Q is signed
            // 32-bit divided by 100f. mos "0000" maps to 0, and any other string maps to 1.
            MeterEntity meterEntity = new()
            {
                SN = obj["msg"]["meterList"][0]["MCSN"].Value<string>(),
                type = obj["msg"]["meterList"][0]["ln"].Value<int>(),
                mos = obj["msg"]["meterList"][0]["mos"].Value<string>().Equals("0000") ? 0 : 1,
                softversion = ByteHelper.AddEmpty(obj["msg"]["meterList"][0]["sv"].Value<string>()),
                hardversion = ByteHelper.AddEmpty(obj["msg"]["meterList"][0]["hv"].Value<string>()),
                voltage = ChangeStringBytesToshort(obj["msg"]["meterList"][0]["V"].Value<string>()) / 100,
                current = ChangeStringBytesToshort(obj["msg"]["meterList"][0]["C"].Value<string>()) / 100,
                temprature = ChangeStringBytesToFloat(obj["msg"]["meterList"][0]["T"].Value<string>()) - 100,
                capacity = ChangeStringBytesToFloat(obj["msg"]["meterList"][0]["P"].Value<string>()),
                Wh = changestringBytesToInt(obj["msg"]["meterList"][0]["Q"].Value<string>()) / 100f,
                inputV = ChangeStringBytesToshort(obj["msg"]["meterList"][0]["iV"].Value<string>()) / 100,
                inputC = ChangeStringBytesToshort(obj["msg"]["meterList"][0]["iC"].Value<string>()) / 100,
                IsSuccess = true
            };
            return meterEntity;
        }

        /// <summary>
        /// 将字符串转成short
        /// </summary>
        /// <param name="stringbytes"></param>
        /// <returns></returns>
        private float ChangeStringBytesToshort(string stringbytes)
        {
            // The bytes are reversed before BitConverter, so on a little-endian host the first
            // byte from GetBytesBySingleString becomes the high byte. For example, {0x04, 0xD2}
            // becomes {0xD2, 0x04} and reads as 0x04D2 = 1234. The span overload reads only the
            // first two bytes of the reversed array, which are the last two of the original, and
            // it throws on fewer than two.
            return BitConverter.ToInt16(ByteHelper.GetBytesBySingleString(stringbytes).Reverse().ToList().ToArray());
        }

        /// <summary>
        /// 将字符串转成ushort
        /// </summary>
        /// <param name="stringbytes"></param>
        /// <returns></returns>
        private float ChangeStringBytesToFloat(string stringbytes)
        {
            // Same byte order as the signed reader but unsigned, so 0xFFFF reads as 65535 rather
            // than -1. The value is then widened to float.
            return BitConverter.ToUInt16(ByteHelper.GetBytesBySingleString(stringbytes).Reverse().ToList().ToArray());
        }

        /// <summary>
        /// 将字符串转成int
        /// </summary>
        /// <param name="stringbytes"></param>
        /// <returns></returns>
        private int changestringBytesToInt(string stringbytes)
        {
            // Four reversed bytes are read as a signed 32-bit value. For example, {0x00, 0x01,
            // 0x86, 0xA0} reads as 100000, which DealMeterData turns into a Wh of 1000.
            return BitConverter.ToInt32(ByteHelper.GetBytesBySingleString(stringbytes).Reverse().ToList().ToArray());
        }

        /// <summary>
        /// Unsigned 32-bit counterpart of changestringBytesToInt, using the same reversal. It reads
        /// the first four bytes of the reversed array.
        /// </summary>
        private uint changestringBytesToUInt(string stringbytes)
        {
            return BitConverter.ToUInt32(ByteHelper.GetBytesBySingleString(stringbytes).Reverse().ToList().ToArray());
        }
        /// <summary>
        /// 处理DSP参数
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_SC_WriteDSPParameter(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                // A write reply has no payload to parse, so success rests on ret alone and
                // operatorResult.result stays unset.
                if (o["ret"].Value<int>() == 0)
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;

                    ReqReciveMreEvent[(int)InverterCMD.SC_WriteDSPParameter].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.SC_WriteDSPParameter].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.SC_WriteDSPParameter].Set();
            }
        }

        /// <summary>
        /// 处理读取DSP参数
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Deal_SC_ReadDSPParameter(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult()
                {
                };
                DSPEntity dsp = new DSPEntity();
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (o["ret"].Value<int>() == 0)
                {
                    dsp.dSPValues = new List<DSPValue>();
                    JArray jArray = o["msg"]["valList"].Value<JArray>();
                    // regAddr has no base given, so it is parsed as decimal. Values are paired
                    // with consecutive addresses: regAddr "100" with regLen 3 yields addresses
                    // "100", "101" and "102".
                    dsp.Addr = Convert.ToUInt16(o["msg"]["regAddr"].Value<string>());
                    dsp.Length = o["msg"]["regLen"].Value<ushort>();
                    // The loop trusts regLen. If valList holds fewer entries, jArray[i] throws and
                    // the catch reports failure; extra entries are ignored. dsp.Addr + i is
                    // computed as int, so an address past 65535 is written out without wrapping.
                    for (int i = 0; i < dsp.Length; i++)
                    {
                        dsp.dSPValues.Add(new DSPValue()
                        {
                            Recive_value = (string)jArray[i],
                            addr = (dsp.Addr + i).ToString(),

                        });
                    }
                    operatorResult.result = dsp;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.SC_ReadDSPParameter].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.SC_ReadDSPParameter].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                OperatorResult operatorResult = new OperatorResult()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.SC_ReadDSPParameter].Set();
            }
        }


        //读SN
        private void Deal_DC_ReadSN(ReciveEntity reciveEntity)
        {
            try
            {
                OperatorResult operatorResult = new OperatorResult()
                {
                };
                JObject o = (JObject)JsonConvert.DeserializeObject(reciveEntity.ReciveData);
                if (o["ret"].Value<int>() == 0)
                {
                    // Only the serial string becomes the result, not an entity object.
                    string value = o["msg"]["devSN"].Value<string>();
                    operatorResult.result = value;
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = true;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadSN].Set();
                }
                else
                {
                    operatorResult.Datas = reciveEntity.ReciveData;
                    operatorResult.IsSuccess = false;
                    RequestQueue.ToList()[0].operatorResult = operatorResult;
                    ReqReciveMreEvent[(int)InverterCMD.DC_ReadSN].Set();
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                OperatorResult operatorResult = new()
                {
                };
                operatorResult.Datas = reciveEntity.ReciveData;
                operatorResult.IsSuccess = false;
                RequestQueue.ToList()[0].operatorResult = operatorResult;
                ReqReciveMreEvent[(int)InverterCMD.DC_ReadSN].Set();
            }
        }

        /// <summary>
        /// 处理请求发送线程
        /// </summary>
        /// <param name="o"></param>
        private void DealRequestThread(object? o)
        {
            try
            {
                // One request is in flight at a time: a head request already marked busy means its
                // send/wait cycle is still running, so this tick does nothing and the timer
                // re-arms in the finally block. While disconnected the head is left unmarked and
                // is sent once the connection is back.
                if (!RequestQueue.IsEmpty && !RequestQueue.ToList()[0].IsBusy && IsConencted)
                {
                    // The busy flag is set before anything else, so the next tick skips this
                    // request while its wait is pending.
                    RequestQueue.ToList()[0].IsBusy = true;
                    RequestEntity requestEntity = RequestQueue.ToList()[0];
                    if (requestEntity != null && IsConencted)
                    {
                        // CareRecive chooses between a send-and-wait exchange and a
                        // fire-and-forget publish.
                        if (requestEntity.CareRecive)
                        {
                            OperatorResult operatorResult = new();
                            // The event is reset before publishing, so a signal left from an
                            // earlier reply to the same command cannot end this wait at once.
                            ReqReciveMreEvent[(int)requestEntity.CMD].Reset();
                            // Newtonsoft's ToString() output is indented. Removing line breaks,
                            // spaces and tabs compacts it, and this also removes spaces inside
                            // string values.
                            requestEntity.SendData = requestEntity.SendData.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                            // The topic is built from type and CurrentSN, so the message goes to
                            // whichever device CurrentSN names at send time.
                            PublishTopics($"{type}/{CurrentSN}/down", requestEntity.SendData);
                            ReactLog("发送: " + requestEntity.SendData);
                            // WaitOne returns true only if the reply handler sets this command's
                            // event within requestEntity.timeout.
                            if (ReqReciveMreEvent[(int)requestEntity.CMD].WaitOne(requestEntity.timeout))//等待超时或等待信号 超时就返回失败
                            {
                                // This local result only supplies Reason further down. The
                                // IsSuccess that the retry check and the caller see is the one the
                                // reply handler stored on the request.
                                operatorResult.IsSuccess = true;
                            }
                            else//超时时间内没有返回
                            {
                                operatorResult.IsSuccess = false;
                            }
                            // The request is dequeued only after the wait, so a reply handler that
                            // writes to the head during the wait still finds this request there.
                            RequestQueue.TryDequeue(out var requestEntity2);//请求队列中出队

                            // A request is re-queued at the tail only while RetryTime is above 1,
                            // so RetryTime 3 gives up to three sends in all; RetryTime 0 or 1
                            // means a single attempt. A request whose reply never came keeps the
                            // failed operatorResult it was created with.
                            if (requestEntity2.RetryTime > 1 && !requestEntity2.operatorResult.IsSuccess)
                            {
                                requestEntity2.IsBusy = false;
                                requestEntity2.RetryTime--;
                                // The retry goes back to the tail, so any requests queued
                                // meanwhile are sent before it.
                                RequestQueue.Enqueue(requestEntity2);//重试队列
                            }
                            else
                            {
                                requestEntity2.Reason = operatorResult.Reason;
                                // The indexer replaces any unclaimed entry already filed for the
                                // same command, so only the latest finished request per command is
                                // kept.
                                FinishQueue[requestEntity2.CMD] = requestEntity2;
                                // WaitForResult for this command is woken only after the last
                                // attempt, so its caller waits through every retry.
                                WaitReqMreEvent[(int)requestEntity.CMD].Set();//进入完成队列 进入等待主窗体结果响应队列
                            }

                        }
                        else
                        {
                            // Fire-and-forget path: no reset and no wait. The request is dequeued
                            // right after publishing, so nothing reaches FinishQueue and no
                            // WaitForResult call is woken by it.
                            requestEntity.SendData = requestEntity.SendData.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                            PublishTopics($"{type}/{CurrentSN}/down", requestEntity.SendData);
                            ReactLog("发送: " + requestEntity.SendData);
                            RequestQueue.TryDequeue(out var requestEntity3);//请求队列中出队

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the finally block below still runs and
                // processing continues with later ticks.
                ErrorLog.RecordError(e);

            }
            finally
            {

                // The 300 ms delay counts from the end of this tick. A long wait for a reply
                // therefore pushes back the next send, and ticks never overlap.
                t2.Change(300, Timeout.Infinite);
            }

        }

        private OperatorResult WaitForResult(InverterCMD CMD)
        {

            // Resetting first clears any signal left by an earlier request for the same command,
            // so only a completion after this point releases the caller.
            WaitReqMreEvent[(int)CMD].Reset();
            // WaitOne without a timeout blocks the calling thread until DealRequestThread files a
            // result for this command and sets the event.
            if (WaitReqMreEvent[(int)CMD].WaitOne())
            {
                // FinishQueue holds the finished requests by command, so this takes the one for
                // CMD even while another command's caller has not taken its own yet.
                FinishQueue.TryRemove(CMD, out RequestEntity? requestEntity);
                if (requestEntity != null)
                {
                    return requestEntity.operatorResult;
                }
                // A generic failure is returned when FinishQueue holds no entry for CMD at the
                // moment of removal.
                return OperatorResult.CreatFailResult();
            }
            return OperatorResult.CreatFailResult();

        }
        /// <summary>
        /// 根据命令发送异步函数
        /// </summary>
        /// <param name="CMD"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task<OperatorResult> SendCMDAsync(InverterCMD CMD, object info)
        {
            OperatorResult operatorResult = new OperatorResult();
            // info must be an OperatorData or null. Any other type throws InvalidCastException
            // here, before the connection is checked.
            OperatorData data = (OperatorData)info;
            // While disconnected nothing is queued, and the method returns null rather than a
            // failed OperatorResult, so callers have to check for null.
            if (IsConencted)
            {
                // Each case hands off to a builder that returns a finished OperatorResult. The
                // body contains no await, so the exchange runs synchronously on the calling thread
                // and the returned task is already complete.
                switch (CMD)
                {
                    case InverterCMD.ClearAllAlarm:
                        return GenerateClearAllAlarm(data);
                    case InverterCMD.SwitchMode:
                        return GenerateSwitchMode(data);
                    case InverterCMD.ClearAlarm:
                        return GenerateClearAlarm(data);
                    case InverterCMD.ReSet:
                        return GenerateReSet(data);
                    //逆变器相关命令
                    case InverterCMD.SC_DBM:
                        return GeneraterSC_DBM(data);
                    case InverterCMD.DC_ReadSN:
                        return GeneraterDC_ReadSN(data);
                    case InverterCMD.DC_WriteSN:
                        return GeneraterDC_WriteSN(data);
                    case InverterCMD.DC_SlaveIDWrite:
                        return GeneraterDC_SlaveIDWrite(data);
                    //OTA升级打包
                    case InverterCMD.OTA:
                        return GeneraterOTA(data);
                    case InverterCMD.MC_WrtieSN:
                        return GeneraterMC_WrtieSN(data);
                    case InverterCMD.MC_ReadSN:
                        return GeneraterMC_ReadSN(data);
                    case InverterCMD.DC_ReadMeter:
                        return GeneraterDC_ReadMeter(data);
                    case InverterCMD.DC_ReadMeterInstance:
                        return GeneraterDC_ReadMeterInstance(data);
                    case InverterCMD.DC_CheckTime:
                        return GeneraterDC_CheckTime(data);
                    case InverterCMD.MC_ClearCurrent:
                        return GeneraterMC_ClearCurrent(data);
                    case InverterCMD.MC_Open:
                        return GeneraterMC_Open(data);
                    case InverterCMD.MC_OpenAll:
                        return GeneraterMC_OpenAll(data);
                    case InverterCMD.MC_Close:
                        return GeneraterMC_Close(data);
                    case InverterCMD.MC_CloseAll:
                        return GeneraterMC_CloseAll(data);
                    case InverterCMD.DC_ReadRecord:
                        return GeneraterDC_ReadRecord(data);
                    case InverterCMD.DC_WriteRecord:
                        return GeneraterDC_WriteRecord(data);
                    case InverterCMD.DC_ReadInfo:
                        return GeneraterDC_ReadInfo(data);
                    case InverterCMD.DC_ReadRunningParameter:
                        return GeneraterDC_ReadRunningParameter(data);
                    case InverterCMD.DC_SetRunningParameter:
                        return GeneraterDC_SetRunningParameter(data);
                    case InverterCMD.MC_ReadRunningParameter:
                        return GeneraterMC_ReadRunningParameter(data);
                    case InverterCMD.MC_SetRunningParameter:
                        return GeneraterMC_SetRunningParameter(data);
                    case InverterCMD.MC_SetSpecialRunningParameter:
                        return GeneraterMC_SetSpecialRunningParameter(data);
                    case InverterCMD.SC_ReadDSPParameter:
                        return GeneraterSC_ReadDSPParameter(data);
                    case InverterCMD.SC_WriteDSPParameter:
                        return GeneraterSC_WriteDSPParameter(data);
                    case InverterCMD.DC_SlaveIDRead:
                        return GeneraterDC_SlaveIDRead(data);
                    case InverterCMD.EnableReport:
                        return GenerratorEnableReport(data);
                    // A command without a case falls through to the null return, the same outcome
                    // as being disconnected.
                    default:
                        break;
                }
            }
            return null;
        }

        private OperatorResult GenerateClearAllAlarm(OperatorData data)
        {
            try
            {
                // The builder produces a message whose type is "0024" and whose seq and dev are
                // fixed at 1, with an alarmList holding one entry whose alarmSrc is "MCON". The
                // array is assigned before the Add line, so the cast there is not null.
                JObject obj = new()
                {
                    ["type"] = "0024",
                    ["seq"] = 1,
                    ["dev"] = 1,
                    ["msg"] = new JObject()
                };


                obj["msg"]["alarmList"] = new JArray();
                JObject joj = new JObject();
                joj["alarmSrc"] = "MCON";
                (obj["msg"]["alarmList"] as JArray).Add(joj);
                string datas = obj.ToString();

                // RetryTime 0 means a single send. CareRecive true makes the send loop wait up to
                // TimeOut.ClearAllAlarm for the reply, then file the result for WaitForResult.
                RequestQueue.Enqueue(new RequestEntity()
                {
                    SendData = datas,
                    CMD = InverterCMD.ClearAllAlarm,
                    CareRecive = true,
                    RetryTime = 0,
                    timeout = TimeOut.ClearAllAlarm
                });
                // This blocks the caller until the send loop files the ClearAllAlarm result.
                return WaitForResult(InverterCMD.ClearAllAlarm);


            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);

                // Exceptions while building the message or waiting are returned as a failed result
                // carrying the exception instead of propagating to the caller.
                return OperatorResult.CreatFailResult(e);
            }
        }
    }
}
