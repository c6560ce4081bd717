/*
 * Builds the JSON request frames for main-controller, collector, reporting and battery-box
 * commands, and handles incoming main-controller alarm reports. Each frame is a JObject with a
 * type code, seq and dev fixed at 1, and a msg object. The frame is serialized and enqueued on
 * RequestQueue as a RequestEntity that carries the command, whether a reply matters, a retry count
 * and a timeout. Most builders then block on WaitForResult for the same command and return its
 * OperatorResult. Generater_AlarmReportResp instead parses a received report, raises _Alarm per SN
 * and line group, and queues acknowledgements without waiting. Exceptions are logged through
 * ErrorLog and, where a result is returned, turned into a fail result.
 */
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Class;
using LORNEREX.MQTTSever.Config;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORNEREX.MQTTSever
{
    public partial class MQTTClientHelper
    {
        #region 请求数据生成
        #region 主控
        #region 参数读取1

        /// <summary>
        /// 参数读取1生成发送帧
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GeneraterMC_SetSpecialRunningParameter(OperatorData data)
        {
            try
            {
                // Maps each controller SN to whether its write got a successful reply. A duplicate
                // SN in the input makes Dictionary.Add throw, and the catch below then returns a
                // fail result instead of this dictionary.
                Dictionary<string, bool> result = new Dictionary<string, bool>();
                // Each entity gets its own frame, and the next frame is built only after
                // WaitForResult returns for the previous one, so writes go out strictly one at a
                // time. An empty list sends nothing and yields a success result with an empty
                // dictionary.
                for (int i = 0; i < data.mCRunningParameterEntity.Count; i++)
                {
                    // Type "0018" frame; the msg object is filled in below rather than in the
                    // initializer.
                    JObject obj = new JObject()
                {
                {"type","0018"},
                {"seq",1 },
                {"dev",1},
                {"msg",new JObject() },
            };
                    // The frame is addressed to the battery box by DC_SN, and MCList carries
                    // exactly one controller, the current entity.
                    obj["msg"]["devSN"] = data.DC_SN;
                    obj["msg"]["MCList"] = new JArray();
                    JObject childobj = new JObject();
                    childobj["MCSN"] = data.mCRunningParameterEntity[i].SN;
                    childobj["paramList"] = new JArray();
                    JObject paramSig = new JObject();
                    // The fourteen parameters go out as pT codes "09" through "22" in a fixed
                    // order, each pV being the value in uppercase hex, left-padded to two
                    // characters. For example RelayLevel 10 gives "A", padded to "0A"; 300 gives
                    // "12C", which PadLeft leaves at three characters because it never truncates.
                    paramSig["pT"] = "09";
                    paramSig["pV"] = data.mCRunningParameterEntity[i].RelayLevel.ToString("X").PadLeft(2, '0');
                    JObject paramSig2 = new JObject();
                    paramSig2["pT"] = "10";
                    paramSig2["pV"] = data.mCRunningParameterEntity[i].MOSTimeOut.ToString("X").PadLeft(2, '0');
                    JObject paramSig3 = new JObject();
                    paramSig3["pT"] = "11";
                    paramSig3["pV"] = data.mCRunningParameterEntity[i].MPPT.ToString("X").PadLeft(2, '0');
                    JObject paramSig4 = new JObject();
                    paramSig4["pT"] = "12";
                    paramSig4["pV"] = data.mCRunningParameterEntity[i].InputV.ToString("X").PadLeft(2, '0');
                    JObject paramSig5 = new JObject();
                    paramSig5["pT"] = "13";
                    paramSig5["pV"] = data.mCRunningParameterEntity[i].OutputV.ToString("X").PadLeft(2, '0');
                    JObject paramSig6 = new JObject();
                    paramSig6["pT"] = "14";
                    paramSig6["pV"] = data.mCRunningParameterEntity[i].InputC.ToString("X").PadLeft(2, '0');
                    JObject paramSig7 = new JObject();
                    paramSig7["pT"] = "15";
                    paramSig7["pV"] = data.mCRunningParameterEntity[i].OutputC.ToString("X").PadLeft(2, '0');
                    JObject paramSig8 = new JObject();
                    paramSig8["pT"] = "16";
                    paramSig8["pV"] = data.mCRunningParameterEntity[i].Temprature.ToString("X").PadLeft(2, '0');
                    JObject paramSig9 = new JObject();
                    paramSig9["pT"] = "17";
                    paramSig9["pV"] = data.mCRunningParameterEntity[i].AlarmScanInterval.ToString("X").PadLeft(2, '0');
                    JObject paramSig10 = new JObject();
                    paramSig10["pT"] = "18";
                    paramSig10["pV"] = data.mCRunningParameterEntity[i].MAXInputC.ToString("X").PadLeft(2, '0');
                    JObject paramSig11 = new JObject();
                    paramSig11["pT"] = "19";
                    paramSig11["pV"] = data.mCRunningParameterEntity[i].MAXOutputC.ToString("X").PadLeft(2, '0');
                    JObject paramSig12 = new JObject();
                    paramSig12["pT"] = "20";
                    paramSig12["pV"] = data.mCRunningParameterEntity[i].ReserveOutputC.ToString("X").PadLeft(2, '0');
                    JObject paramSig13 = new JObject();
                    paramSig13["pT"] = "21";
                    paramSig13["pV"] = data.mCRunningParameterEntity[i].MAXMOST.ToString("X").PadLeft(2, '0');
                    JObject paramSig14 = new JObject();
                    paramSig14["pT"] = "22";
                    paramSig14["pV"] = data.mCRunningParameterEntity[i].MAXT_1.ToString("X").PadLeft(2, '0');
                    (childobj["paramList"] as JArray).Add(paramSig);
                    (childobj["paramList"] as JArray).Add(paramSig2);
                    (childobj["paramList"] as JArray).Add(paramSig3);
                    (childobj["paramList"] as JArray).Add(paramSig4);
                    (childobj["paramList"] as JArray).Add(paramSig5);
                    (childobj["paramList"] as JArray).Add(paramSig6);
                    (childobj["paramList"] as JArray).Add(paramSig7);
                    (childobj["paramList"] as JArray).Add(paramSig8);
                    (childobj["paramList"] as JArray).Add(paramSig9);
                    (childobj["paramList"] as JArray).Add(paramSig10);
                    (childobj["paramList"] as JArray).Add(paramSig11);
                    (childobj["paramList"] as JArray).Add(paramSig12);
                    (childobj["paramList"] as JArray).Add(paramSig13);
                    (childobj["paramList"] as JArray).Add(paramSig14);
                    (obj["msg"]["MCList"] as JArray).Add(childobj);
                    // JToken.ToString() produces indented JSON, so the sent text spans several
                    // lines.
                    string SendData = obj.ToString();
                    // RetryTime 0 means the queue is given no retries for this write; CareRecive
                    // true lets WaitForResult pick up the reply for MC_SetRunningParameter.
                    RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.MC_SetRunningParameter, CareRecive = true, RetryTime = 0, timeout = TimeOut.MC_SetRunningParameter });
                    // A failed or timed-out write is recorded as false and the loop carries on
                    // with the next controller.
                    if (WaitForResult(InverterCMD.MC_SetRunningParameter).IsSuccess)
                    {
                        result.Add(data.mCRunningParameterEntity[i].SN, true);
                    }
                    else
                    {
                        result.Add(data.mCRunningParameterEntity[i].SN, false);
                    }
                }
                // The overall result is success even when every SN failed; callers have to read
                // the dictionary to see per-controller outcomes. CMD is set so the caller can tell
                // which command produced it.
                OperatorResult operatorResult = OperatorResult.CreatSuccessResult(result);
                operatorResult.CMD = InverterCMD.MC_SetRunningParameter;
                return operatorResult;
            }
            catch (Exception e)
            {
                // Any exception, including a duplicate SN or a null entity list, is logged and
                // reported as a failure with no partial dictionary.
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #region 主控模式切换
        /// <summary>
        /// Sends a type "1019" mode switch for the battery box named by DC_SN and returns whatever
        /// WaitForResult gives for SwitchMode.
        /// </summary>
        private OperatorResult GenerateSwitchMode(OperatorData data)
        {
            try
            {
                JObject obj = new JObject()
                {
                {"type","1019"},
                {"seq",1 },
                {"dev",1},
                {"msg",new JObject() },
            };
                obj["msg"]["devSN"] = data.DC_SN;
                // data.mode true selects devMode "1111"; false selects "2222". No other value can
                // be sent.
                if (data.mode)
                {
                    obj["msg"]["devMode"] = "1111";
                }
                else
                {
                    obj["msg"]["devMode"] = "2222";
                }
                string SendData = obj.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.SwitchMode, CareRecive = true, RetryTime = 0, timeout = TimeOut.SwitchMode });
                return WaitForResult(InverterCMD.SwitchMode);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #region 开机

        /// <summary>
        /// 开机生成发送帧
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GeneraterMC_CloseAll(OperatorData data)
        {
            try
            {
                // Type "0008" frame whose msg carries the device SN and the fixed data word
                // "ff00"; the result is the awaited MC_CloseAll reply.
                JObject obj = new JObject() {
                {"type","0008"},
                {"seq",1 },
                {"dev",1},
                { "msg",new JObject{ } },
            };
                obj["msg"]["devSN"] = data.DC_SN;
                obj["msg"]["data"] = "ff00";
                string SendData = obj.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.MC_CloseAll, CareRecive = true, RetryTime = 0, timeout = TimeOut.MC_OpenAll });
                return WaitForResult(InverterCMD.MC_CloseAll);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #region 清除故障

        /// <summary>
        /// 清除故障生成发送帧
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GenerateClearAlarm(OperatorData data)
        {
            try
            {
                var SN = new string(data.alarmEntity.SN.Take(12).ToArray());
                int Line = 1;
                if (data.alarmEntity.SN.Length > 12)
                {
                    if (data.alarmEntity.SN.Last().Equals('1'))
                    {
                        Line = 1;
                    }
                    else
                    {
                        Line = 2;
                    }
                }
                // Type "0022" clear request. Unlike the other main-controller frames it has no
                // devSN; msg holds only alarmList with a single MCON entry.
                JObject obj = new JObject() {
                {"type","0022"},
                {"seq",1 },
                {"dev",1},
                { "msg",new JObject{ } },
            };
                obj["msg"]["alarmList"] = new JArray();
                JObject childObj = new JObject();
                childObj["alarmSrc"] = "MCON";
                childObj["SN"] = SN;
                childObj["ln"] = Line;
                (obj["msg"]["alarmList"] as JArray).Add(childObj);
                string SendData = obj.ToString();
                // This request is given 3 retries, unlike the mode switch and power commands
                // above, which get none.
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.ClearAlarm, CareRecive = true, RetryTime = 3, timeout = TimeOut.ClearAlarm });
                return WaitForResult(InverterCMD.ClearAlarm);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion

        #region 故障上报响应

        /// <summary>
        /// 故障上报响应生成发送帧
        /// </summary>
        /// <param name="reciveEntity"></param>
        private void Generater_AlarmReportResp(ReciveEntity reciveEntity)
        {
            try
            {
                // A reply without msg or msg.alarmList throws here. The catch then logs it, so no
                // alarm is raised and nothing is acknowledged.
                var data = JsonConvert.DeserializeObject<JObject>(reciveEntity.ReciveData);
                // Non-MCON entries are skipped below, so they are neither raised through _Alarm
                // nor acknowledged.
                JArray alarmlist = data["msg"]["alarmList"].Value<JArray>();
                List<AlarmEntity> result = new List<AlarmEntity>();
                for (int i = 0; i < alarmlist.Count; i++)
                {
                    if (alarmlist[i]["alarmSrc"].Value<string>().Equals("MCON"))
                    {
                        string SN = alarmlist[i]["SN"].Value<string>();
                        int lineid = alarmlist[i]["ln"].Value<int>();
                        // Alarms are grouped by SN plus line id. An entry whose pair was already
                        // seen is appended to that group's Alarms; otherwise a new group is
                        // started in the else branch.
                        if (result.Count > 0 && result.Where(a => a.SN.Equals(SN) && a.LineID.Equals(lineid)).Count() > 0)
                        {
                            AlarmEntity alarmEntity = result.Where(a => a.SN.Equals(SN) && a.LineID.Equals(lineid)).ToList()[0];
                            SingleAlarmEntity singleAlarm = new SingleAlarmEntity();
                            // pT selects the quantity and how pV is scaled. For "01" to "04" the
                            // decoded number is divided by 100, so 2350 becomes 23.5. For "05" and
                            // "06" the number is offset by 100, so 125 becomes 25. Any other pT
                            // leaves the SingleAlarmEntity at its defaults, but it is still added
                            // to the group.
                            switch (alarmlist[i]["pT"].Value<string>())
                            {
                                case "01":
                                    singleAlarm.type = Alarmenum.Vin;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "02":
                                    singleAlarm.type = Alarmenum.Vout;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "03":
                                    singleAlarm.type = Alarmenum.Iin;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "04":
                                    singleAlarm.type = Alarmenum.Iout;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "05":
                                    singleAlarm.type = Alarmenum.T;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) - 100;
                                    break;
                                case "06":
                                    singleAlarm.type = Alarmenum.IReserve;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) - 100;
                                    break;
                            }
                            // tm must parse as a DateTime. A missing or unparsable value throws,
                            // which aborts the whole report, including entries already grouped.
                            singleAlarm.time = alarmlist[i]["tm"].Value<DateTime>();
                            alarmEntity.Alarms.Add(singleAlarm);
                        }
                        else
                        {
                            // A new group copies the source, SN and line straight from the entry,
                            // and starts its alarm list with this one alarm.
                            AlarmEntity alarmEntity = new AlarmEntity();
                            alarmEntity.AlarmSrc = alarmlist[i]["alarmSrc"].Value<string>();
                            alarmEntity.SN = alarmlist[i]["SN"].Value<string>();
                            alarmEntity.LineID = alarmlist[i]["ln"].Value<int>();
                            alarmEntity.Alarms = new List<SingleAlarmEntity>();
                            SingleAlarmEntity singleAlarm = new SingleAlarmEntity();
                            switch (alarmlist[i]["pT"].Value<string>())
                            {
                                case "01":
                                    singleAlarm.type = Alarmenum.Vin;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "02":
                                    singleAlarm.type = Alarmenum.Vout;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "03":
                                    singleAlarm.type = Alarmenum.Iin;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "04":
                                    singleAlarm.type = Alarmenum.Iout;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) / 100;
                                    break;
                                case "05":
                                    singleAlarm.type = Alarmenum.T;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) - 100;
                                    break;
                                case "06":
                                    singleAlarm.type = Alarmenum.IReserve;
                                    singleAlarm.Value = ChangeStringBytesToFloat(alarmlist[i]["pV"].Value<string>()) - 100;
                                    break;
                            }
                            singleAlarm.time = alarmlist[i]["tm"].Value<DateTime>();
                            alarmEntity.Alarms.Add(singleAlarm);
                            result.Add(alarmEntity);
                        }
                    }
                }
                // _Alarm is raised once per group, and every group is raised before any
                // acknowledgement is queued. An exception from a handler therefore skips all
                // acknowledgements.
                for (int i = 0; i < result.Count; i++)
                {
                    _Alarm(this, result[i]);
                }
                // Acknowledgements go out one frame per individual alarm, not one per group. A
                // group with three alarms produces three "0021" frames, each carrying that group's
                // SN and line.
                for (int i = 0; i < result.Count(); i++)
                {
                    // obj is shared by all alarms in the group, with only pT rewritten for each
                    // one. Each frame's text is serialized right after the pT is set, so every
                    // sent frame carries its own code.
                    JObject obj = new JObject();
                    obj["alarmSrc"] = "MCON";
                    obj["SN"] = result[i].SN;
                    obj["ln"] = result[i].LineID;
                    for (int j = 0; j < result[i].Alarms.Count; j++)
                    {
                        // This maps each decoded type back to its wire pT code, the reverse of the
                        // switch used when parsing. An alarm whose type matches no case keeps
                        // whatever pT the previous alarm of this group set, or none for the first
                        // one.
                        switch (result[i].Alarms[j].type)
                        {
                            case Alarmenum.Vin:
                                obj["pT"] = "01";
                                break;
                            case Alarmenum.Vout:
                                obj["pT"] = "02";
                                break;
                            case Alarmenum.Iin:
                                obj["pT"] = "03";
                                break;
                            case Alarmenum.Iout:
                                obj["pT"] = "04";
                                break;
                            case Alarmenum.T:
                                obj["pT"] = "05";
                                break;
                            case Alarmenum.IReserve:
                                obj["pT"] = "06";
                                break;
                        }
                        // ret 0 marks the acknowledgement itself; seq and dev stay fixed at 1 like
                        // the request frames.
                        JObject respobj = new JObject()
                        {
                            {"type","0021"},
                            {"seq",1 },
                            {"dev",1},
                            {"ret",0 },
                            { "msg",new JObject{ } },
                        };
                        respobj["msg"]["alarmList"] = new JArray();
                        (respobj["msg"]["alarmList"] as JArray).Add(obj);
                        string SendData = respobj.ToString();
                        // CareRecive false with a fixed 1000 timeout, and no WaitForResult call,
                        // so queuing an acknowledgement never blocks this handler.
                        RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.AlarmReport, CareRecive = false, RetryTime = 0, timeout = 1000 });
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
            }
        }
        #endregion

        #region 复位

        /// <summary>
        /// 复位生成发送帧
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GenerateReSet(OperatorData data)
        {
            try
            {
                // Type "001E" reset frame with an empty msg; no device SN is sent, and the reply
                // is awaited as ReSet.
                JObject obj = new JObject() {
                {"type","001E"},
                {"seq",1 },
                {"dev",1},
                { "msg",new JObject{ } },
            };
                string SendData = obj.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.ReSet, CareRecive = true, RetryTime = 0, timeout = TimeOut.SC_DBM });
                return WaitForResult(InverterCMD.ReSet);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #endregion
        #region 光伏
        #region 收集器

        #region 写数据库标志

        /// <summary>
        /// 设置/重置负载数据库标志
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GeneraterSC_DBM(OperatorData data)
        {
            try
            {
                // Type "001C" frame with an empty msg and 3 retries; the result is the reply
                // awaited under SC_DBM.
                JObject obj = new JObject() {
                {"type","001C"},
                {"seq",1 },
                {"dev",1},
                { "msg",new JObject{ } },
            };
                string SendData = obj.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.SC_DBM, CareRecive = true, RetryTime = 3, timeout = TimeOut.SC_DBM });
                return WaitForResult(InverterCMD.SC_DBM);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #endregion
        #region 上报与通讯
        #region 使能上报

        /// <summary>
        /// Turns reporting on or off with a type "101E" frame. The frame is only queued and not
        /// awaited, so the success result returned means enqueued, not acknowledged.
        /// </summary>
        private OperatorResult GenerratorEnableReport(OperatorData data)
        {
            try
            {
                JObject obj = new JObject() {
                {"type","101E"},
                {"seq", 1},
                {"dev",1},
                {"msg",new JObject() },
            };
                // Only enable == 0 sends "0000"; any other value, including negatives, sends
                // "1111".
                obj["msg"]["data"] = data.enable == 0 ? "0000" : "1111";
                string SendData = obj.ToString();
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.EnableReport, CareRecive = false, RetryTime = 3, timeout = TimeOut.EnableReport });
                return OperatorResult.CreatSuccessResult();
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #region DC 电池盒通讯

        #region 使能读取

        /// <summary>
        /// 使能读取生成发送帧
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private OperatorResult GeneraterDC_SlaveIDRead(OperatorData data)
        {
            try
            {
                // Type "1017" frame for reading the slave ID.
                JObject obj = new JObject()
            {
                {"type","1017"},
                {"seq",1 },
                {"dev",1},
                {"msg",new JObject() },
            };
                // The slave ID read addresses the battery box by DC_SN. The reply is awaited under
                // the DC_SlaveIDRead command.
                obj["msg"]["devSN"] = data.DC_SN;
                string SendData = obj.ToString();
                // Three retries are given, and the result is whatever WaitForResult returns once
                // the queue stops waiting.
                RequestQueue.Enqueue(new RequestEntity() { SendData = SendData, CMD = InverterCMD.DC_SlaveIDRead, CareRecive = true, RetryTime = 3, timeout = TimeOut.DC_SlaveIDRead });
                return WaitForResult(InverterCMD.DC_SlaveIDRead);
            }
            catch (Exception e)
            {
                ErrorLog.RecordError(e);
                return OperatorResult.CreatFailResult(e);
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
