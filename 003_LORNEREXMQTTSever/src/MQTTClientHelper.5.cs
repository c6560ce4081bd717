/*
 * Builds JSON command messages for a device and runs each one as a blocking request. Every method
 * fills a JObject with type, seq, dev and a msg body, serialises it, and enqueues it on
 * RequestQueue as a RequestEntity tagged with an InverterCMD. It then calls WaitForResult for that
 * same command before it builds the next message. Because each request is awaited before the next
 * is queued, multi-packet and multi-entry operations go out one at a time and in list order.
 * Exceptions are logged through ErrorLog and returned as a fail result that carries the exception.
 */
using LORNEREX.CommonHelper;
using LORNEREX.Inverter.CMD;
using LORNEREX.Inverter.Model;
using LORNEREX.MQTTSever.Class;
using LORNEREX.MQTTSever.Config;
using MQTTnet;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Newtonsoft.Json;
using LORNEREX.Inverter;
using System.Threading.Channels;

namespace LORNEREX.MQTTSever
{
    /// <summary>
    /// MQTT客户端辅助类，用于处理设备与服务器之间的通信
    /// </summary>
    public partial class MQTTClientHelper
    {
        #region 指令生成
        /// <summary>
        /// 生成DC写记录命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterDC_WriteRecord(OperatorData data)
        {
            try
            {
                // GeneratorData(10) runs before Sendentity is read, so the packet count and
                // per-packet lists below reflect whatever that call leaves in deviceEntity.
                // Sendentity is used as a list of packets, each a list of entries.
                data.deviceEntity.GeneratorData(10);

                // One message is sent per packet. If Sendentity is empty, no message is sent and
                // the method falls through to the success result.
                for (var i = 0; i < data.deviceEntity.Sendentity.Count(); i++)
                {
                    JObject commongjson = new JObject();
                    // The type string is the command code carried in the header. The other methods
                    // here differ in this value and in the msg body.
                    commongjson["type"] = "000E";
                    commongjson["seq"] = 1;
                    commongjson["dev"] = 1;
                    commongjson["msg"] = new JObject();

                    commongjson["msg"]["devSN"] = data.deviceEntity.SN;
                    // tPacks and currPack number the packets for the receiver. With three packets,
                    // the messages carry currPack 1, 2 and 3, each with tPacks 3.
                    commongjson["msg"]["tPacks"] = data.deviceEntity.Sendentity.Count();
                    commongjson["msg"]["currPack"] = i + 1;
                    // MCSize counts all mCEntities on the device, not just this packet's entries,
                    // so every packet carries the same value.
                    commongjson["msg"]["MCSize"] = data.deviceEntity.mCEntities.Count();
                    commongjson["msg"]["MCList"] = new JArray();
                    for (var j = 0; j < data.deviceEntity.Sendentity[i].Count(); j++)
                    {
                        JObject tempMCjson = new JObject();
                        tempMCjson["SN"] = data.deviceEntity.Sendentity[i][j].SN;
                        tempMCjson["ln"] = data.deviceEntity.Sendentity[i][j].Type;
                        tempMCjson["strN"] = data.deviceEntity.Sendentity[i][j].GroupNum;
                        // index is built from j, so it restarts at 1 in each packet rather than
                        // running on across packets.
                        tempMCjson["index"] = j + 1;
                        (commongjson["msg"]["MCList"] as JArray).Add(tempMCjson);
                    }
                    // JObject.ToString() uses Newtonsoft's indented formatting, so the sent text
                    // is multi-line JSON.
                    var sendstr = commongjson.ToString();
                    //生成任务简体
                    RequestQueue.Enqueue(new RequestEntity()
                    {
                        SendData = sendstr,
                        CMD = InverterCMD.DC_WriteRecord,
                        CareRecive = true,
                        RetryTime = 3,
                        timeout = TimeOut.DC_WriteRecord
                    });

                    // This blocks until WaitForResult returns for this command, so the next packet
                    // is queued only after this one has a result.
                    var result=WaitForResult(InverterCMD.DC_WriteRecord);
                    // The first failed packet stops the loop. Later packets are not sent, and the
                    // caller gets a fail result tagged with DC_WriteRecord.
                    if(!result.IsSuccess)
                    {
                        var failResult= OperatorResult.CreatFailResult();
                        failResult.CMD= InverterCMD.DC_WriteRecord;
                        return failResult;
                    }

                }

                // Reached only when every packet succeeded, or when there were no packets at all.
                var result1 = OperatorResult.CreatSuccessResult();
                result1.CMD = InverterCMD.DC_WriteRecord;
                return result1;

            }
            catch (Exception ex)
            {
                // Exceptions from GeneratorData, the JSON building or the queue all end here.
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// 生成DC读记录命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterDC_ReadRecord(OperatorData data)
        {
            try
            {
                // Collects the entries from every reply packet. Only its mCEntities list is
                // filled; the rest of the entity keeps its defaults.
                DeviceEntity resultentity = new DeviceEntity();
                // packType is the loop bound. It starts at 1 so the first request always goes out,
                // and each successful reply replaces it with the device's reported packnum.
                int packType = 1;
                // The bound is re-read on every pass. If the first reply reports packnum 3, the
                // loop goes on to request currPack 2 and 3. A reported 0 or 1 ends it after the
                // first request.
                for (int i = 0; i < packType; i++)
                {
                    JObject commongjson = new JObject()
                    {
                        ["type"] = "000C",
                        ["seq"] = 1,
                        ["dev"] = 1,
                        ["msg"] = new JObject(),
                    };

                    // Only devSN and the requested packet number are sent; the packet contents
                    // come back in the reply.
                    commongjson["msg"]["devSN"] = data.DC_SN;
                    commongjson["msg"]["currPack"] = i + 1;
                    var sendstr = commongjson.ToString();
                    //生成任务简体
                    RequestQueue.Enqueue(new RequestEntity()
                    {
                        SendData = sendstr,
                        CMD = InverterCMD.DC_ReadRecord,
                        CareRecive = true,
                        RetryTime = 1,
                        timeout = TimeOut.DC_ReadRecord
                    });

                    // Each packet is requested only after the previous reply has been merged, so
                    // packnum from the latest reply decides whether the loop continues.
                    var result = WaitForResult(InverterCMD.DC_ReadRecord);
                    if (result.IsSuccess)
                    {
                        DeviceEntity temp = new DeviceEntity();
                        // The reply payload must be a DeviceEntity. Any other type throws here,
                        // and the catch below turns that into a fail result.
                        temp = (DeviceEntity)result.result;
                        packType = temp.packnum;
                        // Entries are appended in packet order, so packet 1's entries come first
                        // in resultentity.mCEntities.
                        resultentity.mCEntities.AddRange(temp.mCEntities);
                    }
                    else
                    {
                        // A failed packet discards the entries gathered from earlier packets; none
                        // of them reach the caller.
                        return OperatorResult.CreatFailResult();
                    }
                }

                var result1 = OperatorResult.CreatSuccessResult();
                result1.CMD = InverterCMD.DC_ReadRecord;
                // The merged DeviceEntity is the payload; callers read the combined mCEntities
                // from it.
                result1.result = resultentity;
                return result1;

            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// 生成MC设备运行参数命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterMC_SetRunningParameter(OperatorData data)
        {
            try
            {
                // Holds each entry's outcome, keyed by its SN. Dictionary.Add throws on a repeated
                // SN, so a duplicate in the input list sends the run to the catch block after the
                // earlier requests have already gone out.
                Dictionary<string, bool> result = new Dictionary<string, bool>();
                // Each entry gets its own request carrying a one-element MCList, which is sent and
                // awaited before the next entry is built.
                for (var i = 0; i < data.mCRunningParameterEntity.Count; i++)
                {
                    JObject commongjson = new JObject()
                    {
                        ["type"] = "0018",
                        ["seq"] = 1,
                        ["dev"] = 1,
                        ["msg"] = new JObject(),
                    };

                    // devSN comes from data.DC_SN and is the same for every entry; each entry's
                    // own SN goes into MCSN.
                    commongjson["msg"]["devSN"] = data.DC_SN;
                    commongjson["msg"]["MCList"] = new JArray();
                    JObject MCJson = new JObject();
                    MCJson["MCSN"] = data.mCRunningParameterEntity[i].SN;
                    MCJson["paramList"] = new JArray();
                    JObject json1 = new JObject();
                    json1["pT"] = "01";
                    // Each value is written as upper-case hex padded to at least two digits. For
                    // example, 5 becomes "05" and 26 becomes "1A". PadLeft never trims, so 300
                    // becomes "12C".
                    json1["pV"] = data.mCRunningParameterEntity[i].RelayLevel.ToString("X").PadLeft(2, '0');
                    JObject json2 = new JObject();
                    json2["pT"] = "02";
                    json2["pV"] = data.mCRunningParameterEntity[i].MOSTimeOut.ToString("X").PadLeft(2, '0');
                    JObject json3 = new JObject();
                    json3["pT"] = "03";
                    json3["pV"] = data.mCRunningParameterEntity[i].MPPT.ToString("X").PadLeft(2, '0');
                    JObject json4 = new JObject();
                    json4["pT"] = "04";
                    json4["pV"] = data.mCRunningParameterEntity[i].InputV.ToString("X").PadLeft(2, '0');
                    JObject json5 = new JObject();
                    json5["pT"] = "05";
                    json5["pV"] = data.mCRunningParameterEntity[i].OutputV.ToString("X").PadLeft(2, '0');
                    JObject json6 = new JObject();
                    json6["pT"] = "06";
                    json6["pV"] = data.mCRunningParameterEntity[i].InputC.ToString("X").PadLeft(2, '0');
                    JObject json7 = new JObject();
                    json7["pT"] = "07";
                    json7["pV"] = data.mCRunningParameterEntity[i].OutputC.ToString("X").PadLeft(2, '0');
                    JObject json8 = new JObject();
                    json8["pT"] = "08";
                    json8["pV"] = data.mCRunningParameterEntity[i].Temprature.ToString("X").PadLeft(2, '0');
                    JObject json9 = new JObject();
                    json9["pT"] = "09";
                    json9["pV"] = data.mCRunningParameterEntity[i].AlarmScanInterval.ToString("X").PadLeft(2, '0');
                    JObject json19 = new JObject();
                    json19["pT"] = "19";
                    // The pT codes run 01 to 09 and then 19; this method sends no other codes.
                    // They are appended in that order.
                    json19["pV"] = data.mCRunningParameterEntity[i].reverseCLimits.ToString("X").PadLeft(2, '0');
                    (MCJson["paramList"] as JArray).Add(json1);
                    (MCJson["paramList"] as JArray).Add(json2);
                    (MCJson["paramList"] as JArray).Add(json3);
                    (MCJson["paramList"] as JArray).Add(json4);
                    (MCJson["paramList"] as JArray).Add(json5);
                    (MCJson["paramList"] as JArray).Add(json6);
                    (MCJson["paramList"] as JArray).Add(json7);
                    (MCJson["paramList"] as JArray).Add(json8);
                    (MCJson["paramList"] as JArray).Add(json9);
                    (MCJson["paramList"] as JArray).Add(json19);


                    (commongjson["msg"]["MCList"] as JArray).Add(MCJson);

                    var sendstr = commongjson.ToString();
                    //生成任务简体
                    RequestQueue.Enqueue(new RequestEntity()
                    {
                        SendData = sendstr,
                        CMD = InverterCMD.MC_SetRunningParameter,
                        CareRecive = true,
                        RetryTime = 3,
                        timeout = TimeOut.MC_SetRunningParameter
                    });

                    // The next entry's request is not built until this entry's reply or failure is
                    // in.
                    var result1 = WaitForResult(InverterCMD.MC_SetRunningParameter);
                    // A failed entry is recorded as false and does not stop the loop, so the
                    // remaining entries are still sent.
                    if (result1.IsSuccess)
                    {
                        result.Add(data.mCRunningParameterEntity[i].SN, true);
                    }
                    else
                    {

                        result.Add(data.mCRunningParameterEntity[i].SN, false);
                    }

                }
                // The overall result is a success even when every entry failed, so callers must
                // check the dictionary for per-SN outcomes. An empty input list sends nothing and
                // yields an empty dictionary.
                var okresult = OperatorResult.CreatSuccessResult(result);
                okresult.CMD = InverterCMD.MC_SetRunningParameter;
                return okresult;

            }
            catch (Exception ex)
            {
                // Logs and returns a fail result carrying the exception. Per-entry outcomes
                // gathered before the exception are not returned.
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// 生成MC设备读取运行参数命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterMC_ReadRunningParameter(OperatorData data)
        {
            try
            {
                // Holds one item per input entry, in the same order, so result[i] answers
                // data.mCRunningParameterEntity[i].
                List<MCRunningParameterEntity> result = new List<MCRunningParameterEntity>();
                // Only each input entry's SN is used here; its other fields are not read.
                for (var i = 0; i < data.mCRunningParameterEntity.Count; i++)
                {
                    JObject commongjson = new JObject()
                    {
                        ["type"] = "0016",
                        ["seq"] = 1,
                        ["dev"] = 1,
                        ["msg"] = new JObject(),
                    };

                    commongjson["msg"]["devSN"] = data.DC_SN;
                    commongjson["msg"]["MCList"] = new JArray();
                    JObject MCJson = new JObject();
                    MCJson["MCSN"] = data.mCRunningParameterEntity[i].SN;
                    MCJson["paramList"] = new JArray();
                    // Read requests send pT codes only, with no pV. This list asks for every code
                    // from 01 to 1C in order, 28 in all.
                    JObject json1 = new JObject();
                    json1["pT"] = "01";
                    JObject json2 = new JObject();
                    json2["pT"] = "02";
                    JObject json3 = new JObject();
                    json3["pT"] = "03";
                    JObject json4 = new JObject();
                    json4["pT"] = "04";
                    JObject json5 = new JObject();
                    json5["pT"] = "05";
                    JObject json6 = new JObject();
                    json6["pT"] = "06";
                    JObject json7 = new JObject();
                    json7["pT"] = "07";
                    JObject json8 = new JObject();
                    json8["pT"] = "08";
                    JObject json9 = new JObject();
                    json9["pT"] = "09";
                    JObject json0A = new JObject();
                    json0A["pT"] = "0A";
                    JObject json0B = new JObject();
                    json0B["pT"] = "0B";
                    JObject json0C = new JObject();
                    json0C["pT"] = "0C";
                    JObject json0D = new JObject();
                    json0D["pT"] = "0D";
                    JObject json0E = new JObject();
                    json0E["pT"] = "0E";
                    JObject json0F = new JObject();
                    json0F["pT"] = "0F";
                    JObject json10 = new JObject();
                    json10["pT"] = "10";
                    JObject json11 = new JObject();
                    json11["pT"] = "11";
                    JObject json12 = new JObject();
                    json12["pT"] = "12";
                    JObject json13 = new JObject();
                    json13["pT"] = "13";
                    JObject json14 = new JObject();
                    json14["pT"] = "14";
                    JObject json15 = new JObject();
                    json15["pT"] = "15";
                    JObject json16 = new JObject();
                    json16["pT"] = "16";
                    JObject json17 = new JObject();
                    json17["pT"] = "17";
                    JObject json18 = new JObject();
                    json18["pT"] = "18";
                    JObject json19 = new JObject();
                    json19["pT"] = "19";
                    JObject json1A = new JObject();
                    json1A["pT"] = "1A";
                    JObject json1B = new JObject();
                    json1B["pT"] = "1B";
                    JObject json1C = new JObject();
                    json1C["pT"] = "1C";
                    (MCJson["paramList"] as JArray).Add(json1);
                    (MCJson["paramList"] as JArray).Add(json2);
                    (MCJson["paramList"] as JArray).Add(json3);
                    (MCJson["paramList"] as JArray).Add(json4);
                    (MCJson["paramList"] as JArray).Add(json5);
                    (MCJson["paramList"] as JArray).Add(json6);
                    (MCJson["paramList"] as JArray).Add(json7);
                    (MCJson["paramList"] as JArray).Add(json8);
                    (MCJson["paramList"] as JArray).Add(json9);
                    (MCJson["paramList"] as JArray).Add(json0A);
                    (MCJson["paramList"] as JArray).Add(json0B);
                    (MCJson["paramList"] as JArray).Add(json0C);
                    (MCJson["paramList"] as JArray).Add(json0D);
                    (MCJson["paramList"] as JArray).Add(json0E);
                    (MCJson["paramList"] as JArray).Add(json0F);
                    (MCJson["paramList"] as JArray).Add(json10);
                    (MCJson["paramList"] as JArray).Add(json11);
                    (MCJson["paramList"] as JArray).Add(json12);
                    (MCJson["paramList"] as JArray).Add(json13);
                    (MCJson["paramList"] as JArray).Add(json14);
                    (MCJson["paramList"] as JArray).Add(json15);
                    (MCJson["paramList"] as JArray).Add(json16);
                    (MCJson["paramList"] as JArray).Add(json17);
                    (MCJson["paramList"] as JArray).Add(json18);
                    (MCJson["paramList"] as JArray).Add(json19);
                    (MCJson["paramList"] as JArray).Add(json1A);
                    (MCJson["paramList"] as JArray).Add(json1B);
                    (MCJson["paramList"] as JArray).Add(json1C);

                    (commongjson["msg"]["MCList"] as JArray).Add(MCJson);

                    var sendstr = commongjson.ToString();
                    //生成任务简体
                    RequestQueue.Enqueue(new RequestEntity()
                    {
                        SendData = sendstr,
                        CMD = InverterCMD.MC_ReadRunningParameter,
                        CareRecive = true,
                        RetryTime = 0,
                        timeout = TimeOut.MC_ReadRunningParameter
                    });

                    // This request is queued with RetryTime 0, whereas the other requests here use
                    // 1 or 3.
                    var result1 = WaitForResult(InverterCMD.MC_ReadRunningParameter);
                    if (result1.IsSuccess)
                    {
                        // The reply payload must be an MCRunningParameterEntity. Any other type
                        // throws, and the catch returns a fail result for the whole batch,
                        // dropping the replies already collected.
                        result.Add((MCRunningParameterEntity)result1.result);
                    }
                    else
                    {
                        // A placeholder with IsSuccess = false keeps positions aligned with the
                        // input, so one failure does not shift the later results.
                        result.Add(new MCRunningParameterEntity() { IsSuccess = false });
                    }

                }
                // Success is reported for the batch as a whole; failures of single entries show
                // only through their IsSuccess flags.
                var okresult = OperatorResult.CreatSuccessResult(result);
                okresult.CMD = InverterCMD.MC_ReadRunningParameter;
                return okresult;
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                // Logs and returns a fail result carrying the exception; the list built so far is
                // not returned.
                return OperatorResult.CreatFailResult(ex);
            }
        }

        /// <summary>
        /// 生成DC设备运行参数命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterDC_SetRunningParameter(OperatorData data)
        {
            try
            {
                // One request covers the whole parameter set, unlike the per-entry methods above,
                // which send one request per list item.
                JObject commongjson = new JObject()
                {
                    ["type"] = "0014",
                    ["seq"] = 1,
                    ["dev"] = 1,
                    ["msg"] = new JObject(),
                };

                commongjson["msg"]["devSN"] = data.DC_SN;
                // paramList sits directly under msg here, with no MCList or MCSN wrapper around
                // it.
                commongjson["msg"]["paramList"] = new JArray();
                JObject json1 = new JObject();
                json1["pT"] = "01";
                // Uses the same hex encoding as the per-entry write, so the value 10 is sent as
                // "0A".
                json1["pV"] = data.runningParameterEntity.RelayLevel.ToString("X").PadLeft(2, '0');
                JObject json2 = new JObject();
                json2["pT"] = "02";
                json2["pV"] = data.runningParameterEntity.HeartBeatInterval.ToString("X").PadLeft(2, '0');
                JObject json3 = new JObject();
                json3["pT"] = "03";
                json3["pV"] = data.runningParameterEntity.OTAInterval.ToString("X").PadLeft(2, '0');
                JObject json4 = new JObject();
                json4["pT"] = "04";
                // Exactly four parameters, pT 01 to 04, are sent in this order.
                json4["pV"] = data.runningParameterEntity.SameAlarmInterval.ToString("X").PadLeft(2, '0');
                (commongjson["msg"]["paramList"] as JArray).Add(json1);
                (commongjson["msg"]["paramList"] as JArray).Add(json2);
                (commongjson["msg"]["paramList"] as JArray).Add(json3);
                (commongjson["msg"]["paramList"] as JArray).Add(json4);

                var sendstr = commongjson.ToString();
                //生成任务简体
                RequestQueue.Enqueue(new RequestEntity()
                {
                    SendData = sendstr,
                    CMD = InverterCMD.DC_SetRunningParameter,
                    CareRecive = true,
                    RetryTime = 3,
                    timeout = TimeOut.DC_SetRunningParameter
                });

                // The WaitForResult result is returned unchanged, so its CMD and payload are
                // whatever that method sets; nothing is wrapped or tagged here.
                return WaitForResult(InverterCMD.DC_SetRunningParameter);
            }
            catch (Exception ex)
            {
                ErrorLog.RecordError(ex);
                // This catch covers exceptions raised while reading runningParameterEntity or
                // building the JSON, as well as failures from the queue and the wait.
                return OperatorResult.CreatFailResult(ex);
            }
        }
        /// <summary>
        /// 生成DC设备读取运行参数命令
        /// </summary>
        /// <param name="data">包含设备数据的操作数据实体</param>
        /// <returns>操作结果</returns>
        private OperatorResult GeneraterDC_ReadRunningParameter(OperatorData data)
        {
            try
            {
                // Mirrors the write above but sends only the pT codes, with no values.
                JObject commongjson = new JObject()
                {
                    ["type"] = "0012",
                    ["seq"] = 1,
                    ["dev"] = 1,
                    ["msg"] = new JObject(),
                };

                commongjson["msg"]["devSN"] = data.DC_SN;
                commongjson["msg"]["paramList"] = new JArray();
                JObject json1 = new JObject();
                json1["pT"] = "01";
                JObject json2 = new JObject();
                json2["pT"] = "02";
                JObject json3 = new JObject();
                json3["pT"] = "03";
                JObject json4 = new JObject();
                // Requests the same four codes, 01 to 04, that the write above sends.
                json4["pT"] = "04";
                (commongjson["msg"]["paramList"] as JArray).Add(json1);
                (commongjson["msg"]["paramList"] as JArray).Add(json2);
                (commongjson["msg"]["paramList"] as JArray).Add(json3);
                (commongjson["msg"]["paramList"] as JArray).Add(json4);

                // Serialised as indented JSON like every message in this file.
                var sendstr = commongjson.ToString();
                //生成任务简体
                RequestQueue.Enqueue(new RequestEntity()
                {
                    SendData = sendstr,
                    CMD = InverterCMD.DC_ReadRunningParameter,
                    CareRecive = true,
                    RetryTime = 3,
                    timeout = TimeOut.DC_ReadRunningParameter
                });

                // Returned as is, like the write above; any payload the caller receives comes from
                // WaitForResult.
                return WaitForResult(InverterCMD.DC_ReadRunningParameter);

            }
            catch (Exception ex)
            {
                // Logs the exception and returns a fail result carrying it.
                ErrorLog.RecordError(ex);
                return OperatorResult.CreatFailResult(ex);
            }

        }
        #endregion

    }
}
